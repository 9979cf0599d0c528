/*
 * A test item answered by typing one free-text answer, shown through a single cached
 * TestItemInputControl and graded against a reference item by comparing trimmed, lower-cased text.
 */
using System;
using System.Windows.Forms;

namespace GTester.Testing
{
    public class TestItemInput : TestItemBase
    {
        public TestItemInput()
            : base()
        {
        }
        
        public TestItemInput(TestItemInput oth)
            : base(oth)
        {
        }

        internal override void AquireString(int row, int column, string data)
        {
            base.AquireString(row, column, data);

            // After the base reads its cells, the cell at row 3, column 1 supplies the answer
            // text.
            if (row == 3 && column == 1)
                Answers.Add(new TestAnswerItem(data));
        }

        private TestItemInputControl control = null;

        public override Control ProvideTestView(bool randomize)
        {
            if (control == null)
                control = new TestItemInputControl();

            // The control is rebuilt only when it has no item or the Randomize flag changed;
            // clearing TestItem first makes its setter, which skips an unchanged value, run again.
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
            // When resetChanges is set the item is left with exactly one empty answer; otherwise
            // the typed answer is kept.
            if (!resetChanges)
                return;

            if (Answers.Count != 1)
            {
                Answers.Clear();
                Answers.Add(new TestAnswerItem(""));
            }
            else
                Answers[0].Text = "";
        }

        internal override TestItemSerialized SerializeTest(TestItemBase etalon)
        {
            if (!(etalon is TestItemInput))
                return null;

            if (etalon.Answers.Count != 1) return null;

            if (Answers.Count != 1) return null;

            var ret = new TestItemSerialized();

            // A match earns all of the reference item's points, whatever the case or surrounding
            // spaces; the stored answer is trimmed but keeps its case.
            if (Answers[0].Text.Trim().ToLower() == etalon.Answers[0].Text.Trim().ToLower())
                ret.Points = etalon.Points;

            ret.SerializedCells.Add(Answers[0].Text.Trim());

            return ret;
        }

        internal override void DeserializeTest(string[] serializedTest)
        {
            Answers.Clear();
            // Only the first serialized cell is used; an empty array still leaves one answer.
            if (serializedTest.Length > 0)
                Answers.Add(new TestAnswerItem(serializedTest[0]));
            else
                Answers.Add(new TestAnswerItem());
        }

        public override string ToString()
        {
            if (Answers.Count > 0)
                return Answers[0].Text;
            return "";
        }

        public override TestItemBase Clone()
        {
            return new TestItemInput(this);
        }
    }
}
