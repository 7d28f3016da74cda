/*
 * Lays out the body of a deposits report as a QuestPDF table: seven columns, a bold header row,
 * seven cells for each deposit and a closing total row. The constructor stores the deposits and
 * the date range, filling in missing ends of the range, and ComposeTable reads the deposits once
 * to fill the rows and once more to sum them.
 */
using QuestPDF.Fluent;
using QuestPDF.Infrastructure;
using Velvelio.App.ViewModels.Entities;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Velvelio.App.Printing.Documents;

/// <summary>
/// Report of client deposits: one row per deposit and a total row.
/// </summary>
public class DepositDocumentView : BaseDocumentView
{
    public DepositDocumentView(List<DepositViewModel> deposits, DateTime? fromDate, DateTime? toDate)
    {
        this.Deposits = deposits;
        // A missing start date becomes DateTime.MinValue and a missing end date becomes the
        // current local time, so the range always has two ends.
        this.FromDate = fromDate ?? DateTime.MinValue;
        this.ToDate = toDate ?? DateTime.Now;
    }

    public List<DepositViewModel> Deposits { get; set; }

    public override string Title => "Reporte de depósitos";

    public override void ComposeTable(IContainer container)
    {
        container.Table(table =>
        {
            table.ColumnsDefinition(columns =>
            {
                // Widths are shares of 21 units (3+2+4+3+3+3+3), so the client column takes 4/21
                // of the page width and the number column 2/21.
                columns.RelativeColumn(3);
                columns.RelativeColumn(2);
                columns.RelativeColumn(4);
                columns.RelativeColumn(3);
                columns.RelativeColumn(3);
                columns.RelativeColumn(3);
                columns.RelativeColumn(3);
            });

            table.Header(header =>
            {
                // QuestPDF fills cells left to right, so these seven titles must stay in the same
                // order as the seven cells added for each deposit.
                foreach (var title in new[] { "Fecha", "N°", "Cliente", "Destino", "Referencia", "Monto inicial", "Disponible" })
                {
                    header.Cell().Element(HeaderCellStyle).Text(title).Bold();
                }
            });

            // Each deposit must add exactly seven cells; one more or one fewer would shift every
            // following cell into the wrong column.
            foreach (var deposit in Deposits)
            {
                table.Cell().Element(BodyCellStyle).Text(deposit.TransactionDate.ToString("dd/MM/yyyy"));
                table.Cell().Element(BodyCellStyle).Text(deposit.DisplayId);
                // Client must be set on each deposit, because its Name is read here without a null
                // check.
                table.Cell().Element(BodyCellStyle).Text(deposit.Client.Name);
                table.Cell().Element(BodyCellStyle).Text(deposit.DestinationName);
                table.Cell().Element(BodyCellStyle).Text(deposit.Reference ?? "");
                // "C" formats the amount as currency in the current culture.
                table.Cell().Element(BodyCellStyle).AlignRight().Text(deposit.InitialAmount.ToString("C"));
                table.Cell().Element(BodyCellStyle).AlignRight().Text(deposit.AvailableAmount.ToString("C"));
            }

            // Spanning the first five columns puts the two sums under the amount columns. An empty
            // list prints a count of 0 and totals of 0.
            table.Cell().ColumnSpan(5).Element(BodyCellStyle).Text($"Total ({Deposits.Count} depósitos)").Bold();
            table.Cell().Element(BodyCellStyle).AlignRight().Text(Deposits.Sum(d => d.InitialAmount).ToString("C")).Bold();
            table.Cell().Element(BodyCellStyle).AlignRight().Text(Deposits.Sum(d => d.AvailableAmount).ToString("C")).Bold();
        });
    }

    /// <summary>
    /// The header rule is darker (#a0a0a0) than the body rules (#e0e0e0).
    /// </summary>
    private static IContainer HeaderCellStyle(IContainer container)
    {
        return container.BorderBottom(1).BorderColor("#a0a0a0").PaddingVertical(3).PaddingHorizontal(5);
    }

    private static IContainer BodyCellStyle(IContainer container)
    {
        return container.BorderBottom(1).BorderColor("#e0e0e0").PaddingVertical(3).PaddingHorizontal(5);
    }
}
