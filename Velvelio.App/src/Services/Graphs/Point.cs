/*
 * Holds one graph bucket: a zero-based Position with an Amount and a Count.
 */
namespace Velvelio.App.Services.Graphs
{
    public class Point
    {
        public int Position { get; set; }
        public decimal Amount { get; set; }
        public int Count { get; set; }
    }
}
