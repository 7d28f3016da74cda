/*
 * Grouping categories for other movements in the cash report: Regular or Ammendment.
 */
using Velvelio.App.ViewModels.Entities;

namespace Velvelio.App.ViewModels.CashReport.Data
{
    public enum OtherMovementsGroupType
    {
        Regular,
        Ammendment
    }
}
