// Stand-in for ScottPlot 4 (not served by any registry here): marker shapes.
namespace ScottPlot
{
    public enum MarkerShape
    {
        filledCircle,
        openCircle,
    }
}
