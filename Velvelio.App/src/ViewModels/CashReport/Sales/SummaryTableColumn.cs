/*
 * Builds the columns of a sales summary table. Each ordinary account gets its own column, while
 * client debt and client deposit accounts share one column per type with a fixed label. Accepts
 * matches an account to its column, and equality and hashing use the same type-plus-account key.
 */
using System;

using Velvelio.App.Models;

namespace Velvelio.App.ViewModels.CashReport.Sales
{
	public class SummaryTableColumn : IEquatable<SummaryTableColumn>
	{
		public AccountType Type { get; }

		public Account Account { get; }

		public string Name { get; }

		public decimal Total { get; set; }

		public int Index { get; set; }

		public SummaryTableColumn(Account account, bool tableIsForPaymentMethods)
		{
			// Debt and deposit columns keep no account, so any two such columns of one type are
			// equal.
			Account = IsDebtOrDeposit(account.Type) ? null : account;
			Type = account.Type;
			// Must run after Account is set, because GetName reads Account.Name for the other
			// types.
			Name = GetName(account.Type, tableIsForPaymentMethods);
		}

		public string GetName(AccountType type, bool tableIsForPaymentMethods) => type switch
		{
			AccountType.SupplierAccount or AccountType.CashAccount or AccountType.BankAccount or AccountType.PaymentMethodAccount => Account.Name,
			AccountType.ClientDebtAccount => tableIsForPaymentMethods ? "Pagos de deudas existentes" : "Pagos a deuda",
			AccountType.ClientDepositAccount => "Depósitos de clientes",
			_ => Account.Name,
		};

		private static bool IsDebtOrDeposit(AccountType type) => type == AccountType.ClientDebtAccount || type == AccountType.ClientDepositAccount;

		/// <summary>
		/// A deposit column accepts every deposit account, but a bank column accepts only its own
		/// account.
		/// </summary>
		public bool Accepts(Account account) => Type == account.Type && (IsDebtOrDeposit(account.Type) || Account == account);

		public bool Equals(SummaryTableColumn other)
		{
			if (other is null)
			{
				return false;
			}

			return Type == other.Type && Account == other.Account;
		}

		public override bool Equals(object obj) => Equals(obj as SummaryTableColumn);

		public override int GetHashCode() => HashCode.Combine(Type, Account);
	}
}
