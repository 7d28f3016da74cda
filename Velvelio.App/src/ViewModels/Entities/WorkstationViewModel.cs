/*
 * Exposes a workstation's creation and update times, name and host name as read-only properties;
 * each one reads the wrapped Model on every access, so nothing is cached here.
 */
using Velvelio.App.Models;
using Velvelio.Database.Eloquent;
using System;
using Toolkit = CommunityToolkit.Mvvm.ComponentModel;

namespace Velvelio.App.ViewModels.Entities
{
    /// <summary>
    /// Read-only display wrapper for a workstation.
    /// </summary>
    public class WorkstationViewModel : EntityViewModel<Workstation>
    {
        public DateTime CreatedAt => Model.CreatedAt;

        public DateTime UpdatedAt => Model.UpdatedAt;

        public string Name => Model.Name;

        public string HostName => Model.HostName;

        public WorkstationViewModel(Workstation model) : base(model) { }
    }
}
