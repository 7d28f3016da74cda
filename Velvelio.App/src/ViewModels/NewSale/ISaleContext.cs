/*
 * Shared sale state: payment and product totals, the client and the reference, with change events
 * for both totals and the client.
 */
using System;
using Velvelio.App.ViewModels.Entities;

namespace Velvelio.App.ViewModels.NewSale
{
    public interface ISaleContext
    {
        event EventHandler? PaymentsTotalChanged;
        event EventHandler? ProductsTotalChanged;

        decimal PaymentsTotal { get; }
        decimal ProductsTotal { get; }

        event EventHandler? ClientChanged;

        ClientViewModel? Client { get; set; }
        string ClientName { get; set; }

        string Reference { get; set; }
    }
}
