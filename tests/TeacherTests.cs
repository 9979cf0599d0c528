/*
 * Drives the teacher main form and its dialogs against a TestService built by SampleStore, then
 * checks what the service has stored. Tests build the form with Open, pick a school and group with
 * Choose, and fire private handlers by name with Call. Handlers that open modal dialogs go through
 * Run, whose timer finds the top modal form, closes message boxes and feeds every other dialog the
 * queued answer for its type. Stored results are read back through a second service from
 * SampleStore.Reopen, not from the form's own controls.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Windows.Forms;
using GTester.Common;
using GTester.Common.Dialogs;
using GTester.Service;
using GTester.Teacher;
using GTester.Testing;
using Xunit;

namespace GTester.Tests
{
    public class TeacherTests
    {
        /// <summary>
        /// Searches the whole control tree, since searchAllChildren is true, and takes the first
        /// match. A name that is absent throws IndexOutOfRangeException instead of returning null,
        /// and a control of another type throws InvalidCastException.
        /// </summary>
        static T Find<T>(Control parent, string name) where T : Control
        {
            return (T)parent.Controls.Find(name, true)[0];
        }

        /// <summary>
        /// Builds the form for the teacher whose id is SampleStore.Teacher and shows it without
        /// blocking; the caller must close it.
        /// </summary>
        static MainForm Open(TestService service)
        {
            MainForm form = new MainForm(service, service.GetTeacherById(SampleStore.Teacher));
            form.Show();
            return form;
        }

        /// <summary>
        /// Picks the school by code, then the group by name; when nothing matches, the previous
        /// selection stays. The group DropDown handler runs after the school is set and before the
        /// group items are searched, so the items are read after that handler has run for the
        /// chosen school.
        /// </summary>
        static void Choose(MainForm form, string schoolCode, string groupName)
        {
            ComboBox schools = Find<ComboBox>(form, "cbxCurrentSchool");
            foreach (SchoolDescriptor school in schools.Items)
                if (school.SchoolCode == schoolCode) schools.SelectedItem = school;
            ComboBox groups = Find<ComboBox>(form, "cbxCurrentGroup");
            Call(form, "cbxCurrentGroup_DropDown");
            // Items that are not a GroupDescriptor are skipped, so only real groups are matched by
            // name.
            foreach (object group in groups.Items)
                if (group is GroupDescriptor && ((GroupDescriptor)group).Name == groupName) groups.SelectedItem = group;
        }

        /// <summary>
        /// Invokes a private instance handler with a null sender and EventArgs.Empty, matching the
        /// (object, EventArgs) signature. A misspelled name makes GetMethod return null and the
        /// call throws NullReferenceException.
        /// </summary>
        static void Call(MainForm form, string handler)
        {
            typeof(MainForm).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { null, EventArgs.Empty });
        }

        /// <summary>
        /// Runs a menu job of the main form as a user would: each dialog it opens is answered in
        /// turn by the next handler for a form of that type, and message boxes are closed. Returns
        /// the captions of the message boxes.
        /// </summary>
        static List<string> Run(MainForm form, string handler, params KeyValuePair<Type, Action<Form>>[] answers)
        {
            List<string> captions = new List<string>();
            Queue<KeyValuePair<Type, Action<Form>>> queue = new Queue<KeyValuePair<Type, Action<Form>>>(answers);
            // This is the Windows Forms timer, so ticks run on the UI thread and keep firing while
            // the handler's modal dialogs pump messages, even though the handler below is called
            // synchronously.
            Timer timer = new Timer();
            timer.Interval = 50;
            timer.Tick += delegate
            {
                Form top = null;
                // The last visible modal form found in Application.OpenForms, other than the main
                // form, is treated as the one in front.
                foreach (Form open in Application.OpenForms)
                    if (open != form && open.Visible && open.Modal) top = open;
                if (top == null) return;
                // Message boxes are recognised by type name alone; each one is recorded and closed
                // at once, so captions come back in the order the boxes appeared.
                if (top.GetType().Name == "MessageBoxForm")
                {
                    captions.Add(top.Text);
                    top.Close();
                }
                else if (queue.Count > 0 && queue.Peek().Key == top.GetType())
                {
                    // An answer is used only when the front entry's type equals the dialog's exact
                    // type; otherwise the tick waits. Answers must therefore be listed in the
                    // order the dialogs come to the front.
                    Action<Form> answer = queue.Dequeue().Value;
                    // BeginInvoke defers the answer until the tick has returned, so the answer's
                    // clicks and any dialog they open do not run inside the Tick handler.
                    top.BeginInvoke(answer, top);
                }
            };
            timer.Start();
            try
            {
                Call(form, handler);
            }
            finally
            {
                // Stopping in finally means a handler that throws cannot leave a timer running
                // that would answer the dialogs of later tests.
                timer.Stop();
            }
            // Every queued answer must have been used; an expected dialog that never opened fails
            // the test here.
            Assert.Empty(queue);
            return captions;
        }

        /// <summary>
        /// Pairs a dialog type with the action that fills in and closes that dialog, in the form
        /// Run's queue takes.
        /// </summary>
        static KeyValuePair<Type, Action<Form>> Answer<T>(Action<Form> answer) where T : Form
        {
            return new KeyValuePair<Type, Action<Form>>(typeof(T), answer);
        }

        [Fact]
        public void MainFormShowsTheTeachersSchoolsAndGroups()
        {
            MainForm form = Open(SampleStore.Open());
            // The window title begins with the sample teacher's full name and " - ".
            Assert.StartsWith("Іваненко Олена Петрівна - ", form.Text);
            ComboBox schools = Find<ComboBox>(form, "cbxCurrentSchool");
            Assert.Equal(2, schools.Items.Count);
            Choose(form, "kyiv-1", "5-Б");
            ComboBox groups = Find<ComboBox>(form, "cbxCurrentGroup");
            // This counts every item in the group list, not only GroupDescriptor entries.
            Assert.Equal(3, groups.Items.Count);
            Assert.Equal("5-Б", ((GroupDescriptor)groups.SelectedItem).Name);
            form.Close();
        }

        [Fact]
        public void SignInChecksTheCodeAndPasswordAndRegistersANewTeacher()
        {
            TestService service = SampleStore.Open();
            TeacherDescriptor teacher;
            // SignIn returns null on success and an error message otherwise, and it passes the
            // teacher through the out parameter.
            Assert.Equal("Учителя з таким кодом не знайдено.", LoginDialog.SignIn(service, "t9", "ivanenko", "secret", out teacher));
            Assert.Equal("Невірний логін або пароль.", LoginDialog.SignIn(service, "t1", "ivanenko", "Secret", out teacher));
            // The failed attempt leaves the out teacher null.
            Assert.Null(teacher);
            // Code and login match despite surrounding spaces and letter case, while the password
            // does not: "Secret" was refused above, but "secret" is accepted here.
            Assert.Null(LoginDialog.SignIn(service, " T1 ", "Ivanenko", "secret", out teacher));
            Assert.Equal("t1", teacher.Id);

            // The first sign-in for t2 with "nova" succeeds. A service from Reopen then refuses
            // any other password and accepts "nova", so the first call saved it.
            Assert.Null(LoginDialog.SignIn(service, "t2", "petrenko", "nova", out teacher));
            TestService other = SampleStore.Reopen();
            Assert.Equal("Невірний логін або пароль.", LoginDialog.SignIn(other, "t2", "petrenko", "інший", out teacher));
            Assert.Null(LoginDialog.SignIn(other, "t2", "petrenko", "nova", out teacher));
        }

        [Fact]
        public void DialogsEnableOkOnlyWhenTheirFieldsAreFilled()
        {
            TestService service = SampleStore.Open();
            CreateGroupDialog create = new CreateGroupDialog(service, service.GetTeacherById("t1"));
            // OK stays disabled until a school, a test set and a non-blank name are all set.
            Assert.False(Find<Button>(create, "btnOk").Enabled);
            Find<ComboBox>(create, "cbxSchool").SelectedIndex = 0;
            Find<ComboBox>(create, "cbxTestSet").SelectedIndex = 1;
            Assert.False(Find<Button>(create, "btnOk").Enabled);
            Find<TextBox>(create, "tbGroupName").Text = " 7-В ";
            Assert.True(Find<Button>(create, "btnOk").Enabled);
            // The name comes back trimmed, and TestSet is the selected index plus one: index 1
            // gives 2.
            Assert.Equal("7-В", create.GroupName);
            Assert.Equal(2, create.TestSet);

            AddStudentDialog add = new AddStudentDialog(service);
            add.Groups = service.GetGroupsBySchool("kyiv-1");
            Find<TextBox>(add, "tbName").Text = "Новенька";
            // A name alone does not enable OK; a group must be picked as well.
            Assert.False(Find<Button>(add, "btnOk").Enabled);
            Find<ComboBox>(add, "cbxGroup").SelectedIndex = 1;
            Assert.True(Find<Button>(add, "btnOk").Enabled);
            Assert.Equal("5-Б", add.Group.Name);

            List<GroupDescriptor> groups = new List<GroupDescriptor> { service.GetGroupByName("kyiv-1", "5-А") };
            OpenTestDialog open = new OpenTestDialog(service, groups);
            // OK stays disabled until a test is picked; index 0 is the sample math test.
            Assert.False(Find<Button>(open, "btnOk").Enabled);
            Find<ComboBox>(open, "cbxTest").SelectedIndex = 0;
            Assert.Equal(SampleStore.MathTest, open.SelectedTest.Name);
        }
        /// <summary>
        /// PerformClick raises Click only when the button can be selected, so clicking a disabled
        /// OK does nothing.
        /// </summary>
        static void Click(Form dialog, string button)
        {
            Find<Button>(dialog, button).PerformClick();
        }

        /// <summary>
        /// Opens the first test listed in the open-test dialog for the group already chosen on the
        /// form.
        /// </summary>
        static void OpenMathTest(MainForm form)
        {
            Run(form, "miOpen_Click", Answer<OpenTestDialog>(delegate(Form d)
            {
                Find<ComboBox>(d, "cbxTest").SelectedIndex = 0;
                Click(d, "btnOk");
            }));
        }

        /// <summary>
        /// Reads a group's registration for the math test through a fresh service, calling
        /// UpdateRegisterInformation before the lookup.
        /// </summary>
        static TestRegisterInformation StoredRegistration(string school, string group)
        {
            TestService service = SampleStore.Reopen();
            TestDescriptor test = service.GetTestDescriptorByName(SampleStore.MathTest);
            test.UpdateRegisterInformation();
            return test.GetTestInformationForGroup(service.GetGroupByName(school, group));
        }

        /// <summary>
        /// Invariant formatting drops fractions of a second, so times that differ only by
        /// milliseconds compare equal.
        /// </summary>
        static string Invariant(DateTime time)
        {
            return time.ToString(CultureInfo.InvariantCulture);
        }

        [Fact]
        public void CreateGroupRegistersItAndUpdateSchoolsShowsWhatOthersRegistered()
        {
            MainForm form = Open(SampleStore.Open());
            List<string> messages = Run(form, "miCreateGroup_Click", Answer<CreateGroupDialog>(delegate(Form d)
            {
                ComboBox schools = Find<ComboBox>(d, "cbxSchool");
                foreach (SchoolDescriptor school in schools.Items)
                    if (school.SchoolCode == "lviv-5") schools.SelectedItem = school;
                Find<ComboBox>(d, "cbxTestSet").SelectedIndex = 0;
                Find<TextBox>(d, "tbGroupName").Text = "6-Б";
                Click(d, "btnOk");
            }));
            // A single information box is expected. The stored group then has teacher t1 and test
            // set 1, because index 0 was picked.
            Assert.Equal(new[] { "Інформація" }, messages);
            GroupDescriptor group = SampleStore.Reopen().GetGroupByName("lviv-5", "6-Б");
            Assert.Equal("t1", group.TeacherId);
            Assert.Equal(1, group.TestSetId);
            Choose(form, "lviv-5", "6-Б");
            Assert.Equal("6-Б", ((GroupDescriptor)Find<ComboBox>(form, "cbxCurrentGroup").SelectedItem).Name);

            // A second service registers a third school and a group for t1 while the form is
            // unaware of them. With a test open, Update schools must list three schools.
            TestService other = SampleStore.Reopen();
            other.RegisterSchool("odesa-3", "Одеська школа №3", "Одеса");
            other.RegisterGroup("t1", "odesa-3", 1, "9-Г");
            Choose(form, "kyiv-1", "5-Б");
            OpenMathTest(form);
            Call(form, "miUpdateSchools_Click");
            Assert.Equal(3, Find<ComboBox>(form, "cbxCurrentSchool").Items.Count);
            // The school and group are chosen anew, so the open test is closed.
            Assert.False(Find<SplitContainer>(form, "scTestView").Visible);
            form.Close();
        }

        [Fact]
        public void SetTestingSavesTheWindowForOneGroupOrAllGroupsOfASchool()
        {
            MainForm form = Open(SampleStore.Open());
            // The window contains the current time, so the stored record must report CanPassTest
            // and IsInTestingMode.
            DateTime start = DateTime.Now.AddHours(-1);
            DateTime finish = DateTime.Now.AddHours(2);
            // The delegate captures start and finish by reference, so reassigning finish below
            // changes what the second run enters.
            Action<Form> setWindow = delegate(Form d)
            {
                Find<ComboBox>(d, "cbxTest").SelectedIndex = 0;
                Find<DateTimePicker>(d, "dtpStart").Value = start;
                Find<DateTimePicker>(d, "dtpFinish").Value = finish;
                Find<NumericUpDown>(d, "nudMinutes").Value = 30;
                Click(d, "btnOk");
            };
            Choose(form, "kyiv-1", "5-Б");
            Assert.Equal(new[] { "Інформація" }, Run(form, "miSetTesting_Click", Answer<SetTestingDialog>(setWindow)));
            TestRegisterInformation info = StoredRegistration("kyiv-1", "5-Б");
            Assert.True(info.CanPassTest);
            Assert.True(info.IsInTestingMode);
            Assert.Equal(TimeSpan.FromMinutes(30), info.TimeOnTest);
            Assert.Equal(Invariant(finish), Invariant(info.TestFinish));

            finish = DateTime.Now.AddDays(1);
            ComboBox groups = Find<ComboBox>(form, "cbxCurrentGroup");
            // Picking the " Всі групи" item applies the window to the whole school, which both
            // kyiv-1 groups must then carry.
            groups.SelectedIndex = groups.FindStringExact(" Всі групи");
            Run(form, "miSetTesting_Click", Answer<SetTestingDialog>(setWindow));
            Assert.Equal(Invariant(finish), Invariant(StoredRegistration("kyiv-1", "5-А").TestFinish));
            Assert.Equal(Invariant(finish), Invariant(StoredRegistration("kyiv-1", "5-Б").TestFinish));
            form.Close();
        }

        [Fact]
        public void EditStudentListAddsRenamesAndRemovesStudents()
        {
            MainForm form = Open(SampleStore.Open());
            Choose(form, "kyiv-1", "5-А");
            List<string> counts = new List<string>();
            // Selects only the row whose student has the given id, then clicks the named item of
            // the list's context menu.
            Action<Form, Guid, string> choose = delegate(Form d, Guid id, string menuItem)
            {
                ListView list = Find<ListView>(d, "lvStudents");
                foreach (ListViewItem item in list.Items)
                    item.Selected = ((StudentDescriptor)item.Tag).StudentId == id;
                list.ContextMenuStrip.Items[menuItem].PerformClick();
            };
            // Records the text of each label with a FixedSingle border placed directly on the
            // dialog; nested labels are not searched.
            Action<Form> count = delegate(Form d)
            {
                foreach (Control control in d.Controls)
                    if (control is Label && ((Label)control).BorderStyle == BorderStyle.FixedSingle) counts.Add(control.Text);
            };
            // The id of a sample student in 5-А whom the last answer removes.
            Guid taras = new Guid("0b9c3e52-3f0e-4a51-9d0e-5a1f6c2b7d02");
            // An EditStudentsDialog entry is taken each time such a dialog is again the top modal
            // form, for example after the add dialog it opened has closed. The counted label reads
            // 2, 1 and 2 at the three points where count runs.
            List<string> messages = Run(form, "miEditStudentList_Click",
                Answer<EditStudentsDialog>(delegate(Form d) { count(d); Click(d, "btnAdd"); }),
                Answer<AddStudentDialog>(delegate(Form d) { Find<TextBox>(d, "tbName").Text = "Литвин Петро"; Click(d, "btnOk"); }),
                Answer<EditStudentsDialog>(delegate(Form d) { count(d); choose(d, SampleStore.Maria, "miEdit"); }),
                Answer<AddStudentDialog>(delegate(Form d) { Find<TextBox>(d, "tbName").Text = "Бондар Марія Іванівна"; Click(d, "btnOk"); }),
                Answer<EditStudentsDialog>(delegate(Form d) { choose(d, taras, "miRemoveStudent"); count(d); Click(d, "btnOk"); }));
            Assert.Equal(new[] { "Інформація" }, messages);
            Assert.Equal(new[] { "2", "1", "2" }, counts);

            // The stored group holds the renamed student and the added one, in that order, and the
            // removed id returns null.
            TestService stored = SampleStore.Reopen();
            List<StudentDescriptor> students = stored.GetStudentsByGroup(stored.GetGroupByName("kyiv-1", "5-А"));
            Assert.Equal(new[] { "Бондар Марія Іванівна", "Литвин Петро" }, students.ConvertAll(s => s.StudentName).ToArray());
            Assert.Null(stored.GetStudentById(taras));
            form.Close();
        }

        [Fact]
        public void OpenTestShowsTheResultsAndAllowViewingSavesTheDeadline()
        {
            MainForm form = Open(SampleStore.Open());
            Choose(form, "kyiv-1", "5-Б");
            OpenMathTest(form);
            Assert.True(Find<SplitContainer>(form, "scTestView").Visible);
            DataGridView results = Find<DataGridView>(Find<ShowResultsControl>(form, "resultsControl"), "dg");
            // Row 0 is the etalon and row 1 is the first student, whose fourth cell is coloured
            // red.
            Assert.Equal("Еталон", results.Rows[0].Cells[0].Value);
            Assert.Equal("Шевчук Ірина", results.Rows[1].Cells[0].Value);
            Assert.Equal(System.Drawing.Color.Red, results.Rows[1].Cells[3].Style.BackColor);
            Assert.Equal(150, results.Columns[3].Width);
            DataGridView points = Find<DataGridView>(Find<ShowPointsControl>(form, "pointsControl"), "dg");
            Assert.Equal("14", points.Rows[1].Cells[2].Value);

            // Today plus three days, compared after invariant formatting with the stored
            // MarksViewDeadline.
            DateTime deadline = DateTime.Today.AddDays(3);
            Assert.Equal(new[] { "Інформація" }, Run(form, "miAllowPupilsToSeeResults_Click", Answer<AllowViewingDialog>(delegate(Form d)
            {
                Find<DateTimePicker>(d, "dtpDeadline").Value = deadline;
                Click(d, "btnOk");
            })));
            Assert.Equal(Invariant(deadline), Invariant(StoredRegistration("kyiv-1", "5-Б").MarksViewDeadline));
            form.Close();
        }

        [Fact]
        public void ReloadAutoRefreshCloseAndExit()
        {
            TestService service = SampleStore.Open();
            MainForm form = Open(service);
            Choose(form, "kyiv-1", "5-Б");
            OpenMathTest(form);
            // A guest answer set for 5-Б is saved through a second service, built from clones of
            // the decoded etalon items, so Reload must show three result rows.
            TestDescriptor test = SampleStore.Reopen().GetTestDescriptorByName(SampleStore.MathTest);
            List<TestItemBase> items = test.DecodeTests().ConvertAll(i => i.Clone());
            test.GetTestAnswerDescriptor(false, service.GetGroupByName("kyiv-1", "5-Б"), "гість").FinishTest(items);
            Call(form, "miReload_Click");
            DataGridView results = Find<DataGridView>(Find<ShowResultsControl>(form, "resultsControl"), "dg");
            Assert.Equal(3, results.Rows.Count);

            // Reads the private autoRefreshTimer field; its interval is 60000 ms, which is one
            // minute.
            Timer timer = (Timer)typeof(MainForm).GetField("autoRefreshTimer", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
            Assert.Equal(60000, timer.Interval);
            bool before = GTester.Teacher.Properties.Settings.Default.AutoRefreshEnabled;
            // The first pass flips the saved setting and the timer, and the second restores them,
            // so the user setting ends as it began. The menu's DropDownOpening handler is called
            // before each click, as when a user opens the menu.
            for (int i = 0; i < 2; i++)
            {
                Call(form, "fileToolStripMenuItem_DropDownOpening");
                Call(form, "miAutoRefresh_Click");
                Assert.Equal(i == 0 ? !before : before, GTester.Teacher.Properties.Settings.Default.AutoRefreshEnabled);
                Assert.Equal(i == 0 ? !before : before, timer.Enabled);
            }

            // Close hides the test view and re-enables school choice, and Exit disposes the form.
            Call(form, "miClose_Click");
            Assert.False(Find<SplitContainer>(form, "scTestView").Visible);
            Assert.True(Find<ComboBox>(form, "cbxCurrentSchool").Enabled);
            Call(form, "miExit_Click");
            Assert.True(form.IsDisposed);
        }
    }
}
