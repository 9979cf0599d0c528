/*
 * Main teacher window: the teacher picks one of their schools and either one group or the
 * all-groups line, then opens a test to see answers and points, assigns testing times, grants
 * pupils a marks-viewing deadline or edits the student list. The constructor builds a
 * school-to-groups map from the service, and the map feeds the school combo and, on each
 * drop-down, the group combo. A non-null TestDescriptor means a test is open. While it is open,
 * both combos are disabled, the refresh button is shown and the timer may call ReloadTesting.
 * Every group operation resolves its groups the same way: the all-groups line takes the whole
 * school list only after AllGroupsAreOk passes, and otherwise a single selected group is wrapped
 * in a one-item list.
 */
namespace GTester.Teacher {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows.Forms;
    using GTester.Service;

    public partial class MainForm : Form {
        /// <summary>
        /// The group combo holds this string next to GroupDescriptor items, and AllGroupsSelected
        /// recognises it by its type (string), not by its text.
        /// </summary>
        private static readonly string AllGroupsLine = " Всі групи";

        private TestService testService;
        private TeacherDescriptor teacher;
        /// <summary>
        /// Keys are the same SchoolDescriptor instances that are added to cbxCurrentSchool, so the
        /// combo's SelectedItem can be used directly as a lookup key.
        /// </summary>
        private Dictionary<SchoolDescriptor, List<GroupDescriptor>> schoolToGroupsMap
            = new Dictionary<SchoolDescriptor, List<GroupDescriptor>>();

        /// <summary>
        /// InitializeComponent must run before Text and Initialize, which both touch the
        /// designer-created controls. The timer gets its interval here but is only enabled later,
        /// by OpenTesting or the auto-refresh menu item.
        /// </summary>
        public MainForm(TestService testService, TeacherDescriptor teacher) {
            this.testService = testService;
            this.teacher = teacher;

            InitializeComponent();
            Text = teacher.Name + " - " + Text;
            Initialize();

            // The setting is a TimeSpan; its TotalMilliseconds is cast to int for Timer.Interval.
            autoRefreshTimer.Interval = (int)Properties.Settings.Default.AutoRefreshInterval.TotalMilliseconds;
            resultsControl.DataColumnWidth = Properties.Settings.Default.AnswerColumnWidth;
        }

        private void Initialize() {
            InitializeSchoolsAndGroups();
        }

        /// <summary>
        /// Rebuilds the map and both combos from scratch. Groups whose school code resolves to no
        /// school are dropped. Example: groups A and B with code 1 and C with code 2 give two
        /// schools, with the map {s1:[A,B], s2:[C]}.
        /// </summary>
        private void InitializeSchoolsAndGroups() {
            schoolToGroupsMap.Clear();
            cbxCurrentGroup.Items.Clear();
            // Re-adding the string line after the clear keeps the all-groups choice available even
            // before any school is picked.
            cbxCurrentGroup.Items.Add(AllGroupsLine);
            cbxCurrentSchool.Items.Clear();
            if ( !testService.SchoolsCached )
                testService.InitializeSchools();

            List<GroupDescriptor> groupDescriptors = testService.GetGroupsByTeacherId(teacher.Id);
            if ( groupDescriptors != null ) {
                foreach ( GroupDescriptor currentGroup in groupDescriptors ) {
                    SchoolDescriptor school
                        = testService.GetSchoolBySchoolCode(currentGroup.SchoolCode);
                    if ( school != null ) {
                        // The Contains check keeps one combo entry per school and makes sure the
                        // map key is added only once, because Dictionary.Add would throw on a
                        // second add.
                        if ( !cbxCurrentSchool.Items.Contains(school) ) {
                            cbxCurrentSchool.Items.Add(school);
                            schoolToGroupsMap.Add(school, new List<GroupDescriptor>());
                        }
                        schoolToGroupsMap[school].Add(currentGroup);
                    }
                }
            }

            // The group combo always holds at least the all-groups line at this point, so both
            // combos end up enabled exactly when at least one school was found.
            cbxCurrentGroup.Enabled = cbxCurrentSchool.Items.Count > 0 && cbxCurrentGroup.Items.Count > 0;
            cbxCurrentSchool.Enabled = cbxCurrentSchool.Items.Count > 0 && cbxCurrentGroup.Items.Count > 0;
        }

        /// <summary>
        /// Null when no school is selected.
        /// </summary>
        private SchoolDescriptor SchoolDescriptor {
            get { return cbxCurrentSchool.SelectedItem as SchoolDescriptor; }
        }

        /// <summary>
        /// Null when nothing is selected or when the all-groups string is selected.
        /// </summary>
        private GroupDescriptor GroupDescriptor {
            get { return cbxCurrentGroup.SelectedItem as GroupDescriptor; }
        }
        /// <summary>
        /// False when nothing is selected, so it cannot be read as "not a single group".
        /// </summary>
        private bool AllGroupsSelected {
            get { return cbxCurrentGroup.SelectedItem is String; }
        }

        /// <summary>
        /// Set only by OpenTesting and cleared only by CloseTesting; other code reads it as the
        /// "test is open" flag.
        /// </summary>
        private TestDescriptor TestDescriptor { get; set; }

        /// <summary>
        /// Assigns start, finish, time limit and testing mode from the dialog to every chosen
        /// group, saving each group separately. If an exception is thrown partway through, groups
        /// saved before it keep their new values and the error message is shown. The cursor is
        /// reset in both branches because there is no finally here.
        /// </summary>
        private void SetTesting() {
            List<GroupDescriptor> choosenGroups = null;
            if ( AllGroupsSelected ) {
                if ( ! AllGroupsAreOk() )
                    return;
                choosenGroups = schoolToGroupsMap[SchoolDescriptor];
            }
            else {
                choosenGroups = new List<GroupDescriptor> { GroupDescriptor };
            }

            using ( SetTestingDialog dialog = new SetTestingDialog(testService, choosenGroups) ) {
                if ( dialog.ShowDialog() == DialogResult.OK ) {
                    try {
                        Cursor = Cursors.WaitCursor;
                        // Register information is refreshed once, before the loop, so each
                        // GetTestInformationForGroup call reads current data.
                        dialog.SelectedTest.UpdateRegisterInformation();
                        foreach ( GroupDescriptor group in choosenGroups ) {
                            TestRegisterInformation info = dialog.SelectedTest.GetTestInformationForGroup(group);
                            info.TestFinish = dialog.TestFinishTime;
                            info.TestStart = dialog.TestStartTime;
                            info.TimeOnTest = dialog.TestTime;
                            info.IsInTestingMode = dialog.IsInTestMode;
                            info.SaveChanges();
                        }
                        Cursor = Cursors.Default;
                        MessageBox.Show("Тестування признечене успішно.", "Інформація",
                            MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                    catch {
                        Cursor = Cursors.Default;
                        MessageBox.Show("Помилка під час призначення тестування.", "Помилка",
                            MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
            }
        }

        /// <summary>
        /// Needs a selected school that is a map key; a null key makes the Dictionary indexer
        /// throw. It rejects an empty group list and any mix of TestSetId values. Example: ids 5,
        /// 5, 7 fail on the third group, because group operations need one test category.
        /// </summary>
        private bool AllGroupsAreOk() {
            List<GroupDescriptor> choosenGroups = schoolToGroupsMap[SchoolDescriptor];
            if ( choosenGroups.Count == 0 ) {
                MessageBox.Show("Не вибрано жодної групи!", "Помилка",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            int testSetCode = choosenGroups[0].TestSetId;
            foreach ( GroupDescriptor group in choosenGroups ) {
                if ( testSetCode != group.TestSetId ) {
                    MessageBox.Show("Частина груп має різні категорії тестів."
                        + Environment.NewLine
                        + "З таким набором неможливо виконувати групові операції",
                        "Помилка", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Any open test is closed first, which also stops the timer. If the dialog is then
        /// cancelled, no test stays open.
        /// </summary>
        private void OpenTesting() {
            try {
                if ( TestDescriptor != null )
                    CloseTesting();

                List<GroupDescriptor> choosenGroups = null;
                if ( AllGroupsSelected ) {
                    if ( !AllGroupsAreOk() )
                        return;
                    choosenGroups = schoolToGroupsMap[SchoolDescriptor];
                }
                else {
                    choosenGroups = new List<GroupDescriptor> { GroupDescriptor };
                }

                Cursor = Cursors.WaitCursor;
                using ( OpenTestDialog selectTestDialog = new OpenTestDialog(testService, choosenGroups) ) {
                    // The normal cursor is restored while the modal dialog is up and switched back
                    // to the wait cursor only for loading.
                    Cursor = Cursors.Default;
                    if ( selectTestDialog.ShowDialog() == DialogResult.Cancel )
                        return;
                    Cursor = Cursors.WaitCursor;
                    TestDescriptor = selectTestDialog.SelectedTest;
                    // Answers are cached before ShowAnswers, which reads them per group.
                    TestDescriptor.CacheAnswers();
                }
                ShowAnswers(choosenGroups);
                // The combos are locked because ReloadTesting rebuilds the group list from the
                // current selection, which must stay the one the test was opened with.
                cbxCurrentGroup.Enabled = false;
                cbxCurrentSchool.Enabled = false;
                btnRefresh.Visible = true;
                if ( Properties.Settings.Default.AutoRefreshEnabled )
                    autoRefreshTimer.Enabled = true;
            }
            finally {
                Cursor = Cursors.Default;
            }
        }

        /// <summary>
        /// Joins the answers of all given groups into one list, skipping groups for which null is
        /// returned. Both controls are initialised with the same test and list, so the results view
        /// and the points view always match.
        /// </summary>
        private void ShowAnswers(List<GroupDescriptor> groups) {
            List<TestAnswerDescriptor> answers = new List<TestAnswerDescriptor>();
            foreach ( GroupDescriptor currentGroup in groups ) {
                List<TestAnswerDescriptor> currentAnswers
                    = TestDescriptor.GetTestAnswersByGroup(currentGroup);
                if ( currentAnswers != null ) {
                    answers.AddRange(currentAnswers);
                }
            }
            resultsControl.AllowAddComments = true;
            resultsControl.ShowColors = true;
            resultsControl.ShowEtalon = true;
            resultsControl.ShowMarks = true;

            pointsControl.ShowColors = true;
            pointsControl.ShowEtalon = true;

            resultsControl.Initialize(TestDescriptor, answers);
            pointsControl.Initialize(TestDescriptor, answers);
            scTestView.Visible = true;
        }

        /// <summary>
        /// Does nothing when no test is open. The timer is stopped before TestDescriptor is cleared
        /// so that a tick cannot reach ReloadTesting, which calls TestDescriptor.CacheAnswers.
        /// </summary>
        private void CloseTesting() {
            if ( TestDescriptor == null )
                return;
            autoRefreshTimer.Enabled = false;
            TestDescriptor = null;
            scTestView.Visible = false;
            cbxCurrentGroup.Enabled = true;
            cbxCurrentSchool.Enabled = true;
            btnRefresh.Visible = false;
        }

        /// <summary>
        /// Works only on an open test. The deadline dialog runs before anything is written, so
        /// cancelling changes nothing. Groups without register information are skipped silently,
        /// and the success message is still shown.
        /// </summary>
        private void AllowPupilsToWatch() {
            if ( TestDescriptor == null )
                return;
            List<GroupDescriptor> choosenGroups = null;
            if ( AllGroupsSelected ) {
                if ( !AllGroupsAreOk() )
                    return;
                choosenGroups = schoolToGroupsMap[SchoolDescriptor];
            }
            else {
                choosenGroups = new List<GroupDescriptor> { GroupDescriptor };
            }

            DateTime viewDeadline = DateTime.MinValue;
            using ( AllowViewingDialog dialog = new AllowViewingDialog() ) {
                if ( dialog.ShowDialog() == DialogResult.Cancel )
                    return;
                viewDeadline = dialog.ViewDeadline;
            }

            try {
                Cursor = Cursors.WaitCursor;
                TestDescriptor.UpdateRegisterInformation();
                foreach ( GroupDescriptor group in choosenGroups ) {
                    TestRegisterInformation info = TestDescriptor.GetTestInformationForGroup(group);
                    if ( info != null ) {
                        info.MarksViewDeadline = viewDeadline;
                        info.SaveChanges();
                    }
                }
                MessageBox.Show("Зміни було внесено успішно.", "Інформація",
                    MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            catch {
                MessageBox.Show("Не вдалося записати значення", "Помилка",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally {
                Cursor = Cursors.Default;
            }
        }

        #region Event Handlers

        private void miExit_Click(object sender, EventArgs e) {
            Close();
        }

        /// <summary>
        /// The normal cursor is restored before the modal dialog. A false result from RegisterGroup
        /// shows an error and leaves the lists untouched.
        /// </summary>
        private void miCreateGroup_Click(object sender, EventArgs e) {
            try {
                Cursor = Cursors.WaitCursor;
                using ( CreateGroupDialog dialog = new CreateGroupDialog(testService, teacher) ) {
                    Cursor = Cursors.Default;
                    if ( dialog.ShowDialog() == DialogResult.Cancel )
                        return;
                    if ( !testService.RegisterGroup(teacher.Id, dialog.SchoolCode, dialog.TestSet, dialog.GroupName) ) {
                        MessageBox.Show("Не вдалося додати групу", "Помилка",
                            MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return;
                    }
                    MessageBox.Show("Групу створено успішно", "Інформація",
                        MessageBoxButtons.OK, MessageBoxIcon.Information);
                    // As in miUpdateSchools_Click, the rebuild clears the choice an open test needs.
                    CloseTesting();
                    InitializeSchoolsAndGroups();
                }
            }
            finally {
                Cursor = Cursors.Default;
            }
        }


        private void btnRefresh_Click(object sender, EventArgs e) {
            ReloadTesting();
        }

        private void miUpdateSchools_Click(object sender, EventArgs e) {
            try {
                Cursor = Cursors.WaitCursor;
                // Schools are refreshed before groups, then both lists are rebuilt from the fresh
                // data. The rebuild clears the chosen school and group, so an open test is closed
                // first.
                CloseTesting();
                testService.RefreshSchools();
                testService.RefreshGroups();
                InitializeSchoolsAndGroups();
            }
            catch {
                MessageBox.Show("Не вдалося оновити список груп.", "Помилка",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally {
                Cursor = Cursors.Default;
            }
        }

        /// <summary>
        /// Every item in the school combo is a SchoolDescriptor, so the cast is made without a type
        /// check.
        /// </summary>
        private void cbxCurrentSchool_Format(object sender, ListControlConvertEventArgs e) {
            e.Value = (e.ListItem as SchoolDescriptor).SchoolName;
        }

        /// <summary>
        /// The group combo also holds the all-groups string, which is shown as it is.
        /// </summary>
        private void cbxCurrentGroup_Format(object sender, ListControlConvertEventArgs e) {
            if ( e.ListItem is GroupDescriptor )
                e.Value = (e.ListItem as GroupDescriptor).Name;
            else
                e.Value = e.ListItem.ToString();
        }

        /// <summary>
        /// Rebuilds the group list for the selected school each time the list opens. Clearing the
        /// items resets the selection, so the user picks again from the new list. With no school
        /// selected, the existing items are kept.
        /// </summary>
        private void cbxCurrentGroup_DropDown(object sender, EventArgs e) {
            if ( SchoolDescriptor == null ) return;
            cbxCurrentGroup.Items.Clear();
            cbxCurrentGroup.Items.Add(AllGroupsLine);
            List<GroupDescriptor> groups = schoolToGroupsMap[SchoolDescriptor];
            foreach ( GroupDescriptor group in groups )
                cbxCurrentGroup.Items.Add(group);
        }

        /// <summary>
        /// Opening needs a school plus either a group or the all-groups line; every other item
        /// needs an open test. Checked mirrors the saved setting, and miAutoRefresh_Click depends
        /// on that.
        /// </summary>
        private void fileToolStripMenuItem_DropDownOpening(object sender, EventArgs e) {
            miOpen.Enabled = SchoolDescriptor != null
                && (GroupDescriptor != null || AllGroupsSelected);
            miAllowPupilsToSeeResults.Enabled = TestDescriptor != null;
            miReload.Enabled = TestDescriptor != null;
            miClose.Enabled = TestDescriptor != null;
            miAutoRefresh.Enabled = TestDescriptor != null;
            miAutoRefresh.Checked = GTester.Teacher.Properties.Settings.Default.AutoRefreshEnabled;
        }

        /// <summary>
        /// Same enabling rule as the Open item, because both actions resolve their groups from the
        /// current selection.
        /// </summary>
        private void групиToolStripMenuItem_DropDownOpening(object sender, EventArgs e) {
            miSetTesting.Enabled = SchoolDescriptor != null
                && (GroupDescriptor != null || AllGroupsSelected);
            miEditStudentList.Enabled = SchoolDescriptor != null
                && (GroupDescriptor != null || AllGroupsSelected);
        }

        private void miSetTesting_Click(object sender, EventArgs e) {
            SetTesting();
        }

        /// <summary>
        /// Selecting the string works after any rebuild, since each group-list rebuild adds the
        /// same all-groups line first.
        /// </summary>
        private void cbxCurrentSchool_SelectedIndexChanged(object sender, EventArgs e) {
            cbxCurrentGroup.SelectedItem = AllGroupsLine;
        }

        private void miOpen_Click(object sender, EventArgs e) {
            OpenTesting();
        }

        /// <summary>
        /// The student cache is refreshed first. Students are then collected for one group (copied
        /// into a new list) or for every group of the school, and an empty list is used when
        /// nothing is found.
        /// </summary>
        private void miEditStudentList_Click(object sender, EventArgs e) {
            try {
                Cursor = Cursors.WaitCursor;
                List<StudentDescriptor> students = null;
                testService.RefreshStudents();

                if ( GroupDescriptor != null ) {
                    List<StudentDescriptor> tmpList = testService.GetStudentsByGroup(GroupDescriptor);
                    if ( tmpList != null )
                        students = new List<StudentDescriptor>(tmpList);
                }
                else if ( AllGroupsSelected ) {
                    students = new List<StudentDescriptor>();
                    foreach ( GroupDescriptor group in schoolToGroupsMap[SchoolDescriptor] ) {
                        List<StudentDescriptor> tmpList = testService.GetStudentsByGroup(group);
                        if ( tmpList != null )
                            students.AddRange(tmpList);
                    }
                }
                if ( students == null )
                    students = new List<StudentDescriptor>();
                // Indexes the original students by id. A duplicate id gets a warning and only its
                // first occurrence is indexed.
                Dictionary<Guid, StudentDescriptor> sKeys = new Dictionary<Guid, StudentDescriptor>();
                foreach ( StudentDescriptor currentStudent in students ) {
                    if ( sKeys.ContainsKey(currentStudent.StudentId) ) {
                        MessageBox.Show(String.Format("Учень {0} має не вірний ключ", currentStudent.StudentName),
                            "Помилка", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        continue;
                    }
                    sKeys.Add(currentStudent.StudentId, currentStudent);
                }
                Cursor = Cursors.Default;
                // The all-groups overload takes no group; the other gets the single selected
                // group.
                using ( EditStudentsDialog dialog = AllGroupsSelected
                    ? new EditStudentsDialog(testService, teacher, SchoolDescriptor, students)
                    : new EditStudentsDialog(testService, teacher, SchoolDescriptor, GroupDescriptor, students) ) {
                    if ( dialog.ShowDialog() == DialogResult.OK ) {
                        Cursor = Cursors.WaitCursor;
                        try {
                            bool succeess = true;
                            bool somethingChanged = false;
                            // Each student the dialog returns is matched by id. A match is renamed
                            // and saved only if its name changed, then removed from students. An
                            // unknown id is registered as new. Whatever is left in students was
                            // dropped in the dialog and is deleted. Example: original {1:Ann,
                            // 2:Bob} and dialog {1:Anna, 3:Cid} rename 1, register 3 and delete
                            // Bob.
                            foreach ( StudentDescriptor currrentStudent in dialog.Students ) {
                                if ( sKeys.ContainsKey(currrentStudent.StudentId) ) {
                                    StudentDescriptor oldDescriptor = sKeys[currrentStudent.StudentId];
                                    if ( !oldDescriptor.StudentName.Equals(currrentStudent.StudentName) ) {
                                        somethingChanged = true;
                                        oldDescriptor.StudentName = currrentStudent.StudentName;
                                        // The non-short-circuit &= still runs every save after an
                                        // earlier one fails; it only records the failure.
                                        succeess &= oldDescriptor.SaveChanges(testService);
                                    }
                                    students.Remove(oldDescriptor);
                                }
                                else {
                                    somethingChanged = true;
                                    succeess &= testService.RegisterStudent(currrentStudent);
                                }
                            }
                            // Deletions also count as changes; the success or failure message
                            // appears only when some change was made.
                            if ( !somethingChanged )
                                somethingChanged = students.Count > 0;
                            foreach ( StudentDescriptor notUsedStudent in students ) {
                                succeess &= notUsedStudent.RemoveEntry();
                            }
                            if ( somethingChanged ) {
                                testService.RefreshStudents();
                                if ( succeess )
                                    MessageBox.Show("Зміни було збережено успішно.", "Інформація",
                                        MessageBoxButtons.OK, MessageBoxIcon.Information);
                                else
                                    MessageBox.Show("Не вдалося зберегти зміни. Частина інформації може бути втраченою.", "Помилка",
                                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                            }
                        }
                        catch {
                            // The cache is refreshed even on failure, so it reflects whatever was
                            // actually stored.
                            testService.RefreshStudents();
                            MessageBox.Show("Не вдалося зберегти результати.", "Помилка",
                                MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                        finally {
                            Cursor = Cursors.Default;
                        }
                    }
                }
            }
            catch ( Exception exc ) {
                MessageBox.Show("Критична помилка!\n" + exc.Message, "Помилка",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally {
                Cursor = Cursors.Default;
            }
        }

        private void miAllowPupilsToSeeResults_Click(object sender, EventArgs e) {
            AllowPupilsToWatch();
        }

        private void miClose_Click(object sender, EventArgs e) {
            CloseTesting();
        }

        private void miReload_Click(object sender, EventArgs e) {
            ReloadTesting();
        }

        /// <summary>
        /// Shared by the refresh button, the menu item and the timer. It resolves the groups again
        /// from the locked combos. If AllGroupsAreOk fails, it returns and leaves the view hidden.
        /// Students are refreshed before the answers are re-cached and shown again.
        /// </summary>
        private void ReloadTesting() {
            try {
                Cursor = Cursors.WaitCursor;
                scTestView.Visible = false;
                List<GroupDescriptor> choosenGroups = null;
                if ( AllGroupsSelected ) {
                    if ( !AllGroupsAreOk() )
                        return;
                    choosenGroups = schoolToGroupsMap[SchoolDescriptor];
                }
                else {
                    choosenGroups = new List<GroupDescriptor> { GroupDescriptor };
                }
                testService.RefreshStudents();
                TestDescriptor.CacheAnswers();
                ShowAnswers(choosenGroups);
            }
            finally {
                Cursor = Cursors.Default;
            }
        }

        /// <summary>
        /// Checked still holds the state from before the click (it was set when the menu opened),
        /// so its inverse is the new state. The item is enabled only while a test is open, so the
        /// timer is only started while a test is open. Save persists the choice for later sessions.
        /// </summary>
        private void miAutoRefresh_Click(object sender, EventArgs e) {
            Properties.Settings.Default.AutoRefreshEnabled = !miAutoRefresh.Checked;
            autoRefreshTimer.Enabled = Properties.Settings.Default.AutoRefreshEnabled;
            Properties.Settings.Default.Save();
        }

        /// <summary>
        /// A Windows Forms timer ticks on the UI thread, so the reload runs there. Ticks stop when
        /// CloseTesting disables the timer.
        /// </summary>
        private void autoRefreshTimer_Tick(object sender, EventArgs e) {
            ReloadTesting();
        }
        #endregion

    }
}
