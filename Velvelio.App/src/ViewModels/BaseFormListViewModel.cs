/*
 * Base for an editable list of validatable items, whose list-level rule, ValidateList, is supplied
 * by a subclass. Items added to ModelsList have their ErrorsChanged and PropertyChanged events
 * hooked, and these are unhooked when the items are removed. Any collection change or item error
 * change reruns Validate, which stores the rule's message in ErrorMessage. A flag stops Validate
 * from nesting and lets WithoutValidation make batch edits without revalidating each step.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace Velvelio.App.ViewModels
{
    public abstract class BaseFormListViewModel<TViewModel> : ObservableValidator where TViewModel : ObservableValidator
    {
        public ObservableCollection<TViewModel> ModelsList { get; protected set; } = new();
        
        private TViewModel? selectedModel;

        public TViewModel? SelectedModel
        {
            get => selectedModel;
            set => SetProperty(ref selectedModel, value);
        }
        
        public IRelayCommand AddCommand { get; }
        public IRelayCommand<TViewModel?> DeleteCommand { get; }

        public string ErrorMessage
        {
            get => errorMessage;
            protected set => SetProperty(ref errorMessage, value);
        }
        private string errorMessage = "";
        private bool suppressValidation;

        public abstract string ModelSingular { get; }
        public abstract string Title { get; }

        public BaseFormListViewModel()
        {
            ModelsList.CollectionChanged += OnCollectionChanged;
            AddCommand = new RelayCommand(AddModelToList);
            // Delete is enabled only for a non-null item that CanDelete accepts.
            DeleteCommand = new RelayCommand<TViewModel?>(Delete, vm => vm != null && CanDelete(vm));
        }

        protected virtual bool CanDelete(TViewModel vm)
        {
            return true;
        }
        
        protected virtual void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
                        
            // Replace appears in both branches, so the new item is hooked and the old one
            // unhooked. Move and Reset match neither branch and only revalidate.
            if (e.Action == NotifyCollectionChangedAction.Add || e.Action == NotifyCollectionChangedAction.Replace)
            {
                foreach (object item in e.NewItems)
                {
                    if (item is INotifyDataErrorInfo viewModel)
                    {
                        viewModel.ErrorsChanged += OnModelErrorsChangedCallback;
                    }
                    
                    if(item is INotifyPropertyChanged notifyPropertyChanged)
                    {
                        notifyPropertyChanged.PropertyChanged += OnModelPropertyChangedCallback;
                    }
                }
            }

            if (e.Action == NotifyCollectionChangedAction.Remove || e.Action == NotifyCollectionChangedAction.Replace)
            {
                foreach (INotifyDataErrorInfo viewModel in e.OldItems!)
                {
                    if (viewModel != null)
                    {
                        viewModel.ErrorsChanged -= OnModelErrorsChangedCallback;
                    }

                    if (viewModel is INotifyPropertyChanged notifyPropertyChanged)
                    {
                        notifyPropertyChanged.PropertyChanged -= OnModelPropertyChangedCallback;
                    }
                }
            }

            // This runs after every collection change, including removals, so the list rule sees
            // the current contents.
            Validate();
        }
        
        protected virtual void OnModelPropertyChangedCallback(object? sender, PropertyChangedEventArgs e) {}

        protected virtual void AddModelToList()
        {
            // TViewModel needs a public parameterless constructor, otherwise CreateInstance
            // throws.
            TViewModel newModel = (TViewModel) Activator.CreateInstance(typeof(TViewModel))!;
            ModelsList.Add(newModel);
        }

        protected virtual void DeleteSelected()
        {
            Delete(SelectedModel);
        }

        protected virtual void Delete(TViewModel? vm)
        {
            if (vm == null)
            {
                return;
            }

            ModelsList.Remove(vm);
        }

        protected virtual void OnModelErrorsChangedCallback(object? sender, DataErrorsChangedEventArgs e)
        {
            this.Validate();
        }

        public bool Validate()
        {
            // While validation is suppressed, the last result stands, and an empty ErrorMessage
            // counts as valid.
            if (suppressValidation)
            {
                return ErrorMessage == "";    
            }

            // ValidateList may change item errors, whose ErrorsChanged would call back into
            // Validate; the flag turns those nested calls into the early return above.
            suppressValidation = true;
            ValidationResult? errorResult = ValidateList(ModelsList);
            suppressValidation = false;
            // ValidationResult.Success is null, so a null result means the list is valid.
            if (errorResult == ValidationResult.Success)
            {
                ErrorMessage = "";
                return true;
            }

            ErrorMessage = errorResult?.ErrorMessage ?? "";
            return false;
        }

        /// <summary>
        /// Returns ValidationResult.Success when the whole list is valid, or a result whose
        /// ErrorMessage becomes this view model's ErrorMessage.
        /// </summary>
        protected abstract ValidationResult? ValidateList(IList<TViewModel> list);

        public void WithoutValidation(Action callback)
        {
            // Changes made inside the callback trigger no validation, and no validation runs when
            // it ends.
            suppressValidation = true;
            callback.Invoke();
            suppressValidation = false;
        }
    }
}
