/*
 * Event data carrying the model that a form has just saved.
 */
using System;

namespace Velvelio.App.ViewModels
{
    public class FormSavedEventArgs<TModel> : EventArgs
    {
        public FormSavedEventArgs(TModel model)
        {
            Model = model;
        }

        public TModel Model { get; }
    }
}
