using CommunityToolkit.Mvvm.DependencyInjection;
using Velvelio.App.Services;
using Velvelio.Database;
using Velvelio.Database.Eloquent;
using Velvelio.Database.Eloquent.Relations;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Velvelio.App.Models
{
    /// <summary>
    /// A cash register; its cash is held in its own cash account, which carries the same name.
    /// </summary>
    [Model("CashRegisters")]
    public class CashRegister : Model<CashRegister>, IHasName
    {
        [PrimaryKey] public long Id { get; set; }

        [Column] public string Name { get; set; } = string.Empty;

        [Column] public long CashAccountId { get; set; }

        [CreatedAt] public DateTime CreatedAt { get; set; }

        [UpdatedAt] public DateTime UpdatedAt { get; set; }

        [DeletedAt] public DateTime? DeletedAt { get; set; }

        public Account CashAccount => GetRelated(CashAccountRelation);

        /// <summary>
        /// The most recently created closure of this register, read on every access.
        /// </summary>
        public CashClosure? LastCashClosure => CashClosure
            .Where("CashRegisterId", Id)
            .OrderByDesc("CreatedAt", "Id")
            .FirstOrDefault();

        [Relation]
        public BelongsTo<Account> CashAccountRelation()
        {
            return BelongsTo<Account>("CashAccountId").WithTrashed();
        }

        /// <summary>
        /// Creates the register with its cash account; a non-zero desired balance is posted as an
        /// adjustment.
        /// </summary>
        public static CashRegister CreateNewModel(string name, decimal desiredBalance)
        {
            return DB.Transaction(() =>
            {
                name = name.Trim();
                var account = Account.CreateAccount(AccountType.CashAccount, name);

                var cashRegister = new CashRegister
                {
                    Name = name,
                    CashAccountId = account.Id,
                };
                cashRegister.Save();

                if (desiredBalance != 0)
                {
                    account.CreateAdjustment(desiredBalance);
                }

                return cashRegister;
            });
        }

        /// <summary>
        /// Renames the register and its cash account.
        /// </summary>
        public void UpdateModel(string name)
        {
            DB.Transaction(() =>
            {
                Name = name.Trim();
                Save();

                CashAccount.Name = Name;
                CashAccount.Save();
            });
        }

        /// <summary>
        /// Soft-deletes the register and its cash account, and removes its assignments.
        /// </summary>
        public bool DeleteCascade()
        {
            return DB.Transaction(() =>
            {
                AssignedCashRegister.Where("CashRegisterId", Id).Delete();
                CashAccount.Delete();

                return Delete();
            });
        }

        /// <summary>
        /// The register assigned to the current user on this workstation, or null.
        /// </summary>
        public static CashRegister? GetCurrent()
        {
            if (!Ioc.Default.GetRequiredService<WorkstationService>().TryGetWorkstation(out var workstation))
            {
                return null;
            }

            return Auth.User().AssignedCashRegisters
                .FirstOrDefault(a => a.WorkstationId == workstation.Id)?
                .CashRegister;
        }

        /// <summary>
        /// On a database without registers, creates one and assigns it to the current user on the
        /// given workstation.
        /// </summary>
        public static void EnsureAtLeastOneCashRegisterExists(Workstation workstation)
        {
            if (NewQuery().Count<int>() > 0)
            {
                return;
            }

            DB.Transaction(() =>
            {
                var cashRegister = CreateNewModel("Caja principal", 0);

                new AssignedCashRegister
                {
                    UserId = Auth.UserId(),
                    WorkstationId = workstation.Id,
                    CashRegisterId = cashRegister.Id,
                    CreatedByUserId = Auth.UserId(),
                }.Save();
            });
        }
    }
}
