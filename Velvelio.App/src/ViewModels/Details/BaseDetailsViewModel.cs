/*
 * Generic details page for one entity type. The constructor finds a per-model resource by naming
 * convention, and that resource supplies the title, icon, authorization checks, delete prompt,
 * edit navigation and view-model wrapping. ViewModel stays unset until OnNavigatedTo runs, so
 * every member that reads it depends on navigation happening first.
 */
using FontAwesome.Sharp;
using CommunityToolkit.Mvvm.Input;
using Velvelio.App.Navigation;
using Velvelio.App.Resources;
using Velvelio.App.Services;
using Velvelio.App.ViewModels.Entities;
using Velvelio.Database.Eloquent;
using System;
using Toolkit = CommunityToolkit.Mvvm;

namespace Velvelio.App.ViewModels.Details
{
    public abstract class BaseDetailsViewModel<TModel> : INavigationPage where TModel : Model<TModel>, new()
    {
        private readonly INavigationService navigationService;

        public EntityViewModel<TModel> ViewModel { get; protected set; } = null!;

        public IRelayCommand OpenEditPageCommand { get; }

        public IRelayCommand DeleteCommand { get; }

        private readonly IDialogService dialogService;

        public virtual string Title => Resource.ModelSingular + ": " + Resource.GetDisplayName(ViewModel.Model);

        public virtual IconChar Icon => Resource.Icon;

        protected BaseResource<TModel> Resource { get; }

        public BaseDetailsViewModel(INavigationService navigationService, IDialogService dialogService)
        {
            this.navigationService = navigationService;
            this.dialogService = dialogService;
            this.Resource = MakeResource();
            // The CanExecute checks of both commands read ViewModel, so they only give meaningful
            // answers once a model has been navigated to.
            OpenEditPageCommand = new RelayCommand(OpenEditPage, () => Resource.AuthorizedToUpdate(ViewModel.Model));
            DeleteCommand = new RelayCommand(Delete, () => Resource.AuthorizedToDelete(ViewModel.Model));
        }

        private void Delete()
        {
            bool wasDeleted = Resource.ShowDeletePrompt(dialogService, ViewModel.Model);
            // Only a confirmed deletion closes the page. A declined prompt leaves it open on the
            // same model.
            if (wasDeleted)
            {
                navigationService.Close(this, false);
            }
        }

        public bool ShowEditButton => Resource.AuthorizedToUpdate(ViewModel.Model);

        public bool ShowDeleteButton => Resource.AuthorizedToDelete(ViewModel.Model);

        protected virtual BaseResource<TModel> MakeResource()
        {
            // Resolves the resource by naming convention: Bank maps to
            // Velvelio.App.Resources.BankResource. Subclasses can override this to supply a
            // different resource.
            return ActivatorUtils.MakeInstance<BaseResource<TModel>>($"Velvelio.App.Resources.{typeof(TModel).Name}Resource");
        }

        private void OpenEditPage()
        {
            Resource.NavigateToEditPage(navigationService, ViewModel.Model);
        }

        public void OnNavigatedTo(NavigationEvent e)
        {
            // A missing or wrong-typed argument, including null, is rejected before ViewModel is
            // assigned.
            if (e.Argument is not TModel model)
            {
                throw new ArgumentException("Argument must be a " + typeof(TModel).Name);
            }

            ViewModel = Resource.ToViewModelItem(model)!;
            Refresh();
        }

        protected virtual void Refresh()
        {
            ViewModel.Model.Refresh();
        }
    }
}
