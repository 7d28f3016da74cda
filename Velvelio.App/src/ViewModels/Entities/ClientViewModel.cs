/*
 * Wraps a client for display, where a null model stands for a walk-in customer. In that case every
 * field becomes null, the amounts become zero, the name falls back to a walk-in label and the icon
 * changes. An optional name override takes precedence over both the client's name and that label.
 */
using System;
using FontAwesome.Sharp;
using CommunityToolkit.Mvvm.DependencyInjection;
using CommunityToolkit.Mvvm.Input;
using Velvelio.App.Models;
using Velvelio.App.Navigation;
using Velvelio.App.ViewModels.Details;

namespace Velvelio.App.ViewModels.Entities
{
    public class ClientViewModel : EntityViewModel<Client>
    {
        public string? NameOverride { get; private set; }

        public DateTime? CreatedAt => Model?.CreatedAt;
        public DateTime? UpdatedAt => Model?.UpdatedAt;

        public string Name => NameOverride ?? Model?.Name ?? "(Cliente de paso)";
        /// <summary>
        /// Same fallback chain as Name, but ending in a lowercase walk-in label without
        /// parentheses.
        /// </summary>
        public string NameWithoutParens => NameOverride ?? Model?.Name ?? "cliente de paso";

        public IconChar Icon => Model is not null ? IconChar.Users : IconChar.PersonWalking;

        public string? Address => Model?.Address;
        public string? Phone => Model?.Phone;
        public string? Cuit => Model?.Cuit;
        public string? Mobile => Model?.Mobile;
        public string? Email => Model?.Email;
        public string? TaxRegime => Model?.TaxRegime;
        public string? ZipCode => Model?.ZipCode;
        public string? City => Model?.City;
        public string? State => Model?.State;
        public string? Fax => Model?.Fax;
        public long? Id => Model?.Id;

        public ClientViewModel(Client? model = null, string? nameOverride = null) : base(model)
        {
            // An empty override is stored as null so the names fall through to the client's name
            // or the label.
            NameOverride = string.IsNullOrEmpty(nameOverride) ? null : nameOverride;
        }

        /// <summary>
        /// Walk-in clients have no balances, so both amounts read as zero and their negative flags
        /// stay false.
        /// </summary>
        public decimal DebtsAmount => Model?.DebtsAmount ?? 0m;
        public decimal DepositsAmount => Model?.DepositsAmount ?? 0m;

        public bool DebtsAmountIsNegative => DebtsAmount < 0;
        public bool DepositsAmountIsNegative => DepositsAmount < 0;

        public IRelayCommand OpenDetailsCommand => new RelayCommand(() => Ioc.Default.GetRequiredService<INavigationService>().Navigate<ClientDetailsViewModel>(Model));

    }
}
