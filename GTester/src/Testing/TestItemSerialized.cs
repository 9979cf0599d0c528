/*
 * Carries the grading result for one question: the points earned and the ordered cell strings to
 * store for it.
 */
using System.Collections.Generic;

namespace GTester.Testing
{
    public class TestItemSerialized
    {
        public TestItemSerialized()
        {
            SerializedCells = new List<string>();
        }

        public TestItemSerialized(double points, List<string> cells)
        {
            Points = points;
            // Stores the caller's list as given.
            SerializedCells = cells;
        }

        public double Points { set; get; }
        public List<string> SerializedCells { get; private set; }
    }
}
