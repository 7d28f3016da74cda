// Stand-in for ScottPlot 4 (not served by any registry here): the WPF plot control.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ScottPlot.Control;

namespace ScottPlot
{
    /// <summary>
    /// Shows its Plot, redrawn on Refresh and on resize. A left click raises LeftClicked; a left
    /// drag pans and the wheel zooms, as Configuration allows.
    /// </summary>
    public class WpfPlot : UserControl
    {
        /// <summary>
        /// A press and release closer than this many pixels counts as a click, not a drag.
        /// </summary>
        private const double ClickTolerance = 3;
        private const double WheelZoomFactor = 1.15;

        private readonly Canvas canvas = new() { ClipToBounds = true };
        private Point? mouseDownPosition;
        private Point lastDragPosition;
        private bool dragged;

        public WpfPlot()
        {
            Content = canvas;
            SizeChanged += (s, e) => Refresh();
        }

        public Plot Plot { get; } = new();

        public Configuration Configuration { get; } = new();

        public event EventHandler LeftClicked;

        /// <summary>
        /// Redraws the plot; lowQuality turns off anti-aliasing.
        /// </summary>
        public void Refresh(bool lowQuality = false)
        {
            Plot.Render(canvas, ActualWidth, ActualHeight, lowQuality);
        }

        /// <summary>
        /// Mouse position in axis units.
        /// </summary>
        public (double x, double y) GetMouseCoordinates()
        {
            var position = Mouse.GetPosition(this);
            return Plot.GetCoordinate(position.X, position.Y);
        }

        /// <summary>
        /// Mouse position in pixels relative to the control.
        /// </summary>
        public (float x, float y) GetMousePixel()
        {
            var position = Mouse.GetPosition(this);
            return ((float)position.X, (float)position.Y);
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            mouseDownPosition = lastDragPosition = e.GetPosition(this);
            dragged = false;
            CaptureMouse();
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (mouseDownPosition is not Point down || !Configuration.Pan) return;

            var position = e.GetPosition(this);
            if (!dragged && (position - down).Length < ClickTolerance) return;

            dragged = true;
            Plot.Pan(position.X - lastDragPosition.X, position.Y - lastDragPosition.Y);
            lastDragPosition = position;
            Refresh(lowQuality: true);
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            if (mouseDownPosition is not Point down) return;

            mouseDownPosition = null;
            ReleaseMouseCapture();

            if (dragged)
                Refresh();
            else if ((e.GetPosition(this) - down).Length < ClickTolerance)
                LeftClicked?.Invoke(this, EventArgs.Empty);
        }

        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            base.OnMouseWheel(e);
            if (!Configuration.Zoom) return;

            var position = e.GetPosition(this);
            Plot.Zoom(e.Delta > 0 ? WheelZoomFactor : 1 / WheelZoomFactor, position.X, position.Y);
            Refresh();
            e.Handled = true;
        }
    }
}
