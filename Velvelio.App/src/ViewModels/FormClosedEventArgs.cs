/*
 * Event data telling whether a closed form had been saved.
 */
using System;

namespace Velvelio.App.ViewModels
{
    public class FormClosedEventArgs : EventArgs
    {
        public bool IsSaved { get; }

        public FormClosedEventArgs(bool isSaved)
        {
            IsSaved = isSaved;
        }
    }
}
