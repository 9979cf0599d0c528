/*
 * These tests check TestService against the sample store: synchronous and asynchronous
 * initialization, lookups, registration of schools, groups, tests, teachers and students, editing
 * and removing students, and decoding questions. Writes are confirmed by reading them through
 * SampleStore.Reopen. Some tests first edit or delete the store's XML files to feed the service
 * broken input, and the asynchronous test holds AnswerTests.StoreLock to keep its worker waiting.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Google.GData.Spreadsheets;
using GTester.Service;
using GTester.Testing;
using Xunit;

namespace GTester.Tests
{
    public class ServiceTests
    {
        [Fact]
        public void InitializeLoadsTheRegistrationDocument()
        {
            TestService service = SampleStore.Open();

            Assert.Equal(2, service.GetSchools().Count);
            // The school-code lookup ignores case and surrounding spaces, so " KYIV-1 " finds
            // kyiv-1; teacher ids and group names are matched without regard to case as well.
            Assert.Equal("Київська гімназія №1", service.GetSchoolBySchoolCode(" KYIV-1 ").SchoolName);
            Assert.Equal(new[] { "Київ", "Львів" }, service.GetRegions());
            Assert.Equal(2, service.GetGroupsBySchool("kyiv-1").Count);
            Assert.Equal(3, service.GetGroupsByTeacherId("t1").Count);
            Assert.Equal("Іваненко Олена Петрівна", service.GetTeacherById("T1").Name);
            // The allowance depends on the argument: 1 gives 5 and 2 gives 3.
            Assert.Equal(5, service.GetTeacherById("t1").GetAllowedStudentsCount(1));
            Assert.Equal(3, service.GetTeacherById("t1").GetAllowedStudentsCount(2));
            Assert.Equal(SampleStore.MathTest, service.GetTestSetById(1).Tests[0].Name);
            Assert.NotNull(service.GetTestDescriptorByName(SampleStore.MathTest).Spreadsheet);
            Assert.Equal("5-А", service.GetStudentById(SampleStore.Maria).GroupName);
            Assert.Equal(2, service.GetStudentsByGroup(service.GetGroupByName("kyiv-1", "5-а")).Count);
            Assert.Equal(3, service.GetStudentsByTeacherIdAndTestSetCode("t1", 1).Count);
            Assert.Equal(4, service.GetStudentsByTeacherId("t1").Count);

            // A student of an unknown group is left out, and the students after it still load.
            string registration = Path.Combine(Environment.GetEnvironmentVariable("GDATA_STORE"), "registration.xml");
            // The text edit changes one student row's group cell from 5-А to 5-Я. If the searched
            // text were absent, Replace would leave the file unchanged and the null check below
            // would fail.
            File.WriteAllText(registration, File.ReadAllText(registration).Replace("5-А</cell><cell n=\"4\">Бондар", "5-Я</cell><cell n=\"4\">Бондар"));
            TestService other = SampleStore.Reopen();
            Assert.Null(other.GetStudentById(SampleStore.Maria));
            Assert.NotNull(other.GetStudentById(SampleStore.Iryna));
        }

        [Fact]
        public void InitializeAsyncReportsSuccessThroughItsHandler()
        {
            SampleStore.Copy();
            TestService service = new TestService();
            TaskHandler handler;
            // While the worker waits on the store, as on a slow network, no second one starts.
            lock (AnswerTests.StoreLock())
            {
                // InitializeAsync returns its handler at once, and the worker then blocks on the
                // held lock.
                handler = service.InitializeAsync();
                Thread.Sleep(200);
                // While that worker is still in progress, starting InitializeTeachersAsync
                // immediately reports Failed.
                Assert.Equal(TaskStatus.Failed, service.InitializeTeachersAsync().TaskStatus);
            }
            // Once the lock is released the worker finishes; the loop waits for any status other
            // than InProgress.
            while (handler.TaskStatus == TaskStatus.InProgress)
                Thread.Sleep(10);
            Assert.Equal(TaskStatus.Succeed, handler.TaskStatus);
            Assert.Equal(100, handler.PercentDone);
            Assert.NotNull(service.GetStudentById(SampleStore.Iryna));
        }

        [Fact]
        public void InitializeTeachersAsyncLoadsTeachersGroupsTestsAndStudents()
        {
            SampleStore.Copy();
            TestService service = new TestService();
            // InitializeTeachersAsync is used without any call to Initialize, and it alone loads
            // teachers, groups, tests and students.
            TaskHandler handler = service.InitializeTeachersAsync();
            while (handler.TaskStatus == TaskStatus.InProgress)
                Thread.Sleep(10);
            Assert.Equal(TaskStatus.Succeed, handler.TaskStatus);
            Assert.NotNull(service.GetTeacherById("t2"));
            Assert.Equal(3, service.GetGroupsByTeacherId("t1").Count);
            Assert.NotNull(service.GetTestDescriptorByName(SampleStore.MathTest));
            Assert.NotNull(service.GetStudentById(SampleStore.Maria));
        }

        [Fact]
        public void InitializeFailsWithoutTheRootDocument()
        {
            string store = SampleStore.Copy();
            // Without the root registration document, Initialize returns false and the
            // asynchronous variant reports the error text through its handler.
            System.IO.File.Delete(System.IO.Path.Combine(store, "registration.xml"));
            TestService service = new TestService();
            Assert.False(service.Initialize());
            TaskHandler handler = service.InitializeTeachersAsync();
            while (handler.TaskStatus == TaskStatus.InProgress)
                Thread.Sleep(10);
            Assert.Equal("Root document was not found.", handler.Error);
        }

        [Fact]
        public void RegisterSchoolAndGroupAreReadBack()
        {
            TestService service = SampleStore.Open();
            SchoolDescriptor school = service.RegisterSchool("odesa-3", "Одеська школа №3", "Одеса");
            Assert.Equal("Одеська школа №3", school.SchoolName);
            // Teacher and school codes are accepted in any case, and the group stores the teacher
            // id in its lowercase form, "t1".
            Assert.True(service.RegisterGroup("T1", "ODESA-3", 2, "9-Г"));
            Assert.Equal("t1", service.GetGroupByName("odesa-3", "9-г").TeacherId);

            TestService other = SampleStore.Reopen();
            Assert.Equal("Одеса", other.GetSchoolBySchoolCode("odesa-3").SchoolRegion);
            GroupDescriptor group = other.GetGroupByName("odesa-3", "9-Г");
            Assert.Equal(2, group.TestSetId);
            // The school's Groups list holds the same instance that GetGroupByName returns.
            Assert.Same(group, other.GetSchoolBySchoolCode("odesa-3").Groups[0]);
        }

        [Fact]
        public void RegisterTestAddsAStoredSpreadsheetToATestSet()
        {
            TestService service = SampleStore.Open();
            // A file with only a title becomes another spreadsheet entry in the store's query
            // results.
            File.WriteAllText(Path.Combine(Environment.GetEnvironmentVariable("GDATA_STORE"), "chemistry.xml"), "<spreadsheet title=\"Хімія 8 клас\"/>");
            SpreadsheetEntry physics = null, chemistry = null;
            foreach (SpreadsheetEntry entry in service.SpreadsheetsService.Query(new SpreadsheetQuery()).Entries)
            {
                if (entry.Title.Text == "Фізика 7 клас") physics = entry;
                if (entry.Title.Text == "Хімія 8 клас") chemistry = entry;
            }
            // Test ids follow registration order here: the first test registered gets 2 and the
            // second gets 3.
            service.RegisterTest(service.GetTestSetById(2), physics);
            service.RegisterTest(service.GetTestSetById(2), chemistry);

            TestService other = SampleStore.Reopen();
            Assert.Equal(3, other.GetTestDescriptorByName("хімія 8 клас").TestId);
            TestDescriptor test = other.GetTestDescriptorByName("фізика 7 клас");
            Assert.Equal(2, test.TestId);
            Assert.Equal(2, test.TestSetId);
            // Lookup by test name ignores case, and the registered sheet decodes to a single
            // question.
            Assert.Single(test.DecodeTests());
        }

        [Fact]
        public void RegisterTeacherSetsTheLoginThatIsThenChecked()
        {
            TestService service = SampleStore.Open();
            TeacherDescriptor teacher = service.GetTeacherById("t2");
            Assert.False(teacher.IsRegistered);
            teacher.Login = "petrenko";
            teacher.Password = "Pass1";
            Assert.True(service.RegisterTeacher(teacher));
            // An id that no stored teacher has gives false.
            Assert.False(service.RegisterTeacher(new TeacherDescriptor() { Id = "nobody" }));

            TeacherDescriptor stored = SampleStore.Reopen().GetTeacherById("t2");
            Assert.True(stored.IsRegistered);
            // The login is matched after trimming and without regard to case, while the password
            // must match exactly.
            Assert.True(stored.IsLoginPasswordCorrect(" PETRENKO ", "Pass1"));
            Assert.False(stored.IsLoginPasswordCorrect("petrenko", "pass1"));
        }

        [Fact]
        public void RegisterStudentIsRefusedPastTheTeachersAllowance()
        {
            TestService service = SampleStore.Open();
            GroupDescriptor group = service.GetGroupByName("kyiv-1", "5-Б");
            Assert.True(service.RegisterStudent(StudentDescriptor.CreateNewStudent(group, "Литвин Петро")));
            // RefreshStudents reloads students between registrations so that each new check counts
            // the students just added.
            service.RefreshStudents();
            Assert.True(service.RegisterStudent(StudentDescriptor.CreateNewStudent(group, "Ткач Олена")));
            service.RefreshStudents();
            Assert.False(service.RegisterStudent(StudentDescriptor.CreateNewStudent(group, "Зайвий Учень")));
            // The group ends with three students: the one it already had plus the two accepted
            // ones.
            Assert.Equal(3, SampleStore.Reopen().GetStudentsByGroup(group).Count);
        }

        [Fact]
        public void StudentIsRenamedAndRemovedWithoutDisturbingTheOthers()
        {
            TestService service = SampleStore.Open();
            StudentDescriptor maria = service.GetStudentById(SampleStore.Maria);
            StudentDescriptor iryna = service.GetStudentById(SampleStore.Iryna);
            maria.StudentName = "Бондар-Коваль Марія";
            Assert.True(maria.SaveChanges(service));
            Assert.Equal("Бондар-Коваль Марія", SampleStore.Reopen().GetStudentById(SampleStore.Maria).StudentName);

            // After removal, editing the other student still saves, and a second RemoveEntry on
            // the removed student returns false.
            service.RemoveStudent(maria);
            iryna.StudentName = "Шевчук Ірина Олегівна";
            Assert.True(iryna.SaveChanges(service));
            Assert.False(maria.RemoveEntry());

            TestService other = SampleStore.Reopen();
            Assert.Null(other.GetStudentById(SampleStore.Maria));
            Assert.Equal("Шевчук Ірина Олегівна", other.GetStudentById(SampleStore.Iryna).StudentName);
            // Teacher t1's student count falls from 4 to 3.
            Assert.Equal(3, other.GetStudentsByTeacherId("t1").Count);
        }

        [Fact]
        public void TestQuestionsOfAllSevenTypesAreDecoded()
        {
            List<TestItemBase> items = SampleStore.Open().GetTestDescriptorByName(SampleStore.MathTest).DecodeTests();
            // The decoded items come back in sheet order, one of each of the seven question types.
            Assert.Equal(new[] { typeof(TestItemSelect), typeof(TestItemInput), typeof(TestItemInsert), typeof(TestItemOrder),
                typeof(TestItemMultiselect), typeof(TestItemCategorize), typeof(TestItemPicCategorize) },
                items.ConvertAll(i => i.GetType()).ToArray());
            Assert.Equal("Скільки буде 2 + 2?", items[0].Queston);
            Assert.Equal(4, items[5].MaxPoints);
            Assert.Equal(new[] { "Многокутники", "Криві" }, ((TestItemCategorize)items[5]).Categories);
            Assert.Equal("stubs/spreadsheets/figure.png", ((TestItemPicCategorize)items[6]).PictureAddress);
        }
    }
}
