/*
 * Models a question where the student puts answers in the right order. The sheet supplies the
 * answers in their correct order from column 1, row 3 onward. PrepareTest shuffles them for
 * display, and SerializeTest grades each position against the etalon copy. DeserializeTest
 * restores a saved order from stored cells.
 */
using System;
using System.Windows.Forms;
using Google.GData.Spreadsheets;

namespace GTester.Testing
{
    public class TestItemOrder : TestItemBase
    {
        public TestItemOrder()
        {
        }

        public TestItemOrder(TestItemOrder testItem) : base(testItem) { }

        /// <summary>
        /// Moves an answer
        /// </summary>
        /// <param name="answer"></param>
        /// <param name="newIndex"></param>
        public void Move(TestAnswerItem answer, int newIndex)
        {
            // An answer that is not in the list is ignored. newIndex applies after the removal, so
            // moving A to index 2 in [A,B,C] gives [B,C,A].
            int i = Answers.IndexOf(answer);
            if (i == -1) return;
            Answers.RemoveAt(i);
            Answers.Insert(newIndex, answer);
        }

        internal override void AquireString(int row, int column, string data)
        {
            base.AquireString(row, column, data);
            if (column != 1) return;
            // Rows 1 and 2 of column 1 are left to the base class. Only later rows become answers.
            if (row > 2) Answers.Add(new TestAnswerItem(data));
        }
        
        TestItemOrderControl control;
        
        public override System.Windows.Forms.Control ProvideTestView(bool randomize)
        {
            // One control is kept per item and reused across calls.
            if (control == null) control = new TestItemOrderControl();
            // The item is rebound only when the control has none or the Randomize setting changed.
            // Clearing it first makes the reassignment a real change.
            if ((control.TestItem == null) || (control.Randomize != randomize))
            {
                control.TestItem = null;
                control.Randomize = randomize;
                control.TestItem = this;
            }
            return control;
        }

        #region Test answer serializing
        internal override void PrepareTest(bool resetChanges)
        {
            if (resetChanges)
                Randomize();
        }


        internal override TestItemSerialized SerializeTest(TestItemBase etalon)
        {
            // Null means the answer cannot be graded: the etalon is not an ordering item, the
            // answer counts differ, or there are no answers (which would also divide by zero).
            if (!(etalon is TestItemOrder)) return null;
            if (etalon.Answers.Count != Answers.Count) return null;
            if (etalon.Answers.Count == 0) return null;
            TestItemSerialized testItemSerialized = new TestItemSerialized();
            // Each position whose text equals the etalon's at the same index earns an equal share
            // of the etalon's points.
            double points = etalon.Points / etalon.Answers.Count;
            for (int i = 0; i < etalon.Answers.Count; i++)
            {
                if (Answers[i].Text.Equals(etalon.Answers[i].Text))
                    testItemSerialized.Points += points;
                // Every position is stored in the student's order, whether or not it is correct.
                testItemSerialized.SerializedCells.Add(Answers[i].Text);
            }
            
            return testItemSerialized;
        }


        /// <summary>
        /// Rebuilds the order from stored cells, which are one answer text per cell as written by
        /// SerializeTest.
        /// </summary>
        internal override void DeserializeTest(string[] serializedTest)
        {
            Answers.Clear();
            foreach (var item in serializedTest)
                Answers.Add(new TestAnswerItem(item));
        }

        #endregion

        /// <summary>
        /// Lists the answers one per line in their current order.
        /// </summary>
        public override string ToString()
        {
            string text = "";
            foreach (var item in Answers)
            {
                if (text.Length > 0) text += Environment.NewLine;
                text += item.Text;
            }
            return text;
        }

        public override TestItemBase Clone()
        {
            return new TestItemOrder(this);
        }
    }
}
