/*
 * Runs a paged, permission-aware list page for one database model type. The constructor builds a
 * resource object from the model's name, and every permission check, row conversion, navigation
 * and delete prompt is handed to it. FilterModels does the loading and replaces ModelsList and the
 * page totals in one pass. It runs when the page is navigated to, when CurrentPage or ItemsPerPage
 * changes, and when a message reports a change to this model type. Row commands come in two forms,
 * one taking the row as a parameter and one acting on SelectedModel, and their enabled state is
 * re-checked when the selection or the logged-in user's role changes.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using FontAwesome.Sharp;
using Velvelio.App.Messages;
using Velvelio.App.Navigation;
using Velvelio.App.Resources;
using Velvelio.App.Services;
using Velvelio.App.ViewModels.Entities;
using Velvelio.Database.Eloquent;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Velvelio.App.ViewModels
{
    /// <summary>
    /// Paged list of one model type with create, view, edit and delete gated by the resource's
    /// authorization checks.
    /// </summary>
    public abstract class BaseMasterViewModel<TModel> : ObservableRecipient,
        INavigationPage,
        IRecipient<EntityChangedMessage<TModel>>,
        IRecipient<UserRoleChangedMessage>
        where TModel : Model<TModel>, new()
    {
        /// <summary>
        /// Defaults to the resource's plural name; subclasses can override it to show a different
        /// heading.
        /// </summary>
        public virtual string Title => Resource.ModelPlural;
        
        private ObservableCollection<EntityViewModel<TModel>> modelsList = new();
        public ObservableCollection<EntityViewModel<TModel>> ModelsList
        {
            get => modelsList;
            protected set => SetProperty(ref modelsList, value);
        }
        
        public bool ListIsEmpty => ModelsList.Count == 0;
        
        private EntityViewModel<TModel>? selectedModel;

        public EntityViewModel<TModel>? SelectedModel
        {
            get => selectedModel;
            set
            {
                // The Show* flags and the *Selected commands depend on the selection, so they are
                // refreshed only when it changes.
                bool different = SetProperty(ref selectedModel, value);
                if (different)
                {
                    // Only the three *Selected commands are refreshed because the parameterized
                    // commands get their row as an argument and do not read the selection.
                    EditSelectedCommand.NotifyCanExecuteChanged();
                    DeleteSelectedCommand.NotifyCanExecuteChanged();
                    ViewSelectedCommand.NotifyCanExecuteChanged();
                    OnPropertyChanged(nameof(ShowCreateButton));
                    OnPropertyChanged(nameof(ShowDeleteButton));
                    OnPropertyChanged(nameof(ShowEditButton));
                }
                
            }
        }

        public BaseResource<TModel> Resource { get; }
        public virtual IconChar Icon => Resource.Icon;
        
        public string ModelSingular
        {
            get { return Resource.ModelSingular; }
        }

        public IRelayCommand RefreshListCommand { get; }
        public IRelayCommand<EntityViewModel<TModel>> DeleteCommand { get; }
        public IRelayCommand<EntityViewModel<TModel>> EditCommand { get; }
        public IRelayCommand<EntityViewModel<TModel>> ViewCommand { get; }
        public IRelayCommand DeleteSelectedCommand { get; }
        public IRelayCommand EditSelectedCommand { get; }
        public IRelayCommand ViewSelectedCommand { get; }
        public IRelayCommand CreateModelCommand { get; }

        public bool ShowCreateButton => Resource.AuthorizedToCreate();
        /// <summary>
        /// Both are false with no selection; otherwise they ask the resource about the selected
        /// row's model directly.
        /// </summary>
        public bool ShowEditButton => selectedModel != null && Resource.AuthorizedToUpdate(selectedModel.Model!);
        public bool ShowDeleteButton => selectedModel != null && Resource.AuthorizedToDelete(selectedModel.Model!);
        
        /// <summary>
        /// Built from a fixed prefix and the resource's singular name, so a singular name of
        /// "Producto" gives "Agregar Producto".
        /// </summary>
        public virtual string AddButtonLabel => "Agregar " + Resource.ModelSingular;
        
        private readonly IDialogService dialogService;
        protected INavigationService navigationService;
        
        /// <summary>
        /// Pages start at 1; setting CurrentPage or ItemsPerPage to a new value reloads the list at
        /// once.
        /// </summary>
        private int currentPage = 1;
        /// <summary>
        /// Default page size handed to Paginate until ItemsPerPage is set.
        /// </summary>
        private int itemsPerPage = 20;
        
        public BaseMasterViewModel(IDialogService dialogService, INavigationService navigationService)
        {
            this.dialogService = dialogService;
            this.navigationService = navigationService;
            // Created before the commands because their CanExecute checks read it. An override of
            // MakeResource runs from this base constructor before a subclass constructor body, so
            // the override cannot rely on the subclass's own fields.
            Resource = MakeResource();

            // Reloads with the current CurrentPage and ItemsPerPage and does not reset the page
            // number.
            RefreshListCommand = new RelayCommand(FilterModels );
            CreateModelCommand = new RelayCommand(OpenCreateViewModel, () => Resource.AuthorizedToCreate());
            EditCommand = new RelayCommand<EntityViewModel<TModel>>(
                OpenEditPage,
                vm => vm != null && CanEdit(vm)
            );
            ViewCommand = new RelayCommand<EntityViewModel<TModel>>(
                OpenDetailsPage,
                vm => vm != null && CanView(vm)
            );
            DeleteCommand = new RelayCommand<EntityViewModel<TModel>>(
                OpenDeleteConfirmation, 
                vm => vm != null && CanDelete(vm)
            );
            // These read SelectedModel at the moment they run, so they act on whichever row is
            // selected then. CanExecute requires a selection plus the matching permission.
            EditSelectedCommand = new RelayCommand(
                () => OpenEditPage(SelectedModel!), 
                () => SelectedModel != null && CanEdit(SelectedModel)
            );
            ViewSelectedCommand = new RelayCommand(
                () => OpenDetailsPage(SelectedModel!), 
                () => SelectedModel != null && CanView(SelectedModel)
            );
            DeleteSelectedCommand = new RelayCommand(
                () => OpenDeleteConfirmation(SelectedModel!), 
                () => SelectedModel != null && CanDelete(SelectedModel)
            );
        }

        /// <summary>
        /// Looks up the resource by naming convention, e.g. a model named Product maps to
        /// Velvelio.App.Resources.ProductResource.
        /// </summary>
        protected virtual BaseResource<TModel> MakeResource()
        {
            string resourceClass = "Velvelio.App.Resources." + typeof(TModel).Name + "Resource";
            // Throws if no instance comes back for the built name, so a model without a matching
            // resource class fails as soon as the page is constructed.
            return ActivatorUtils.MakeInstance<BaseResource<TModel>>(resourceClass) ?? 
                   throw new InvalidOperationException("Resource not found: " + resourceClass);
        }

        /// <summary>
        /// Replaces the whole collection rather than editing it; ListIsEmpty is not raised here, so
        /// bindings to it may show stale values.
        /// </summary>
        protected virtual void FilterModels()
        {
            var query = Model<TModel>.NewQuery();
            // Subclasses filter or sort by adding constraints to the query before it is paginated;
            // the base version adds none, so every row of the model type is listed.
            AddConstraintsForListing(query);
            // TotalPages and TotalItems come from the same query, so they always match the page
            // shown.
            var pagination = query.Paginate(CurrentPage, ItemsPerPage);
            TotalPages = pagination.TotalPages;
            TotalItems = pagination.Count;
            // The Select in MapModelsToViewModels is lazy, and the ObservableCollection
            // constructor enumerates it at once, so ToViewModelItem runs here once for each row on
            // the page.
            var modelList = MapModelsToViewModels(pagination);
            ModelsList = new ObservableCollection<EntityViewModel<TModel>>(modelList);
            OnPropertyChanged(nameof(ModelsList));
        }

        public int CurrentPage
        {
            get => currentPage;
            set
            {
                // SetProperty returns false for an unchanged value, so setting CurrentPage from 2
                // to 2 does not query again while 2 to 3 does. The value goes to Paginate as is.
                bool different = SetProperty(ref currentPage, value);
                if (different)
                {
                    FilterModels();
                }
            }
        }

        public int ItemsPerPage
        {
            get => itemsPerPage;
            set
            {
                // CurrentPage is kept, so the reload asks for the same page number at the new
                // size.
                bool different = SetProperty(ref itemsPerPage, value);
                if (different)
                {
                    FilterModels();
                }
            }
        }

        private int totalPages;

        public int TotalPages
        {
            get => totalPages;
            private set => SetProperty(ref totalPages, value);
        }
        
        private long totalItems;

        public long TotalItems
        {
            get => totalItems;
            private set => SetProperty(ref totalItems, value);
        }

        /// <summary>
        /// Override to change how each model becomes a row; the base version wraps each one through
        /// the resource.
        /// </summary>
        protected virtual IEnumerable<EntityViewModel<TModel>> MapModelsToViewModels(
            IEnumerable<TModel> models) =>
            models.Select(m => Resource.ToViewModelItem(m));
        
        protected virtual void AddConstraintsForListing(ModelQuery<TModel> query)
        { }

        /// <summary>
        /// A null row does nothing, because the parameterized command can be invoked directly
        /// without its CanExecute check.
        /// </summary>
        protected virtual void OpenDeleteConfirmation(EntityViewModel<TModel> vm)
        {
            if (vm == null)
            {
                return;
            }

            // The row is removed locally only if the prompt reports the delete went through; the
            // rest of the page is not reloaded.
            bool eliminado = Resource.ShowDeletePrompt(dialogService, vm);
            if (eliminado)
            {
                // TotalItems and TotalPages keep their old values until the next reload.
                ModelsList.Remove(vm);
            }
        }
        
        protected virtual void OpenEditPage(EntityViewModel<TModel> vm)
        {
            Resource.NavigateToEditPage(navigationService, vm);
        }
        
        protected virtual void OpenDetailsPage(EntityViewModel<TModel> vm)
        {
            Resource.NavigateToDetailsPage(navigationService, vm);
        }

        /// <summary>
        /// Subclasses can override these three to restrict permissions per row. They feed the
        /// commands' CanExecute, but the Show* flags call the resource directly and do not pass
        /// through these overrides.
        /// </summary>
        protected virtual bool CanDelete(EntityViewModel<TModel> vm)
        {
            return Resource.AuthorizedToDelete(vm.Model);
        }

        protected virtual bool CanEdit(EntityViewModel<TModel> vm)
        {
            return Resource.AuthorizedToUpdate(vm.Model);
        }

        protected virtual bool CanView(EntityViewModel<TModel> vm)
        {
            return Resource.AuthorizedToView(vm.Model);
        }

        protected virtual void OpenCreateViewModel()
        {
            Resource.NavigateToCreatePage(navigationService);
        }
        
        /// <summary>
        /// Reloading on every arrival means that returning from an edit or create page shows fresh
        /// rows.
        /// </summary>
        public virtual void OnNavigatedTo(NavigationEvent e)
        {
            FilterModels();
        }

        /// <summary>
        /// Any change to this model type reloads the current page.
        /// </summary>
        public void Receive(EntityChangedMessage<TModel> message)
        {
            // The whole current page is queried again rather than only the affected row.
            RefreshListCommand.Execute(null);
        }

        /// <summary>
        /// Only the logged-in user's role change matters, since authorization is evaluated against
        /// that user.
        /// </summary>
        public void Receive(UserRoleChangedMessage message)
        {
            // Is compares the message's user with the one returned by Auth.User(); changes to
            // other users are ignored.
            if (message.User.Is(Auth.User()))
            {
                // Every command is re-checked because each CanExecute depends on the resource's
                // authorization for the current user.
                RefreshListCommand.NotifyCanExecuteChanged();
                CreateModelCommand.NotifyCanExecuteChanged();
                DeleteCommand.NotifyCanExecuteChanged();
                EditCommand.NotifyCanExecuteChanged();
                ViewCommand.NotifyCanExecuteChanged();
                DeleteSelectedCommand.NotifyCanExecuteChanged();
                EditSelectedCommand.NotifyCanExecuteChanged();
                ViewSelectedCommand.NotifyCanExecuteChanged();
            }
        }
    }
}
