using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;
using SkiaSharp;

namespace Velvelio.App.Printing.Documents;

/// <summary>
/// An A4 report with a header (title and period), the content and page numbers. A FromDate of
/// DateTime.MinValue means the whole history up to ToDate.
/// </summary>
public abstract class BaseDocumentView : IDocument
{
    private static readonly Dictionary<string, string> Palette = new()
    {
        ["Gray"] = "#F2F2F2",
        ["Primary"] = "#2B4C7E",
    };

    public abstract string Title { get; }

    public virtual DateTime FromDate { get; set; }

    public virtual DateTime ToDate { get; set; }

    public TextStyle DefaultStyle => TextStyle.Default.FontSize(9);

    public void Compose(IDocumentContainer container)
    {
        container.Page(page =>
        {
            page.Size(PageSizes.A4);
            page.Margin(30);
            page.DefaultTextStyle(DefaultStyle);
            page.Header().Element(ComposeHeader);
            page.Content().Element(ComposeContent);
            page.Footer().AlignCenter().Text(text =>
            {
                text.Span("Página ");
                text.CurrentPageNumber();
                text.Span(" de ");
                text.TotalPages();
            });
        });
    }

    private void ComposeHeader(IContainer container)
    {
        container.PaddingBottom(10).Column(column =>
        {
            column.Item().Text(Title).FontSize(16).Bold().FontColor(GetColor("Primary"));
            column.Item().Text(GetPeriodText());
            column.Item().Text($"Generado el {DateTime.Now:dd/MM/yyyy HH:mm}").FontColor(Colors.Grey.Darken1);
        });
    }

    /// <summary>
    /// The table alone, unless a document overrides it.
    /// </summary>
    public virtual void ComposeContent(IContainer container)
    {
        container.Element(ComposeTable);
    }

    public abstract void ComposeTable(IContainer container);

    /// <summary>
    /// Hex code of a named colour of the report palette, as SKColor.Parse reads it.
    /// </summary>
    public string GetColor(string name)
    {
        return Palette[name];
    }

    public void DrawRoundedRectangle(SKCanvas canvas, Size size, float radius, SKColor color)
    {
        using var paint = new SKPaint
        {
            Style = SKPaintStyle.Fill,
            Color = color,
            IsAntialias = true,
        };

        canvas.DrawRoundRect(new SKRect(0, 0, size.Width, size.Height), radius, radius, paint);
    }

    /// <summary>
    /// Draws with SkiaSharp onto an SVG of the given size, for container.Svg(size => ...).
    /// </summary>
    protected static string DrawSvg(Size size, Action<SKCanvas> draw)
    {
        using var stream = new MemoryStream();
        using (var canvas = SKSvgCanvas.Create(new SKRect(0, 0, size.Width, size.Height), stream))
        {
            draw(canvas);
        }

        return Encoding.UTF8.GetString(stream.ToArray());
    }

    /// <summary>
    /// Title, period and time of generation, with no characters a file name can't hold.
    /// </summary>
    public string GetFileName()
    {
        var period = FromDate == DateTime.MinValue
            ? $"hasta {ToDate:yyyy-MM-dd}"
            : $"{FromDate:yyyy-MM-dd} a {ToDate:yyyy-MM-dd}";

        return $"{Title} {period} ({DateTime.Now:yyyy-MM-dd HH.mm.ss}).pdf";
    }

    private string GetPeriodText()
    {
        return FromDate == DateTime.MinValue
            ? $"Todo el historial hasta el {ToDate:dd/MM/yyyy}"
            : $"Desde el {FromDate:dd/MM/yyyy} hasta el {ToDate:dd/MM/yyyy}";
    }
}
