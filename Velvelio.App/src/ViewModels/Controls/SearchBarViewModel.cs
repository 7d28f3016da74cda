using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Velvelio.Database.Eloquent;
using System;
using Velvelio.App.Services;
using SqlKata;

namespace Velvelio.App.ViewModels.Controls
{
    /// <summary>
    /// View-model for the page search bars. Connects with the <see cref="Navigation.Standard.StandardQueryPage"/> and <see cref="FixedListPageTemplateViewModel"/>
    /// views to filter the entity list.
    /// </summary>
    public class SearchBarViewModel : ObservableObject
    {
        private string text;

        /// <summary>
        /// Occurs when <see cref="Text"/> changes. The event arguments is the new value of the property.
        /// </summary>
        public event EventHandler<string> QueryChanged;

        /// <summary>
        /// The query format in which the user has input the query
        /// </summary>
        public string Text
        {
            get { return text; }
            set
            {
                // QueryChanged fires only on a real change and carries the raw text, not the
                // trimmed SearchQuery.
                if (SetProperty(ref text, value))
                {
                    OnPropertyChanged(nameof(SearchQuery));
                    QueryChanged?.Invoke(this, value);
                }
            }
        }

        /// <summary>
        /// The trimmed <see cref="Text"/>
        /// </summary>
        public string SearchQuery
        {
            // Returns null for empty or whitespace-only text, so listeners can treat it as no
            // filter.
            get { return StringUtils.TrimToNull(Text); }
            set { Text = value; }
        }

        /// <summary>
        /// Executes to clear the search query of the page
        /// </summary>
        public IRelayCommand ClearSearchQueryCommand { get; }

        public SearchBarViewModel()
        {
            // Setting null goes through Text, so clearing also raises QueryChanged once if text
            // was present.
            ClearSearchQueryCommand = new RelayCommand(() => SearchQuery = null);
        }
    }
}
