/*
 * Holds one test's registration for a group: its open window, the time allowed, the marks-view
 * deadline and a testing-mode flag, and stores them as one row of seven cells in the parent test's
 * registration sheet. SaveChanges updates that row through the spreadsheet service when a list
 * entry is already held. Otherwise it inserts a new row and keeps the returned entry, so later
 * saves update that same row.
 */
using System;
using Google.GData.Spreadsheets;

namespace GTester.Service
{
    public class TestRegisterInformation
    {
        public TestRegisterInformation(TestDescriptor parentTest)
        {
            ParentTest = parentTest;
        }

        public GroupDescriptor Group { get; set; }

        public DateTime TestStart { get; set; }

        public DateTime TestFinish { get; set; }

        public TimeSpan TimeOnTest { get; set; }

        public DateTime MarksViewDeadline { get; set; }

        public TestDescriptor ParentTest { get; private set; }

        public bool IsInTestingMode { get; set; }

        internal ListEntry ListEntry { get; set; }

        /// <summary>
        /// Both bounds are exclusive and use local time, so at exactly TestStart or TestFinish the
        /// test cannot be taken.
        /// </summary>
        public bool CanPassTest
        {
            get { return DateTime.Now > TestStart && DateTime.Now < TestFinish; }
        }

        public bool CanViewMarks
        {
            get { return DateTime.Now < MarksViewDeadline; }
        }

        public void SaveChanges()
        {
            if (ListEntry != null)
            {
                // Cell order is the same in the insert branch: school code, group name, start,
                // finish, time on test, marks deadline, testing-mode flag. Dates use the shared
                // culture, while the span and the flag use their own ToString.
                ListEntry.Elements[0].Value = Group.SchoolCode;
                ListEntry.Elements[1].Value = Group.Name;
                ListEntry.Elements[2].Value = TestStart.ToString(TestService.DefaultCultureInfo);
                ListEntry.Elements[3].Value = TestFinish.ToString(TestService.DefaultCultureInfo);
                ListEntry.Elements[4].Value = TimeOnTest.ToString();
                ListEntry.Elements[5].Value = MarksViewDeadline.ToString(TestService.DefaultCultureInfo);
                ListEntry.Elements[6].Value = IsInTestingMode.ToString();
                ListEntry = ParentTest.service.SpreadsheetsService.Update(ListEntry);
            }
            else
            {
                string[] items = new[]
                                     {
                                         Group.SchoolCode,
                                         Group.Name,
                                         TestStart.ToString(TestService.DefaultCultureInfo),
                                         TestFinish.ToString(TestService.DefaultCultureInfo),
                                         TimeOnTest.ToString(),
                                         MarksViewDeadline.ToString(TestService.DefaultCultureInfo),
                                         IsInTestingMode.ToString()
                                     };
                ListEntry = Testing.GTestHelper.InsertLine(ParentTest.service.SpreadsheetsService, ParentTest.GetRegistrationSheet(), items);
            }
        }
    }
}
