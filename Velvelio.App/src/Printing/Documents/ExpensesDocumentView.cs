/*
 * Renders an expense report page: a gray rounded background, a donut chart of each expense's share
 * of the total in a 250-point square, and below it a table of color swatches, names and currency
 * amounts. The chart and the table both walk ExpenseInfo in the same order, so each slice's color
 * matches its row's swatch. All Skia drawing runs inside DrawSvg callbacks that receive the
 * container's size.
 */
using Humanizer;
using QuestPDF.Elements;
using QuestPDF.Fluent;
using QuestPDF.Infrastructure;
using static Velvelio.App.ViewModels.Main.ExpensesCard;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Velvelio.App.Printing.Documents;

public class ExpensesDocumentView : BaseDocumentView
{
    public ExpensesDocumentView(List<ExpenseInfo> expenseInfo, DateTime fromDate, DateTime toDate)
    {
        this.ExpenseInfo = expenseInfo;
        this.FromDate = fromDate;
        this.ToDate = toDate;
    }

    public List<ExpenseInfo> ExpenseInfo { get; set; }

    public override string Title => "Reporte de gastos";

    public override DateTime FromDate { get; set; }

    public override DateTime ToDate { get; set; }

    public static IContainer BodyCellStyle(IContainer container)
    {
        // The fixed 11.5 height with ScaleToFit shrinks long text to fit a single line instead of
        // letting the row grow.
        return container.BorderBottom(1).BorderColor("#e0e0e0").PaddingVertical(3).PaddingHorizontal(5).Height(11.5f).ScaleToFit().ShowEntire();
    }

    public override void ComposeContent(IContainer container)
    {
        container.PaddingTop(5).Layers(layers =>
        {
            layers.Layer().Svg(size => DrawSvg(size, canvas =>
            {
                DrawRoundedRectangle(canvas, size, 10, SKColor.Parse(GetColor("Gray")));
            }));

            // gridSize is both the side of the chart's square and the table's top offset, so the
            // table starts right below the chart.
            float gridSize = 250;
            layers.PrimaryLayer().AlignCenter().Height(gridSize).Width(gridSize).Padding(15).Element(ComposeChart);
            layers.Layer().PaddingTop(gridSize).PaddingBottom(10).PaddingHorizontal(15).Element(ComposeTable);
        });
    }

    public void DrawRectangle(SKCanvas canvas, Size size, SKColor color)
    {
        using var fillPaint = new SKPaint
        {
            Style = SKPaintStyle.Fill,
            Color = color
        };

        var rect = new SKRect(0, 0, size.Width, size.Height);

        // Fills the whole canvas it is given, so the swatch's size comes from the 3×10 element
        // that hosts it.
        canvas.DrawRect(rect, fillPaint);
    }

    public override void ComposeTable(IContainer container)
    {
        container.Table(table =>
        {
            table.ColumnsDefinition(columns =>
            {
                // Each expense adds two cells, so the four columns hold two expenses per row
                // (name, amount, name, amount); for example, five expenses give three rows, and
                // the last row is half filled.
                columns.RelativeColumn(4);
                columns.RelativeColumn(3);
                columns.RelativeColumn(4);
                columns.RelativeColumn(3);
            });
            foreach (var expense in ExpenseInfo)
            {
                table.Cell().Element(BodyCellStyle).AlignMiddle().Text(text =>
                {
                    text.Element().Height(10).Width(3).Svg(size => DrawSvg(size, canvas =>
                    {
                        DrawRectangle(canvas, size, SKColor.Parse(expense.Color));
                    }));
                    text.Span(" " + expense.Name).Style(DefaultStyle);
                    text.AlignLeft();
                });
                table.Cell().Element(BodyCellStyle).Text(text =>
                {
                    // "C" formats the amount as currency in the current culture.
                    text.Span(expense.Amount.ToString("C")).Style(DefaultStyle);
                    text.AlignRight();
                });
            }
        });
    }

    public void ComposeChart(IContainer container)
    {
        container.Svg(size => DrawSvg(size, canvas =>
        {
            var sum = ExpenseInfo.Sum(x => x.Amount);
            // In Skia, angle 0 points to 3 o'clock and positive sweeps go clockwise, so slices run
            // clockwise from there.
            var startAngle = 0f;
            foreach (var item in ExpenseInfo)
            {
                // Each slice's angle is its share of 360; for example, amounts 30 and 70 give 108°
                // and 252°.
                var sweepAngle = (float)(item.Amount / sum * 360);
                // Each arc is drawn 0.1° wider than its share, so it slightly overlaps where the
                // next slice begins.
                using (var slicePaint = new SKPaint
                {
                    Style = SKPaintStyle.Fill,
                    Color = SKColor.Parse(item.Color)
                })
                {
                    // Dibujar la porción del gráfico de dona.
                    canvas.DrawArc(new SKRect(0, 0, size.Width, size.Height), startAngle, sweepAngle + 0.1f, true, slicePaint);
                    startAngle += sweepAngle; // Actualizar el ángulo inicial para la próxima porción.
                }
            }
            // Dibujar el agujero en el centro del gráfico de dona.
            var radius = size.Width * 0.3f;
            // This is drawn after every slice so the white circle covers the pie's center and
            // leaves a ring; in a 220-point square (250 minus 15 padding per side), the radius is
            // 66.
            using var holePaint = new SKPaint
            {
                Style = SKPaintStyle.Fill,
                Color = SKColors.White
            };
            canvas.DrawCircle(size.Width / 2, size.Height / 2, radius, holePaint);
        }));
    }
}
