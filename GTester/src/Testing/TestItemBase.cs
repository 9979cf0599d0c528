using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace GTester.Testing
{
    /// <summary>
    /// Base of the test item types: the question, its points and answers, read from a block of
    /// the questions sheet, shown by a control, scored and serialized against the etalon item.
    /// </summary>
    public abstract class TestItemBase
    {
        private static Random random = new Random();

        protected TestItemBase()
        {
            Answers = new List<TestAnswerItem>();
        }

        protected TestItemBase(TestItemBase oth)
            : this()
        {
            Queston = oth.Queston;
            Points = oth.Points;
            MaxPoints = oth.MaxPoints;
            Comment = oth.Comment;
            foreach (TestAnswerItem answer in oth.Answers)
                Answers.Add(new TestAnswerItem(answer.Text) { Tag = answer.Tag });
        }

        public string Queston { get; set; }
        public double Points { get; set; }
        public double MaxPoints { get; set; }
        public string Comment { get; set; }
        public List<TestAnswerItem> Answers { get; private set; }

        /// <summary>
        /// Takes one cell of the item's block: row is the line within the block, 2 and below
        /// after the header line.
        /// </summary>
        internal virtual void AquireString(int row, int column, string data)
        {
        }

        public abstract Control ProvideTestView(bool randomize);

        internal abstract void PrepareTest(bool resetChanges);

        internal abstract TestItemSerialized SerializeTest(TestItemBase etalon);

        internal abstract void DeserializeTest(string[] serializedTest);

        public abstract TestItemBase Clone();

        /// <summary>
        /// A copy of the etalon item holding the answer stored in the cells.
        /// </summary>
        internal static TestItemBase DeserializeTest(TestItemBase etalon, string[] cells)
        {
            TestItemBase item = etalon.Clone();
            item.DeserializeTest(cells);
            return item;
        }

        protected void Randomize()
        {
            for (int i = Answers.Count - 1; i > 0; i--)
            {
                int j = random.Next(i + 1);
                TestAnswerItem answer = Answers[i];
                Answers[i] = Answers[j];
                Answers[j] = answer;
            }
        }

        public string GetFormattedPointsString()
        {
            return string.Format("Бали: {0}", MaxPoints);
        }
    }
}
