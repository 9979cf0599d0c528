/*
 * Checks how each kind of test item scores against the sample math test's decoded items, the
 * etalon, and how its cells are written and read back. Fresh clones an etalon item and prepares
 * it, the test fills in answers, and RoundTrip serializes the item against the etalon, reads the
 * cells back with DeserializeTest and requires the same text. RoundTrip returns the serialized
 * form, whose Points each test checks. The etalon is decoded once into a static field that every
 * test shares, so tests change only clones. The last test writes a worksheet cell by cell and
 * decodes it.
 */
using System;
using System.Collections.Generic;
using Google.GData.Client;
using Google.GData.Spreadsheets;
using GTester.Service;
using GTester.Testing;
using Xunit;

namespace GTester.Tests
{
    /// <summary>
    /// Scoring against the etalon, and the serialized cells read back through DeserializeTest.
    /// </summary>
    public class TestItemTests
    {
        /// <summary>
        /// Filled lazily by Fresh, while RoundTrip indexes it directly, so each test calls Fresh
        /// before any round trip.
        /// </summary>
        static List<TestItemBase> etalon;

        static T Fresh<T>(int index) where T : TestItemBase
        {
            if (etalon == null)
                etalon = SampleStore.Open().GetTestDescriptorByName(SampleStore.MathTest).DecodeTests();
            // Item kinds by index, as the casts show: 0 select, 1 input, 2 insert, 3 order, 4
            // multiselect, 5 categorize, 6 picture categorize.
            T item = (T)etalon[index].Clone();
            item.PrepareTest(true);
            return item;
        }

        /// <summary>
        /// Read-back is compared by ToString only; scores come from the serialized form alone.
        /// </summary>
        static TestItemSerialized RoundTrip(TestItemBase item, int index)
        {
            TestItemSerialized serialized = item.SerializeTest(etalon[index]);
            TestItemBase read = TestItemBase.DeserializeTest(etalon[index], serialized.SerializedCells.ToArray());
            Assert.Equal(item.ToString(), read.ToString());
            return serialized;
        }

        /// <summary>
        /// Finds each answer by exact text. A select item keeps only the last choice, while for any
        /// other item the cast to multiselect adds indexes, and kinds other than these two throw.
        /// </summary>
        static void Choose(TestItemBase item, params string[] texts)
        {
            foreach (string text in texts)
            {
                TestAnswerItem answer = item.Answers.Find(a => a.Text == text);
                if (item is TestItemSelect)
                    ((TestItemSelect)item).SelectedAnswerItemIndex = item.Answers.IndexOf(answer);
                else
                    ((TestItemMultiselect)item).SelectedAnswerIndexes.Add(item.Answers.IndexOf(answer));
            }
        }

        [Fact]
        public void SelectScoresThePointsOfTheChosenAnswer()
        {
            TestItemSelect item = Fresh<TestItemSelect>(0);
            Assert.Equal(-1, item.SelectedAnswerItemIndex);
            // A select item with no choice serializes to null.
            Assert.Null(item.SerializeTest(etalon[0]));
            Choose(item, "4");
            // Choosing "4" scores 2 and choosing "5" instead scores 0.
            Assert.Equal(2, RoundTrip(item, 0).Points);
            Choose(item, "5");
            Assert.Equal(0, RoundTrip(item, 0).Points);

            // An answer with spaces round it is saved trimmed and still found when read back.
            TestItemSelect spaced = (TestItemSelect)etalon[0].Clone();
            spaced.Answers.Find(a => a.Text == "5").Text = " 5 ";
            item = (TestItemSelect)spaced.Clone();
            Choose(item, " 5 ");
            Assert.Equal(" 5 ", TestItemBase.DeserializeTest(spaced, item.SerializeTest(spaced).SerializedCells.ToArray()).ToString());
        }

        [Fact]
        public void InputIgnoresCaseAndSpacesButKeepsTheText()
        {
            TestItemInput item = Fresh<TestItemInput>(1);
            // A prepared input item starts with empty text.
            Assert.Equal("", item.ToString());
            item.Answers[0].Text = " СУМА ";
            TestItemSerialized serialized = item.SerializeTest(etalon[1]);
            Assert.Equal(1, serialized.Points);
            // The saved cell is trimmed but keeps its case, and it still scores 1.
            Assert.Equal("СУМА", serialized.SerializedCells[0]);
            item.Answers[0].Text = "різниця";
            Assert.Equal(0, RoundTrip(item, 1).Points);
        }

        [Fact]
        public void InsertGivesAShareForEachRightGap()
        {
            TestItemInsert item = Fresh<TestItemInsert>(2);
            item.Answers[0].Text = "180";
            item.Answers[1].Text = "300";
            // The gaps are filled with 180 and 300, and they score 1; ToString puts the answers
            // into the question sentence.
            Assert.Equal(1, RoundTrip(item, 2).Points);
            Assert.Equal("Сума кутів трикутника дорівнює 180 градусів, а квадрата 300 градусів.", item.ToString());
        }

        [Fact]
        public void OrderGivesAShareForEachRightPlace()
        {
            TestItemOrder item = Fresh<TestItemOrder>(3);
            // Placing "12", "5" and "1" at the first three positions scores 1, and the two later
            // moves raise the score to 3.
            item.Move(item.Answers.Find(a => a.Text == "12"), 0);
            item.Move(item.Answers.Find(a => a.Text == "5"), 1);
            item.Move(item.Answers.Find(a => a.Text == "1"), 2);
            Assert.Equal(1, RoundTrip(item, 3).Points);
            item.Move(item.Answers[2], 0);
            item.Move(item.Answers[2], 1);
            Assert.Equal(3, RoundTrip(item, 3).Points);
        }

        [Fact]
        public void MultiselectAddsThePointsOfEachChosenAnswer()
        {
            TestItemMultiselect item = Fresh<TestItemMultiselect>(4);
            Assert.Empty(item.SelectedAnswerIndexes);
            // An empty selection scores 0; choosing "8" and "3" scores 1, and adding "2" makes 2.
            Assert.Equal(0, RoundTrip(item, 4).Points);
            Choose(item, "8", "3");
            Assert.Equal(1, RoundTrip(item, 4).Points);
            Choose(item, "2");
            Assert.Equal(2, RoundTrip(item, 4).Points);
        }

        [Fact]
        public void CategorizeGivesAShareForEachAnswerInItsCategory()
        {
            TestItemCategorize item = Fresh<TestItemCategorize>(5);
            // Puts the answers in the etalon's order by matching text.
            item.Answers.Sort((a, b) => etalon[5].Answers.FindIndex(e => e.Text == a.Text) - etalon[5].Answers.FindIndex(e => e.Text == b.Text));
            // After preparation every answer has Tag 0, meaning no category.
            Assert.True(item.Answers.TrueForAll(a => a.Tag.Equals(0)));
            item.Answers.Find(a => a.Text == "Трикутник").Tag = 1;
            item.Answers.Find(a => a.Text == "Коло").Tag = 1;
            item.Answers.Find(a => a.Text == "Еліпс").Tag = 2;
            Assert.Equal(2, RoundTrip(item, 5).Points);
            // ToString prints each category with its answers on its own line.
            Assert.Equal("Многокутники: Трикутник, Коло" + Environment.NewLine + "Криві: Еліпс", item.ToString());
        }

        [Fact]
        public void PicCategorizeGivesAShareForEachAnswerInItsCell()
        {
            TestItemPicCategorize item = Fresh<TestItemPicCategorize>(6);
            item.Answers.Find(a => a.Text == "Вершина").Tag = 1;
            Assert.Equal(1, RoundTrip(item, 6).Points);
            item.Answers.Find(a => a.Text == "Вершина").Tag = 2;
            item.Answers.Find(a => a.Text == "Сторона").Tag = 1;
            // Moving both answers to other cells scores 0.
            Assert.Equal(0, RoundTrip(item, 6).Points);
        }

        [Fact]
        public void ClonesCopyTheAnswersSoTheEtalonStaysAsItWas()
        {
            // Changing the clone leaves the etalon's selection, text and tag unchanged; the etalon
            // stores that tag as the double 1.
            TestItemMultiselect item = Fresh<TestItemMultiselect>(4);
            item.Answers[0].Text = "змінено";
            Assert.Equal(new List<int> { 0, 2 }, ((TestItemMultiselect)etalon[4]).SelectedAnswerIndexes);
            Assert.Equal("2", etalon[4].Answers[0].Text);
            Assert.Equal(1d, etalon[4].Answers[0].Tag);
        }

        [Fact]
        public void DecodeTestItemsSkipsABlockWithBadPointsOrAnUnknownType()
        {
            TestService service = SampleStore.Open();
            SpreadsheetEntry document = service.GetTestDescriptorByName(SampleStore.MathTest).Spreadsheet;
            WorksheetEntry sheet = document.Worksheets.Insert(new WorksheetEntry(40, 3, "перевірка"));
            Uri cells = new Uri(sheet.CellFeedLink);
            // Four blocks, ten rows apart; column 0 is the row and columns 1 to 3 are cell values,
            // with empty values not written. Block two has non-numeric points and block three the
            // unknown type "essay", so only blocks one and four should decode.
            string[,] rows = {
                { "1", "Питання 1", "1", "input" }, { "3", "так", "", "" },
                { "11", "Питання 2", "багато", "input" }, { "13", "ні", "", "" },
                { "21", "Питання 3", "2", "essay" }, { "23", "може", "", "" },
                { "31", "Питання 4", "3", "input" }, { "33", "так", "", "" } };
            for (int r = 0; r < rows.GetLength(0); r++)
                for (int c = 1; c < 4; c++)
                    if (rows[r, c] != "")
                        service.SpreadsheetsService.Insert(cells, new CellEntry(uint.Parse(rows[r, 0]), (uint)c, rows[r, c]));

            List<TestItemBase> items = GTestHelper.DecodeTestItems(service.SpreadsheetsService, sheet);
            Assert.Equal(2, items.Count);
            Assert.Equal("Питання 4", items[1].Queston);
            Assert.Equal(3, items[1].Points);
            Assert.Equal("так", items[1].ToString());
            Assert.Equal("так", items[0].ToString());
        }
    }
}
