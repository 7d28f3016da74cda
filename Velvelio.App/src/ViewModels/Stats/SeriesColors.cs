/*
 * Supplies chart series colors from a fixed ten-color palette by index, plus one separate neutral
 * gray.
 */
namespace Velvelio.App.ViewModels.Stats;

public static class SeriesColors
{
    private static readonly string[] hexColors = [
        "#1f77b4", // Blue
        "#ff7f0e", // Orange
        "#2ca02c", // Green
        "#d62728", // Red
        "#9467bd", // Purple
        "#8c564b", // Brown
        "#e377c2", // Pink
        "#7f7f7f", // Gray
        "#bcbd22", // Yellow-green
        "#17becf", // Cyan
    ];

    /// <summary>
    /// Wraps by modulo, so index 12 gives entry 2; a negative index leaves a negative remainder and
    /// the array access throws.
    /// </summary>
    public static string GetColor(int index) => hexColors[index % hexColors.Length];

    public static string CoolGray { get; } = "#B9BDC1";
}
