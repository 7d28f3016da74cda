using Velvelio.App.Navigation;
using Velvelio.App.ViewModels.Config;
using Velvelio.App.ViewModels.Forms;
using Velvelio.Database.Eloquent;

namespace Velvelio.Tests.Config
{
    /// <summary>
    /// Opens configuration pages and forms in the main window as their menu items and buttons do.
    /// </summary>
    internal static class Pages
    {
        public static INavigationPage OpenConfig<TPage>(this TestApp app) where TPage : INavigationPage
        {
            var config = app.Main.Navigate<ConfigIndexViewModel>();
            config.CurrentItem = config.NavbarItems.Single(i => i.IsForPage(typeof(TPage)));
            return config.CurrentPage;
        }

        /// <summary>
        /// Opens the form on the model (null: create), fills it and saves; returns what it saved.
        /// </summary>
        public static TModel SaveForm<TForm, TModel>(this TestApp app, TModel model, Action<TForm> fill)
            where TForm : BaseFormViewModel<TModel> where TModel : Model<TModel>, new()
        {
            TModel saved = null;
            var form = app.Main.Navigate<TForm>(model);
            form.Saved += (_, e) => saved = e.Model;
            fill(form);
            form.SaveCommand.Execute(null);
            return saved;
        }
    }
}
