using System;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using FontAwesome.Sharp;
using Velvelio.App.Messages;
using Velvelio.App.Models;
using Velvelio.App.Navigation;
using Velvelio.App.Resources;
using Velvelio.Database.Eloquent;

namespace Velvelio.App.ViewModels.Forms
{
  /// <summary>
  /// Base create/edit form: validates, creates or updates the model, broadcasts the change, then
  /// closes. Models must have a public parameterless constructor.
  /// </summary>
  public abstract class BaseFormViewModel<TModel> : ObservableValidator, INavigationPage
    where TModel : Model<TModel>, new()
  {
    /// <summary>
    /// Modelo de la entidad actualmente editada.
    /// </summary>
    protected TModel model;

    /// <summary>
    /// Servicio encargado de cerrar el formulario.
    /// </summary>
    private readonly INavigationService navigationService;

    /// <summary>
    /// Crea el modelo a partir de los datos del formulario.
    /// </summary>
    /// <param name="model">Instancia del modelo.</param>
    protected abstract void Fill(TModel model);

    /// <summary>
    /// Carga los datos de la entidad en el formulario.
    /// </summary>
    /// <param name="model">Instancia del modelo a editar.</param>
    protected abstract void Load(TModel model);

    /// <summary>
    /// Se lanza cuando se ha guardado la entidad.
    /// </summary>
    public event EventHandler<FormSavedEventArgs<TModel>> Saved;

    /// <summary>
    /// Obtiene el comando para guardar los datos.
    /// </summary>
    public IRelayCommand SaveCommand { get; }

    /// <summary>
    /// Obtiene el comando para cancelar la edición.
    /// </summary>
    public IRelayCommand CancelCommand { get; }

    /// <summary>
    /// Obtiene el singular del modelo.
    /// </summary>
    public virtual string ModelSingular => Resource.ModelSingular;

    /// <summary>
    /// Obtiene el icono del modelo.
    /// </summary>
    public virtual IconChar Icon => Resource.Icon;

    /// <summary>
    /// Obtiene si se está creando la entidad.
    /// </summary>
    public bool IsCreating { get; private set; }

    /// <summary>
    /// Obtiene el recurso del modelo. 
    /// Los recursos corresponden a las partes localizables del modelo.
    /// </summary>
    public BaseResource<TModel> Resource { get; }

    /// <summary>
    /// Obtiene si se está editando el modelo.
    /// </summary>
    public bool IsEditing => !IsCreating;

    /// <summary>
    /// Obtiene el título del formulario.
    /// </summary>
    public virtual string Title => IsCreating
      ? "Crear " + ModelSingular
      : "Editar " + ModelSingular + ": " + GetDisplayName(model);

    /// <summary>
    /// Obtiene el mensaje que se ha enviado al crear la entidad.
    /// </summary>
    protected virtual string CreatedSuccessMessage => "Se ha creado la entidad satisfactoriamente.";

    /// <summary>
    /// Obtiene el mensaje que se ha enviado al actualizar la entidad.
    /// </summary>
    protected virtual string UpdatedSuccessMessage => "Los datos de la entidad se han actualizado.";

    /// <summary>
    /// Obtiene el texto para el botón de guardar.
    /// </summary>
    public string SaveButtonText => IsCreating ? "Crear " + ModelSingular : "Guardar Cambios";

    public BaseFormViewModel(INavigationService navigationService)
    {
      this.navigationService = navigationService;
      Resource = MakeResource();

      SaveCommand = new RelayCommand(Save);
      CancelCommand = new RelayCommand(ClosePage);
    }

    /// <summary>
    /// Instancia el recurso del modelo, correspondiente a una
    /// clase con el mismo nombre del modelo pero con el sufijo
    /// <c>Resource</c>. El mismo se ubica en el namespace <c>Velvelio.App.Resources</c>.
    /// </summary>
    protected virtual BaseResource<TModel> MakeResource()
    {
      // Resolved by name at runtime; a model without a matching Resource class in that namespace
      // fails when the form is constructed.
      return ActivatorUtils.MakeInstance<BaseResource<TModel>>("Velvelio.App.Resources." + typeof(TModel).Name + "Resource");
    }

    protected virtual void Initialize()
    {
    }

    /// <summary>
    /// Obtiene el nombre del modelo, normalmente para mostrarlo en <see cref="Title"/>.
    /// Si la entidad implementa la interfaz <see cref="IHasName"/>, se lo devolverá. Sino
    /// lanzará una excepción.
    /// </summary>
    /// <param name="model">La entidad a obtener el nombre.</param>
    /// <returns></returns>
    protected string GetDisplayName(TModel model)
    {
      if (model is IHasName hasName)
        return hasName.Name;

      // Reached from Title while editing; models without IHasName must override this.
      throw new InvalidOperationException("The model " + typeof(TModel).Name + " does not implement " + nameof(IHasName) + ". Please override the " + nameof(GetDisplayName) + " method.");
    }

    /// <summary>
    /// Crea una instancia del modelo a partir de los datos del formulario.
    /// </summary>
    /// <returns>Instancia del modelo.</returns>
    protected virtual TModel CreateModel()
    {
      TModel model = new();

      Fill(model);
      model.Save();

      return model;
    }

    /// <summary>
    /// Actualiza los datos del modelo a partir de los datos del formulario.
    /// </summary>
    /// <param name="model">Instancia del modelo a actualizar.</param>
    protected virtual void UpdateModel(TModel model)
    {
      Fill(model);
      model.Save();
    }

    /// <summary>
    /// Envía un mensaje de notificación.
    /// </summary>
    /// <param name="message">Texto de la nortificación.</param>
    protected virtual void Notify(string message)
    {
      WeakReferenceMessenger.Default.Send(new NotificationMessage(message));
    }

    /// <summary>
    /// Envía un mensaje de que se ha creado una instancia de <see cref="TModel"/>
    /// </summary>
    /// <param name="entity">Instancia de <see cref="TModel"/> creada.</param>
    protected virtual void NotifyModelCreated(TModel entity)
    {
      WeakReferenceMessenger.Default.Send(new EntityChangedMessage<TModel>(EntityChangeType.Created, entity));
    }

    /// <summary>
    /// Envía un mensaje de que se ha actualizado una instancia de <see cref="TModel"/>.
    /// </summary>
    /// <param name="entity">Instancia de <see cref="TModel"/> actualizada.</param>
    protected virtual void NotifyModelUpdated(TModel entity)
    {
      WeakReferenceMessenger.Default.Send(new EntityChangedMessage<TModel>(EntityChangeType.Updated, entity));
    }

    /// <summary>
    /// Guarda los datos del modelo, actualizándolo si existía, sino lo creará. Solo se realiza
    /// el guardado si los datos del modelo son válidos. Además se envía un mensaje de notificación
    /// alertando de la creación o actualización del modelo. Se cierra el formulario una vez guardado.
    /// </summary>
    protected virtual void Save()
    {
      // Every property is validated, including those never edited, before anything is written.
      ValidateAllProperties();

      if (HasErrors)
        return;

      // A model passed in but not yet stored is inserted rather than updated, so forms can be
      // opened prefilled with a new entity.
      if (model == null || !model.ExistsInDB)
      {
        // insert
        // set model
        model = CreateModel();
        NotifyModelCreated(model);

        Notify(CreatedSuccessMessage);
      }
      else
      {
        // update
        // model is already set, just update the database row
        UpdateModel(model);
        // Messages go out only after the save returned; an exception from CreateModel or
        // UpdateModel skips them and leaves the form open.
        NotifyModelUpdated(model);

        Notify(UpdatedSuccessMessage);
      }

      // Subscribers are invoked before closing, while the page is still in navigation.
      Saved?.Invoke(this, new FormSavedEventArgs<TModel>(model));
      navigationService.Close(this, true);
    }

    /// <summary>
    /// Cierra el formulario, y no realiza las modificaciones
    /// que se hayan realizado en el modelo actualmente editado.
    /// </summary>
    public virtual void ClosePage()
    {
      navigationService.Close(this, false);
    }

    /// <inheritdoc />
    public virtual void OnNavigatedTo(NavigationEvent e)
    {
      // Any argument not of type TModel, including null, means create mode.
      model = e.Argument as TModel;

      // Initialize runs before Load so subclasses can prepare state Load relies on.
      Initialize();

      if (model != null)
        Load(model);

      // Set after Load, so during Load IsCreating still holds its previous value, false on first
      // navigation.
      IsCreating = (model == null || !model.ExistsInDB);
    }
  }
}
