// Stand-in for ScottPlot 4 (not served by any registry here): what the mouse may do to a WpfPlot.
namespace ScottPlot.Control
{
    /// <summary>
    /// Pan drags the axes with the left button; Zoom scales them around the mouse with the wheel.
    /// </summary>
    public class Configuration
    {
        public bool Pan { get; set; } = true;

        public bool Zoom { get; set; } = true;
    }
}
