/*
 * Holds a question with several right answers, filled cell by cell through AquireString, where
 * each answer given positive points starts out selected. PrepareTest reorders the answers and maps
 * the selected indexes to the answers' new places, so the selection follows the answers rather
 * than their positions. SerializeTest sums the points of the selected answers and records their
 * trimmed texts, and DeserializeTest rebuilds the selection by matching those texts. One view
 * control is created on first request and reused.
 */
using System.Collections.Generic;
using System.Windows.Forms;

namespace GTester.Testing
{
    /// <summary>
    /// Question with several right answers: rows from 3 hold an answer in column 1 and, for a
    /// right one, its points in column 2.
    /// </summary>
    public class TestItemMultiselect : TestItemBase
    {
        private TestItemMultiselectControl control;

        public TestItemMultiselect()
        {
            SelectedAnswerIndexes = new List<int>();
        }

        public TestItemMultiselect(TestItemMultiselect oth)
            : base(oth)
        {
            // The copy gets its own list, so changing one item's selection leaves the other's
            // alone.
            SelectedAnswerIndexes = new List<int>(oth.SelectedAnswerIndexes);
        }

        /// <summary>
        /// Indexes into Answers; after loading they mark the answers with points, and later they
        /// hold whatever PrepareTest or DeserializeTest leave.
        /// </summary>
        public List<int> SelectedAnswerIndexes { get; private set; }

        internal override void AquireString(int row, int column, string data)
        {
            base.AquireString(row, column, data);
            // Rows 0 to 2 go only to the base; answer index is row - 3, so row 3 is Answers[0].
            if (row > 2)
            {
                if (column == 1)
                    Answers.Add(new TestAnswerItem(data) { Tag = 0d });
                // Points apply only after column 1 of the same row has added its answer, e.g. row
                // 5 column 2 needs at least 3 answers and sets Answers[2].
                if (column == 2 && Answers.Count > row - 3)
                {
                    double points = 0;
                    // Text that does not parse leaves points at 0, so the answer counts as wrong
                    // and is not preselected.
                    double.TryParse(data, out points);
                    Answers[row - 3].Tag = points;
                    if (points > 0)
                        SelectedAnswerIndexes.Add(row - 3);
                }
            }
        }

        public override Control ProvideTestView(bool randomize)
        {
            if (control == null)
                control = new TestItemMultiselectControl();
            // The view is rebound only when it has no item or the randomize flag changed; TestItem
            // is cleared first so the new value differs from the old.
            if (control.TestItem == null || control.Randomize != randomize)
            {
                control.TestItem = null;
                control.Randomize = randomize;
                control.TestItem = this;
            }
            return control;
        }

        internal override void PrepareTest(bool resetChanges)
        {
            // Selected answers are kept as objects, since Randomize reorders Answers and old
            // indexes would point at other answers; with resetChanges this stays empty and the
            // selection ends cleared.
            List<TestAnswerItem> selected = new List<TestAnswerItem>();
            if (!resetChanges)
                foreach (int i in SelectedAnswerIndexes)
                    selected.Add(Answers[i]);
            Randomize();
            SelectedAnswerIndexes.Clear();
            // IndexOf finds each remembered answer at its new place after the reorder.
            foreach (TestAnswerItem item in selected)
                SelectedAnswerIndexes.Add(Answers.IndexOf(item));
        }

        /// <summary>
        /// The points of the chosen answers; a cell with the text of each.
        /// </summary>
        internal override TestItemSerialized SerializeTest(TestItemBase etalon)
        {
            // Null is returned for an etalon of another kind, a different answer count, or no
            // answers at all.
            if (!(etalon is TestItemMultiselect))
                return null;
            if (etalon.Answers.Count != Answers.Count)
                return null;
            if (etalon.Answers.Count == 0)
                return null;
            TestItemSerialized result = new TestItemSerialized();
            foreach (int i in SelectedAnswerIndexes)
            {
                // One index outside Answers makes the whole result null rather than a partial one.
                if (i < 0 || i >= Answers.Count)
                    return null;
                // Tag holds the points as a double from AquireString; e.g. selected answers worth
                // 2 and 0.5 give Points 2.5.
                result.Points += (double)Answers[i].Tag;
                result.SerializedCells.Add(Answers[i].Text.Trim());
            }
            return result;
        }

        internal override void DeserializeTest(string[] serializedTest)
        {
            SelectedAnswerIndexes.Clear();
            // Each text selects the first answer with exactly that text not yet selected, so two
            // equal texts select two answers; texts with no match are skipped.
            foreach (string text in serializedTest)
                for (int i = 0; i < Answers.Count; i++)
                    if (Answers[i].Text.Equals(text) && !SelectedAnswerIndexes.Contains(i))
                    {
                        SelectedAnswerIndexes.Add(i);
                        break;
                    }
        }

        public override string ToString()
        {
            // Selected answer texts one per line; empty when nothing is selected.
            string result = "";
            foreach (int i in SelectedAnswerIndexes)
            {
                if (result.Length > 0) result += System.Environment.NewLine;
                result += Answers[i].Text;
            }
            return result;
        }

        public override TestItemBase Clone()
        {
            return new TestItemMultiselect(this);
        }
    }
}
