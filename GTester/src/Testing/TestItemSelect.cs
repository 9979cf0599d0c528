/*
 * A single-choice item: it tracks one selected answer index, with -1 meaning none. It loads answer
 * texts and points from table cells and hands out one reused view control. It saves the chosen
 * answer's trimmed text together with that answer's points.
 */
using System.Windows.Forms;
using System;

namespace GTester.Testing
{
    public class TestItemSelect : TestItemBase
    {
        private TestItemSelectControl control;
        #region Constructors

        public TestItemSelect()
        {
            SelectedAnswerItemIndex = -1;
        }

        public TestItemSelect(TestItemSelect oth)
            : base(oth)
        {
            SelectedAnswerItemIndex = oth.SelectedAnswerItemIndex;
        }
        #endregion

        #region Properties
        public int SelectedAnswerItemIndex { get; set; }
        #endregion

        #region Functions

        #region Internal

        /// <summary>
        /// Rows from 3 on hold answers, so row 3 maps to Answers[0]. Column 1 adds the text. Column
        /// 2 stores the points in that answer's Tag, but only if the answer already exists;
        /// unparsable points become 0. Any answer whose points equal the item's Points becomes the
        /// selection, and a later match overrides an earlier one.
        /// </summary>
        internal override void AquireString(int row, int column, string data)
        {
            base.AquireString(row, column, data);
            if (row > 2)
            {
                if (column == 1)
                    Answers.Add(new TestAnswerItem(data));
                if (column == 2 && Answers.Count > row - 3)
                {
                    double points = 0;
                    double.TryParse(data, out points);
                    Answers[row - 3].Tag = points;
                    if (points == Points)
                        SelectedAnswerItemIndex = row - 3;
                }
            }
        }

        #endregion

        #region Public

        /// <summary>
        /// The control is rebuilt only when it has no item or the randomize flag has changed.
        /// TestItem is cleared first because its setter ignores the same instance.
        /// </summary>
        public override Control ProvideTestView(bool randomize)
        {
            if (control == null)
                control = new TestItemSelectControl();
            if (control.TestItem == null || control.Randomize != randomize)
            {
                control.TestItem = null;
                control.Randomize = randomize;
                control.TestItem = this;
            }
            return control;
        }

        /// <summary>
        /// The selected answer object is remembered, not its index, so the selection survives any
        /// reordering by Randomize(). When resetChanges is true, or nothing is selected, the lookup
        /// is of null and normally yields -1.
        /// </summary>
        internal override void PrepareTest(bool resetChanges)
        {
            var item = !resetChanges && SelectedAnswerItemIndex >= 0 ? Answers[SelectedAnswerItemIndex] : null;
            Randomize();
            SelectedAnswerItemIndex = Answers.IndexOf(item);
        }
        /// <summary>
        /// Returns null when the reference is not a select item, when the answer counts differ,
        /// when there are no answers, or when the selection is out of range.
        /// </summary>
        internal override TestItemSerialized SerializeTest(TestItemBase etalon)
        {
            if (!(etalon is TestItemSelect))
                return null;
            if (etalon.Answers.Count != Answers.Count)
                return null;
            if (etalon.Answers.Count == 0)
                return null;
            if (SelectedAnswerItemIndex < 0 || SelectedAnswerItemIndex >= Answers.Count)
                return null;
            return new TestItemSerialized() { Points = (double)Answers[SelectedAnswerItemIndex].Tag, SerializedCells = { Answers[SelectedAnswerItemIndex].Text.Trim() } };
        }

        /// <summary>
        /// The first answer whose trimmed text matches is selected. If none matches, the current
        /// selection is kept.
        /// </summary>
        internal override void DeserializeTest(string[] serializedTest)
        {
            for (int i = 0; i < Answers.Count; i++)
                // The saved text was trimmed by SerializeTest.
                if (Answers[i].Text.Trim().Equals(serializedTest[0]))
                {
                    SelectedAnswerItemIndex = i;
                    break;
                }
        }

        /// <summary>
        /// Returns an empty string when nothing is selected.
        /// </summary>
        public override string ToString()
        {
            if (SelectedAnswerItemIndex == -1)
                return "";
            else return Answers[SelectedAnswerItemIndex].Text;
        }

        public override TestItemBase Clone()
        {
            return new TestItemSelect(this);
        }

        #endregion
        #endregion
    }
}
