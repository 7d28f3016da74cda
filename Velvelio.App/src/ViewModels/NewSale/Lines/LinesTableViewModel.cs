/*
 * Manages the table of sale rows and the list of options they choose from. It keeps one empty row
 * at the bottom, adds another as soon as the last empty row gets an option or a price, and
 * disposes rows when they are removed. It recomputes the total whenever a price changes. On
 * activation it loads products as options with the debt choice first, turns on the debt option's
 * message handling, and adds pinned rows. It can refill itself from a saved sale and fills a
 * SaleBuilder row by row. TotalAmountIsValid compares the total with the payments the sale context
 * reports.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Velvelio.App.Builders;
using Velvelio.App.Collections;
using Velvelio.App.Exceptions;
using Velvelio.App.Messages;
using Velvelio.App.Models;
using Velvelio.Database.Eloquent;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Velvelio.App.ViewModels.NewSale.Lines
{
    public class LinesTableViewModel : ObservableRecipient, IRecipient<EntityChangedMessage<Product>>
    {
        public event EventHandler TotalChanged;

        private IList<ILineOption> optionsList = new List<ILineOption>();
        public IList<ILineOption> OptionsList
        {
            get => optionsList;
            set => SetProperty(ref optionsList, value);
        }
        private readonly NotifyErrorCollection<LineViewModel> lines = new NotifyErrorCollection<LineViewModel>();
        public IReadOnlyNotifyErrorCollection<LineViewModel> Lines => lines;
        /// <summary>
        /// Sums the price of every row, including rows the builder skips, such as a price with no
        /// option.
        /// </summary>
        public decimal Total => this.Lines.Sum(s => s.Price);

        public IRelayCommand<LineViewModel> DeleteCommand { get; }
        /// <summary>
        /// The last payments total seen, kept so that TotalAmountIsValid is raised only when the
        /// total changes.
        /// </summary>
        private decimal paymentsTotalAmount = 0m;

        private readonly LineDebtOption lineDebtOption;
        private readonly ISaleContext saleContext;

        public LinesTableViewModel(ISaleContext saleContext)
        {
            this.saleContext = saleContext;
            // One debt option is shared by all rows, so they share one set of claimed debts.
            this.lineDebtOption = new LineDebtOption(saleContext);
            DeleteCommand = new RelayCommand<LineViewModel>(Delete);
            lines.CollectionChanged += Lines_CollectionChanged;
            lines.ItemPropertyChanged += Lines_ItemPropertyChanged;
            lines.ErrorsChanged += (sender, e) => OnErrorsChanged();
            // The starting empty row is added after the handlers are attached, so it also triggers
            // the total and error refresh.
            AddEmptyLine();
            this.saleContext.PaymentsTotalChanged += SaleContext_PaymentsTotalChanged;
        }

        private void SaleContext_PaymentsTotalChanged(object sender, EventArgs e)
        {
            var newPayments = this.saleContext.PaymentsTotal;
            if(newPayments != paymentsTotalAmount)
            {
                paymentsTotalAmount = newPayments;
                OnPropertyChanged(nameof(TotalAmountIsValid));
            }
        }

        private void AddLine(ILineOption option, decimal price, bool isPinned = false)
        {
            lines.Add(new LineViewModel
            {
                Option = option,
                Price = price,
                IsPinned = isPinned
            });
        }

        private void AddEmptyLine()
        {
            lines.Add(new LineViewModel());
        }

        protected void Delete(LineViewModel line)
        {
            // The last remaining row is never deleted.
            if (line != null && this.Lines.Count > 1)
            {
                lines.Remove(line);
            }
        }

        private void OnTotalChanged()
        {
            OnPropertyChanged(nameof(Total));
            OnPropertyChanged(nameof(TotalAmountIsValid));
            TotalChanged?.Invoke(this, EventArgs.Empty);
        }

        private void Lines_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                // Disposing a removed row releases its details, which returns a debt row's debt to
                // the pool.
                foreach (var oldItem in e.OldItems.OfType<LineViewModel>())
                {
                    oldItem.Dispose();
                }
            }
            OnTotalChanged();
            OnErrorsChanged();
        }

        private void Lines_ItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var line = (LineViewModel)sender;
            if (e.PropertyName == nameof(LineViewModel.Price))
            {
               OnTotalChanged();
            }
            else if (e.PropertyName == nameof(LineViewModel.IsEmpty))
            {
                // Only a row turning non-empty can leave the table without an empty row, so that
                // is when a new one is appended.
                if (!line.IsEmpty)
                {
                    var hasEmpty = this.Lines.Any(l => l.IsEmpty);
                    if (!hasEmpty)
                        AddEmptyLine();
                }
            }
        }

        private void RefreshOptionsList()
        {
            // The list is rebuilt from the database each time, with the debt option placed first.
            OptionsList = Product.NewQuery().OrderBy("Name").WithRelation("Supplier")
                .Get().Select(p => (ILineOption)new LineProductOption(p))
                .Prepend(lineDebtOption)
                .ToList();
        }

        protected override void OnActivated()
        {
            base.OnActivated();
            // Setting IsActive registers the debt option for messages, so debt changes refresh its
            // list while this table is active.
            lineDebtOption.IsActive = true;
            RefreshOptionsList();
            // Pinned rows are appended on every activation.
            AddPinnedProducts();
        }

        protected override void OnDeactivated()
        {
            base.OnDeactivated();
            lineDebtOption.IsActive = false;
        }

        protected void AddPinnedProducts()
        {
            var preferences = SharedValue.GetUserPreferences();

            // A pinned product id becomes a row only if that product is still among the options;
            // ids with no matching product are skipped.
            foreach (var pinnedId in preferences.PinnedProducts)
            {
                var option = OptionsList.OfType<LineProductOption>().FirstOrDefault(p => p.Product.Id == pinnedId);
                if (option != null)
                {
                    AddLine(option, 0m, true);
                }
            }
            if (preferences.PinDebtPayment)
            {
                AddLine(lineDebtOption, 0m, true);
            }
        }

        public void FillFromSale(Sale sale)
        {
            // Fix-ups are set first so the debt rows added below see the edited sale's amounts.
            lineDebtOption.SetFixUpSale(sale);
            // Try to use pinned lines
            var lineOptions = this.Lines
                .Where(line => line.Option is LineProductOption)
                .ToDictionary(line => ((LineProductOption)line.Option).Product.Id, line => line);

            foreach(var saleLine in sale.SaleLines)
            {
                if(saleLine.ProductId != null)
                {
                    if(lineOptions.TryGetValue(saleLine.ProductId.Value, out var line))
                    {
                        // Line already there, remove from options so it doesn't get filled and
                        // set its new values from the sale.
                        lineOptions.Remove(saleLine.ProductId.Value);
                        line.Price = saleLine.Price;
                        // Assigning a new option object rebuilds the row's details, because the
                        // row compares options by reference.
                        line.Option = new LineProductOption(saleLine.Product);
                    }
                    else
                    {
                        // A second sale line for a product already matched adds a separate row,
                        // because the first match was removed from the map.
                        AddProduct(saleLine.Product, saleLine.Price);
                    }
                }
                else if (saleLine.DebtId != null)
                {
                    // Sale lines with neither a product id nor a debt id are skipped.
                    AddDebt(saleLine.Debt, saleLine.Price);
                }
            }
        }

        public void FillSaleBuilder(SaleBuilder builder)
        {
            foreach(var line in this.Lines)
            {
                // Ignored rows add nothing; an exception from any row ends the loop.
                line.FillSaleBuilder(builder);
            }
        }

        public string ErrorMessage => this.Lines.ErrorMessage;

        private void OnErrorsChanged()
        {
            OnPropertyChanged(nameof(ErrorMessage));
            ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(nameof(ErrorMessage)));
            OnPropertyChanged(nameof(TotalAmountIsValid));
        }

        public bool HasErrors => !string.IsNullOrEmpty(this.lines.ErrorMessage);

        public bool? TotalAmountIsValid
        {
            get
            {
                // For example, rows of 300 and 200 with payments of 500 give true; payments of
                // 450, or a total of zero, give null, never false.
                if (!HasErrors && paymentsTotalAmount == Total && Total != 0)
                {
                    return true;
                }
                return null;
            }
        }

        public void Receive(EntityChangedMessage<Product> message)
        {
            // Any product change reloads the whole option list.
            RefreshOptionsList();
        }

        public void AddDebt(Debt debt, decimal amount)
        {
            var line = new LineViewModel();
            // Creating the details selects the debt, which sets the price to its unpaid amount;
            // the explicit amount then overrides it, so an unpaid amount of 800 with an amount of
            // 300 leaves 300.
            line.Details = lineDebtOption.ToLineDetails(line, debt);
            line.Price = amount;
            this.lines.Add(line);
        }

        public void AddDebt(Debt debt)
        {
            // Pays the whole unpaid amount.
            AddDebt(debt, debt.UnpaidAmount);
        }

        public void AddProduct(Product product, decimal price)
        {
            // The initializer sets Option before Price, so the details exist when the price is
            // validated.
            lines.Add(new LineViewModel() { Option = new LineProductOption(product), Price = price});
        }

        public event EventHandler ErrorsChanged;
    }
}
