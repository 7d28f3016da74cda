/*
 * Turns ScottPlot bar plots into hit-test rectangles in plot coordinates, one per nonzero bar,
 * sorted by left edge. TestCollision and GetNearest depend on that X ordering to stop scanning
 * early, so any list given to them must be sorted the same way.
 */
using ScottPlot.Plottable;
using System;
using System.Collections.Generic;

using System.Windows;

namespace Velvelio.Windows.Views.Stats;

public class BarCollider
{
    public int SeriesIndex { get; }
    public int BarIndex { get; }
    public Rect Rectangle { get; }

    public BarCollider(int seriesIndex, int barIndex, Rect rectangle)
    {
        SeriesIndex = seriesIndex;
        BarIndex = barIndex;
        Rectangle = rectangle;
    }

    public static List<BarCollider> FromBarPlots(BarPlot[] barPlots)
    {
        if (barPlots.Length == 0)
        {
            return new List<BarCollider>();
        }

        // The capacity assumes every plot has as many values as the first one; it only sizes the
        // list and does not limit it.
        var barColliders = new List<BarCollider>(barPlots.Length * barPlots[0].Values.Length);

        for (int i = 0; i < barPlots.Length; i++)
        {
            var barPlot = barPlots[i];
            for (int j = 0; j < barPlot.Values.Length; j++)
            {
                var value = barPlot.Values[j];
                // Zero bars get no collider, so BarIndex values within a series can have gaps.
                if (value == 0.0)
                    continue;

                var width = barPlot.BarWidth;
                // Left edge, for example offset 0, position 2 and width 0.8 give x = 1.6.
                var x = barPlot.PositionOffset + barPlot.Positions[j] - width / 2;
                // Y is the bar's lower edge (the base, or base plus value for negative bars), and the
                // height is the absolute value, so negative bars also give a positive-height rectangle.
                var y = barPlot.ValueBase + barPlot.ValueOffsets[j] + Math.Min(value, 0.0);

                barColliders.Add(new BarCollider(i, j, new Rect(x, y, width, Math.Abs(value))));
            }
        }

        // Sorting by left edge is what lets the two search methods break out early.
        barColliders.Sort((a, b) => a.Rectangle.X.CompareTo(b.Rectangle.X));

        return barColliders;
    }

    public static bool TestCollision(IReadOnlyList<BarCollider> barColliders, double px, double py, out BarCollider? hit)
    {
        for (int i = 0; i < barColliders.Count; i++)
        {
            var collider = barColliders[i];

            // Bars ending left of the point cannot contain it, so they are skipped.
            if (collider.Rectangle.Right < px)
                continue;

            // Every later collider starts even further right, so none can contain the point.
            if (collider.Rectangle.X > px)
                break;

            // Where bars overlap, the one with the smaller left edge wins.
            if (collider.Rectangle.Contains(px, py))
            {
                hit = collider;
                return true;
            }
        }

        hit = null;
        return false;
    }

    public static BarCollider? GetNearest(IReadOnlyList<BarCollider> barColliders, double px)
    {
        double distance = double.PositiveInfinity;
        BarCollider? nearest = null;

        for (int i = 0; i < barColliders.Count; ++i)
        {
            var collider = barColliders[i];

            var localDistance = Math.Abs((collider.Rectangle.X + collider.Rectangle.Width / 2) - px);
            // Stops at the first center that is no closer than the best so far, and a tie keeps
            // the earlier bar. For example, centers 1, 2 and 3 with px 2.2 give distances 1.2, 0.2
            // and 0.8, so the bar centered at 2 is returned. An empty list returns null.
            if (!(localDistance < distance))
                break;

            nearest = collider;
            distance = localDistance;
        }

        return nearest;
    }
}
