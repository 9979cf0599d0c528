/*
 * These tests check answers, comments and registration windows that are kept in the spreadsheet
 * store. Each test opens a fresh copy of the store with SampleStore.Open and makes its changes
 * through the service objects. It then reads the data back through SampleStore.Reopen, a second
 * service over the same files, so the assertions see what was persisted and not the objects still
 * in memory. The last test drives GTestHelper's background sheet generation: it polls
 * IsResultWSGenerated, listens to the static ProgressReport event, and holds the object returned
 * by StoreLock to keep that work waiting.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Threading;
using Google.GData.Client;
using Google.GData.Spreadsheets;
using GTester.Service;
using GTester.Testing;
using Xunit;

namespace GTester.Tests
{
    public class AnswerTests
    {
        /// <summary>
        /// Each item is cloned and then prepared with PrepareTest(true), and the results keep the
        /// input order. Index i of the result therefore lines up with index i of the decoded list,
        /// which the tests rely on when they score against the decoded items.
        /// </summary>
        static List<TestItemBase> Clones(List<TestItemBase> items)
        {
            List<TestItemBase> clones = new List<TestItemBase>();
            foreach (TestItemBase item in items)
            {
                TestItemBase clone = item.Clone();
                clone.PrepareTest(true);
                clones.Add(clone);
            }
            return clones;
        }

        [Fact]
        public void AStudentsAnswerIsSavedFinishedAndReadBack()
        {
            TestService service = SampleStore.Open();
            TestDescriptor test = service.GetTestDescriptorByName(SampleStore.MathTest);
            GroupDescriptor group = service.GetStudentById(SampleStore.Maria).Group;
            List<TestItemBase> items = Clones(test.DecodeTests());
            TestAnswerDescriptor answer = test.GetTestAnswerDescriptor(true, group, SampleStore.Maria.ToString());
            // A second request with the same arguments must return the very same descriptor, so
            // the student's answer row is looked up or created once and then reused.
            Assert.Same(answer, test.GetTestAnswerDescriptor(true, group, SampleStore.Maria.ToString()));
            ((TestItemSelect)items[0]).SelectedAnswerItemIndex = items[0].Answers.FindIndex(a => a.Text == "4");
            // Item 1 is the typed-input question; the text of its single answer is what the
            // student typed.
            items[1].Answers[0].Text = "сума";
            ((TestItemOrder)items[3]).Move(items[3].Answers.Find(a => a.Text == "12"), 0);
            ((TestItemOrder)items[3]).Move(items[3].Answers.Find(a => a.Text == "1"), 1);
            // SaveTest stores the partial answers. The gap at item 2 is filled only after this
            // save, so FinishTest has to store the later state for the assertions at the end to
            // hold.
            Assert.True(answer.SaveTest(items));
            items[2].Answers[0].Text = "180";
            // FinishTest returns the total points; the value 4 is the sum of the per-question
            // points checked below, 2+1+1+0+0+0+0.
            Assert.Equal(4, answer.FinishTest(items));

            TestDescriptor read = SampleStore.Reopen().GetTestDescriptorByName(SampleStore.MathTest);
            // CacheAnswers is called before GetTestAnswersByGroup, as in every test here that
            // reads answers from a reopened test.
            read.CacheAnswers();
            TestAnswerDescriptor stored = read.GetTestAnswersByGroup(group).Find(a => a.Username == SampleStore.Maria.ToString());
            Assert.Equal(4, stored.TotalPoints);
            Assert.Equal(new double[] { 2, 1, 1, 0, 0, 0, 0 }, stored.Tests.ConvertAll(t => t.Points).ToArray());
            // Comparing the text form of each stored item with the submitted one shows that every
            // answer came back as it was given.
            for (int i = 0; i < items.Count; i++)
                Assert.Equal(items[i].ToString(), stored.Tests[i].ToString());
            // Once the answers are cached, the descriptor lookup returns the cached instance that
            // was found in the group list.
            Assert.Same(stored, read.GetTestAnswerDescriptor(true, group, SampleStore.Maria.ToString()));
        }

        [Fact]
        public void ACommentIsAddedAndReadBack()
        {
            TestService service = SampleStore.Open();
            TestDescriptor test = service.GetTestDescriptorByName(SampleStore.MathTest);
            test.CacheAnswers();
            TestAnswerDescriptor answer = test.GetTestAnswersByGroup(service.GetGroupByName("kyiv-1", "5-Б"))[0];
            // Total points are checked before the comment is added, so the check at the end shows
            // that adding a comment leaves the score alone.
            Assert.Equal(14, answer.TotalPoints);
            answer.AddComment(answer.Tests[3], "Порядок правильний");

            test = SampleStore.Reopen().GetTestDescriptorByName(SampleStore.MathTest);
            test.CacheAnswers();
            answer = test.GetTestAnswersByGroup(service.GetGroupByName("kyiv-1", "5-Б"))[0];
            Assert.Equal("Порядок правильний", answer.Tests[3].Comment);
            // A question without a comment reads back as an empty string, not null.
            Assert.Equal("", answer.Tests[2].Comment);
            Assert.Equal(14, answer.TotalPoints);
        }

        [Fact]
        public void ATestIsRegisteredForAGroupAndItsWindowRead()
        {
            TestService service = SampleStore.Open();
            GroupDescriptor group = service.GetGroupByName("lviv-5", "6-А");
            TestDescriptor test = service.GetTestDescriptorByName(SampleStore.MathTest);
            // The registration rows are loaded before any group is queried.
            test.UpdateRegisterInformation();
            Assert.False(test.IsGroupSubscribedOnTest(group));
            // For group 8-В the call returns null, while 6-А gets an editable object even though
            // it is not yet subscribed.
            Assert.Null(test.GetTestInformationForGroup(service.GetGroupByName("lviv-5", "8-В")));
            TestRegisterInformation info = test.GetTestInformationForGroup(group);
            // The window opened an hour ago and closes in an hour, and the marks deadline passed
            // yesterday; this gives CanPassTest true and CanViewMarks false.
            info.TestStart = DateTime.Now.AddHours(-1);
            info.TestFinish = DateTime.Now.AddHours(1);
            info.TimeOnTest = TimeSpan.FromMinutes(40);
            info.MarksViewDeadline = DateTime.Now.AddDays(-1);
            info.SaveChanges();

            TestDescriptor read = SampleStore.Reopen().GetTestDescriptorByName(SampleStore.MathTest);
            read.UpdateRegisterInformation();
            TestRegisterInformation stored = read.GetTestInformationForGroup(group);
            Assert.True(stored.CanPassTest);
            Assert.False(stored.CanViewMarks);
            Assert.Equal(TimeSpan.FromMinutes(40), stored.TimeOnTest);

            // The same info object is saved a second time: the window closed a minute ago and the
            // marks deadline is a week away, which swaps both flags.
            info.TestFinish = DateTime.Now.AddMinutes(-1);
            info.MarksViewDeadline = DateTime.Now.AddDays(7);
            info.SaveChanges();
            read = SampleStore.Reopen().GetTestDescriptorByName(SampleStore.MathTest);
            read.UpdateRegisterInformation();
            stored = read.GetTestInformationForGroup(group);
            Assert.False(stored.CanPassTest);
            Assert.True(stored.CanViewMarks);
            // After both saves the registration sheet holds three rows as counted by
            // CountRegistrationRows.
            Assert.Equal(3, CountRegistrationRows(read));
        }

        /// <summary>The stand-in store's lock: holding it keeps every request waiting.</summary>
        internal static object StoreLock()
        {
            // Reflection finds the type by name in the same assembly as SpreadsheetsService and
            // reads its static non-public Sync field. If the type is missing, GetType returns null
            // and the chain throws NullReferenceException.
            return typeof(SpreadsheetsService).Assembly.GetType("Google.GData.Spreadsheets.SpreadsheetStore").GetField("Sync", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        }

        /// <summary>
        /// The method queries the list feed of the test's registration sheet and returns the entry
        /// count minus one; for example, 4 entries give 3.
        /// </summary>
        static int CountRegistrationRows(TestDescriptor test)
        {
            WorksheetEntry sheet = test.GetRegistrationSheet();
            return test.service.SpreadsheetsService.Query(new ListQuery(sheet.Links.FindService(GDataSpreadsheetsNameTable.ListRel, null).AbsoluteUri)).Entries.Count - 1;
        }

        [Fact]
        public void TheTestPagesAreRemadeAndAResultSubmitted()
        {
            TestService service = SampleStore.Open();
            TestDescriptor test = service.GetTestDescriptorByName(SampleStore.MathTest);
            // The decoded items are kept untouched as the reference that the submitted clones are
            // scored against.
            List<TestItemBase> items = test.DecodeTests();
            SpreadsheetsService ss = service.SpreadsheetsService;
            SpreadsheetEntry document = test.Spreadsheet;
            WorksheetFeed pages = document.Worksheets;
            // The result and registration sheets are deleted so that generation starts with
            // neither of them present.
            GTestHelper.DeletePage(ss, GTestHelper.GetResultWorksheet(pages));
            GTestHelper.DeletePage(ss, GTestHelper.GetRegistrationWorksheet(pages));
            Assert.False(GTestHelper.ResultWSExists(ss, document));

            double lastProgress = 0;
            Exception lastError = null;
            // The handler only records the latest report; the captured locals are what the
            // assertions read afterwards.
            EventHandler<GTestHelper.ProgressReportEventArgs> report = delegate(object sender, GTestHelper.ProgressReportEventArgs e)
            {
                lastProgress = e.Progress;
                lastError = e.Error;
            };
            // ProgressReport is a static event, so the finally block has to unsubscribe; otherwise
            // later tests would keep writing into this test's locals.
            GTestHelper.ProgressReport += report;
            try
            {
                // The wait after this call polls IsResultWSGenerated, the same flag the result
                // generation sets when it is done.
                GTestHelper.GenerateRegistrationWorksheet(ss, document);
                while (!GTestHelper.IsResultWSGenerated)
                    Thread.Sleep(20);
                // While the store is busy, as a slow network would keep it, the sheet is not done.
                lock (StoreLock())
                {
                    GTestHelper.GenerateResultWorksheet(ss, document);
                    // The 200 ms pause gives the worker time to block on the held lock, so the
                    // flag must still be false.
                    Thread.Sleep(200);
                    Assert.False(GTestHelper.IsResultWSGenerated);
                }
                // Once the lock is released, the waiting generation can finish and set the flag.
                while (!GTestHelper.IsResultWSGenerated)
                    Thread.Sleep(20);
                Assert.Null(lastError);

                // A question sheet that can't be read leaves the answers sheet as it was and says so.
                WorksheetEntry questions = GTestHelper.GetQuestionWorksheet(document.Worksheets);
                GTestHelper.DeletePage(ss, questions);
                // The update is given a question sheet that was just deleted; it still completes
                // and reports an error through ProgressReport.
                GTestHelper.UpdateResultsWorksheet(ss, document, questions, GTestHelper.GetResultWorksheet(document.Worksheets));
                while (!GTestHelper.IsResultWSGenerated)
                    Thread.Sleep(20);
                Assert.NotNull(lastError);
            }
            finally
            {
                GTestHelper.ProgressReport -= report;
            }
            Assert.Equal(100, lastProgress);
            Assert.True(GTestHelper.ResultWSExists(ss, document));
            WorksheetEntry answers = GTestHelper.GetResultWorksheet(document.Worksheets);
            // The answers sheet has 9 fixed columns plus 3 per question, and with 7 questions that
            // is 9 + 21 = 30.
            Assert.Equal(9u + 3 * 7, answers.Cols);

            List<TestItemBase> result = Clones(items);
            result[1].Answers[0].Text = "сума";
            ((TestItemSelect)result[0]).SelectedAnswerItemIndex = 0;
            double expected = 0;
            for (int i = 0; i < items.Count; i++)
                expected += result[i].SerializeTest(items[i]).Points;
            Assert.True(expected >= 1);
            Assert.Equal(expected, GTestHelper.SubmitResult(ss, document, result, "учень"));
            ListQuery query = new ListQuery(answers.Links.FindService(GDataSpreadsheetsNameTable.ListRel, null).AbsoluteUri);
            // The list query keeps only rows whose column "еталон" equals the username passed to
            // SubmitResult.
            query.SpreadsheetQuery = "еталон=учень";
            ListEntry row = (ListEntry)Assert.Single(ss.Query(query).Entries);
            Assert.Equal("", row.Elements[0].Value);
            // The total is written in invariant-culture form, so a fractional score uses a dot
            // whatever the current culture is.
            Assert.Equal(expected.ToString(CultureInfo.InvariantCulture), row.Elements[5].Value);
            Assert.Equal("сума", row.Elements[11].Value);

            TestDescriptor read = SampleStore.Reopen().GetTestDescriptorByName(SampleStore.MathTest);
            read.UpdateRegisterInformation();
            // The regenerated registration sheet is found again by a freshly opened service.
            Assert.NotNull(read.GetRegistrationSheet());
        }
    }
}
