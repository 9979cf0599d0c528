using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;
using GTester.Common.Dialogs;
using GTester.Service;
using GTester.Teacher;
using Xunit;

namespace GTester.Tests
{
    public class TeacherTests
    {
        static T Find<T>(Control parent, string name) where T : Control
        {
            return (T)parent.Controls.Find(name, true)[0];
        }

        static MainForm Open(TestService service)
        {
            MainForm form = new MainForm(service, service.GetTeacherById(SampleStore.Teacher));
            form.Show();
            return form;
        }

        static void Choose(MainForm form, string schoolCode, string groupName)
        {
            ComboBox schools = Find<ComboBox>(form, "cbxCurrentSchool");
            foreach (SchoolDescriptor school in schools.Items)
                if (school.SchoolCode == schoolCode) schools.SelectedItem = school;
            ComboBox groups = Find<ComboBox>(form, "cbxCurrentGroup");
            Call(form, "cbxCurrentGroup_DropDown");
            foreach (object group in groups.Items)
                if (group is GroupDescriptor && ((GroupDescriptor)group).Name == groupName) groups.SelectedItem = group;
        }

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
            Timer timer = new Timer();
            timer.Interval = 50;
            timer.Tick += delegate
            {
                Form top = null;
                foreach (Form open in Application.OpenForms)
                    if (open != form && open.Visible && open.Modal) top = open;
                if (top == null) return;
                if (top.GetType().Name == "MessageBoxForm")
                {
                    captions.Add(top.Text);
                    top.Close();
                }
                else if (queue.Count > 0 && queue.Peek().Key == top.GetType())
                {
                    Action<Form> answer = queue.Dequeue().Value;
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
                timer.Stop();
            }
            Assert.Empty(queue);
            return captions;
        }

        static KeyValuePair<Type, Action<Form>> Answer<T>(Action<Form> answer) where T : Form
        {
            return new KeyValuePair<Type, Action<Form>>(typeof(T), answer);
        }

        [Fact]
        public void MainFormShowsTheTeachersSchoolsAndGroups()
        {
            MainForm form = Open(SampleStore.Open());
            Assert.StartsWith("Іваненко Олена Петрівна - ", form.Text);
            ComboBox schools = Find<ComboBox>(form, "cbxCurrentSchool");
            Assert.Equal(2, schools.Items.Count);
            Choose(form, "kyiv-1", "5-Б");
            ComboBox groups = Find<ComboBox>(form, "cbxCurrentGroup");
            Assert.Equal(3, groups.Items.Count);
            Assert.Equal("5-Б", ((GroupDescriptor)groups.SelectedItem).Name);
            form.Close();
        }

        [Fact]
        public void SignInChecksTheCodeAndPasswordAndRegistersANewTeacher()
        {
            TestService service = SampleStore.Open();
            TeacherDescriptor teacher;
            Assert.Equal("Учителя з таким кодом не знайдено.", LoginDialog.SignIn(service, "t9", "ivanenko", "secret", out teacher));
            Assert.Equal("Невірний логін або пароль.", LoginDialog.SignIn(service, "t1", "ivanenko", "Secret", out teacher));
            Assert.Null(teacher);
            Assert.Null(LoginDialog.SignIn(service, " T1 ", "Ivanenko", "secret", out teacher));
            Assert.Equal("t1", teacher.Id);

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
            Assert.False(Find<Button>(create, "btnOk").Enabled);
            Find<ComboBox>(create, "cbxSchool").SelectedIndex = 0;
            Find<ComboBox>(create, "cbxTestSet").SelectedIndex = 1;
            Assert.False(Find<Button>(create, "btnOk").Enabled);
            Find<TextBox>(create, "tbGroupName").Text = " 7-В ";
            Assert.True(Find<Button>(create, "btnOk").Enabled);
            Assert.Equal("7-В", create.GroupName);
            Assert.Equal(2, create.TestSet);

            AddStudentDialog add = new AddStudentDialog(service);
            add.Groups = service.GetGroupsBySchool("kyiv-1");
            Find<TextBox>(add, "tbName").Text = "Новенька";
            Assert.False(Find<Button>(add, "btnOk").Enabled);
            Find<ComboBox>(add, "cbxGroup").SelectedIndex = 1;
            Assert.True(Find<Button>(add, "btnOk").Enabled);
            Assert.Equal("5-Б", add.Group.Name);

            List<GroupDescriptor> groups = new List<GroupDescriptor> { service.GetGroupByName("kyiv-1", "5-А") };
            OpenTestDialog open = new OpenTestDialog(service, groups);
            Assert.False(Find<Button>(open, "btnOk").Enabled);
            Find<ComboBox>(open, "cbxTest").SelectedIndex = 0;
            Assert.Equal(SampleStore.MathTest, open.SelectedTest.Name);
        }
    }
}
