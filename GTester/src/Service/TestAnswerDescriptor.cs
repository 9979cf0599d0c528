/*
 * Wraps one spreadsheet list row holding a user's answers to a test. The row-reading constructor
 * takes school, group, username, times, total points and serialized items from fixed columns,
 * resolving school and group through the parent test's service. FinishTest and SaveTest write
 * items back from column 6 and send the row with Update. AddComment writes one item's comment cell
 * the same way. Each update replaces ListEntry with the returned row, so the next write builds on
 * it.
 */
using System;
using System.Collections.Generic;
using GTester.Testing;
using Google.GData.Client;
using Google.GData.Spreadsheets;

namespace GTester.Service
{
    public class TestAnswerDescriptor
    {
        #region Variables

        #region Private Fields

        /// <summary>
        /// Set only by the row-reading constructor; the other constructor leaves it null.
        /// </summary>
        private TestService testService;

        #endregion

        #endregion

        #region Constructors

        /// <summary>
        /// Leaves ListEntry null, so FinishTest returns Double.MinValue and SaveTest returns false
        /// until a row is assigned.
        /// </summary>
        internal TestAnswerDescriptor(TestDescriptor testDescriptor)
        {
            this.ParentTest = testDescriptor;
        }

        internal TestAnswerDescriptor(TestDescriptor testDescriptor, ListEntry entry)
        {
            this.ParentTest = testDescriptor;
            this.ListEntry = entry;
            this.testService = this.ParentTest.service;
            ParseListEntry();
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Columns are 0 school code, 1 group name, 2 username, 3 start, 4 finish, 5 total points,
        /// and 6 onward serialized test items. An unknown school or group stops parsing early, and
        /// any exception is swallowed, so the remaining properties keep their defaults
        /// (DateTime.MinValue, 0, null Tests).
        /// </summary>
        private void ParseListEntry()
        {
            try
            {
                ListEntry entry = this.ListEntry;

                School = testService.GetSchoolBySchoolCode(entry.Elements[0].Value);
                if (School == null)
                    return;
                Group = testService.GetGroupByName(School.SchoolCode, entry.Elements[1].Value);
                if (Group == null)
                    return;

                Username = entry.Elements[2].Value;
                if (!String.IsNullOrEmpty(entry.Elements[3].Value))
                    StartTime = DateTime.Parse(entry.Elements[3].Value, TestService.DefaultCultureInfo);
                if (!String.IsNullOrEmpty(entry.Elements[4].Value))
                    FinishTime = DateTime.Parse(entry.Elements[4].Value, TestService.DefaultCultureInfo);
                TotalPoints = Double.Parse(entry.Elements[5].Value, TestService.DefaultCultureInfo);

                string[] testItems = new string[entry.Elements.Count - 5];
                // Copies cells from column 6 onward in order; a row with 9 elements yields items
                // from columns 6, 7 and 8.
                for (int i = 6; i < entry.Elements.Count; i++)
                {
                    testItems[i - 6] = entry.Elements[i].Value; 
                }
                Tests = GTestHelper.DeserializeTestItems(ParentTest.EtalonTestItems, testItems);
            }
            catch
            {
            }
        }

        #endregion

        #region Public Properties

        internal Google.GData.Spreadsheets.WorksheetEntry Worksheet { get; set; }

        internal Google.GData.Spreadsheets.ListEntry ListEntry { get; set; }

        internal TestDescriptor ParentTest { get; private set; }

        public DateTime StartTime { get; set; }

        public DateTime FinishTime { get; set; }

        public string Username { get; set; }

        public SchoolDescriptor School { get; set; }

        public GroupDescriptor Group { get; set; }

        public List<TestItemBase> Tests { get; private set; }

        public Double TotalPoints { get; set; }

        #endregion

        #region Public Methods

        /// <summary>
        /// Stamps column 4 with the current time, puts a total formula sized to the item count in
        /// column 5 and the serialized items from column 6, then sends the row. Returns the
        /// serializer's total score, or Double.MinValue when there is no row, serialization gives
        /// null, the row is too short, or any call throws.
        /// </summary>
        public double FinishTest(List<TestItemBase> tests)
        {
            try
            {
                ListEntry entry = this.ListEntry;
                if (entry == null)
                    return Double.MinValue;
                double totalScore = 0;

                entry.Elements[4].Value = DateTime.Now.ToString(TestService.DefaultCultureInfo);
                entry.Elements[5].Value = GTestHelper.GenerateTotalScoreFormula(tests.Count);

                int index = 6;

                string[] testItems = GTestHelper.SerializeTestItems(tests, out totalScore);
                if (testItems == null)
                    return Double.MinValue;

                foreach (string testItem in testItems)
                {
                    if (entry.Elements.Count < index)
                        return Double.MinValue;

                    entry.Elements[index++].Value = testItem;
                }

                // Keeps the row returned by the service so later updates start from the saved
                // entry.
                ListEntry = this.ParentTest.service.SpreadsheetsService.Update<ListEntry>(entry);

                return totalScore;
            }
            catch
            {
                return Double.MinValue;
            }
        }

        /// <summary>
        /// Unlike FinishTest, leaves the finish time alone and touches only cells whose text
        /// differs; an empty cell and a null or empty item count as equal. The row is sent only
        /// when something changed, yet true is returned either way.
        /// </summary>
        public bool SaveTest(List<TestItemBase> tests)
        {
            try
            {
                ListEntry entry = this.ListEntry;
                if (entry == null || tests == null)
                    return false;

                bool isModified = false;

                double totalScore;
                string[] testItems = GTestHelper.SerializeTestItems(tests, out totalScore);

                string totalScoreFormula = GTestHelper.GenerateTotalScoreFormula(tests.Count);
                if (totalScoreFormula != entry.Elements[5].Value)
                {
                    entry.Elements[5].Value = totalScoreFormula;
                    isModified = true;
                }

                int index = 6;

                if (testItems == null)
                    return false;

                foreach (string testItem in testItems)
                {
                    if (entry.Elements.Count < index)
                        return false;

                    if (!entry.Elements[index].Value.Equals(testItem))
                    {
                        if (!String.IsNullOrEmpty(entry.Elements[index].Value) || !String.IsNullOrEmpty(testItem))
                        {
                            entry.Elements[index].Value = testItem;
                            isModified = true;
                        }
                    }
                    index++;
                }

                if (isModified)
                    ListEntry = this.ParentTest.service.SpreadsheetsService.Update<ListEntry>(entry);

                return true;
            }
            catch
            {
                return false;
            }
        }

        #endregion

        #region Internal Methods

        internal void AddComment(TestItemBase testitem, string comment)
        {
            if (Tests == null)
                return;
            int index = Tests.IndexOf(testitem);
            if (index == -1)
                return;
            // Each test item spans three cells starting at column 6, with its comment in the
            // middle one: item index 2 writes column 7 + 2*3 = 13.
            ListEntry.Elements[7 + index * 3].Value = comment;
            this.ListEntry = this.ParentTest.service.SpreadsheetsService.Update<ListEntry>(ListEntry);
            // Set only after the update returns, so a throwing update leaves the local comment
            // unchanged.
            testitem.Comment = comment;
        }

        #endregion
    }

    public enum TaskStatus { InProgress, Succeed, Failed }
}
