using System;
using System.Diagnostics.CodeAnalysis;
using CommunityToolkit.Mvvm.Messaging;
using Velvelio.App.Messages;
using Velvelio.App.Models;
using Velvelio.Licencing;

#nullable enable
namespace Velvelio.App.Services
{
    /// <summary>
    /// Finds the workstation registered for this computer by its device id and keeps it cached
    /// until RemoveCachedData.
    /// </summary>
    public class WorkstationService
    {
        private Workstation? workstation;

        public bool TryGetWorkstation([NotNullWhen(true)] out Workstation? workstation)
        {
            this.workstation ??= Workstation.FindDeviceId(VelvelioLicenceService.GetDeviceId());
            workstation = this.workstation;
            return workstation != null;
        }

        /// <summary>
        /// Throws InvalidOperationException when this computer has no workstation.
        /// </summary>
        public Workstation GetWorkstation()
        {
            if (!TryGetWorkstation(out var workstation))
            {
                throw new InvalidOperationException("This device has no registered workstation");
            }
            return workstation;
        }

        public string GetHostName()
        {
            return Environment.MachineName;
        }

        /// <summary>
        /// Saves a workstation for this computer and announces it, which lets startup move on.
        /// </summary>
        public void CreateWorkstationForCurrentDevice(string name)
        {
            var newWorkstation = new Workstation
            {
                Name = name,
                HostName = GetHostName(),
                DeviceId = VelvelioLicenceService.GetDeviceId(),
            };
            newWorkstation.Save();
            workstation = newWorkstation;

            WeakReferenceMessenger.Default.Send(new EntityChangedMessage<Workstation>(EntityChangeType.Created, newWorkstation));
        }

        public void RemoveCachedData()
        {
            workstation = null;
        }
    }
}
