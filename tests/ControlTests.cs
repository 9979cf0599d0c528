/*
 * These tests check the WinForms controls that show questions, tests and results. Each test builds
 * a control, shows it on a Form, finds its inner controls by designer name, and drives them by
 * setting properties, clicking buttons or calling protected mouse handlers through reflection. The
 * assertions then check that the bound test items or grids changed as expected. Items() works on
 * clones of the decoded sample questions, and the grid tests read cached answers from the sample
 * store.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using GTester.Common;
using GTester.Service;
using GTester.Testing;
using Xunit;

namespace GTester.Tests
{
    public class ControlTests
    {
        static T Find<T>(Control parent, string name) where T : Control
        {
            // Controls.Find searches all descendants, not only direct children. Indexing [0]
            // throws IndexOutOfRangeException when no control has the name.
            return (T)parent.Controls.Find(name, true)[0];
        }

        /// <summary>
        /// Only direct children are examined, in their Controls order; nested controls of type T
        /// are not collected.
        /// </summary>
        static List<T> Children<T>(Control parent) where T : Control
        {
            List<T> list = new List<T>();
            foreach (Control control in parent.Controls)
                if (control is T) list.Add((T)control);
            return list;
        }

        /// <summary>The item's control, shown on a form as the student sees it.</summary>
        static Control Show(TestItemBase item, bool randomize)
        {
            Form form = new Form();
            Control view = item.ProvideTestView(randomize);
            // The form is shown so the control's handle and layout exist before the test drives
            // it; these forms are never closed here.
            form.Controls.Add(view);
            form.Show();
            return view;
        }

        static void Raise(Control control, string mouseEvent)
        {
            // The protected handler is found by its exact name, such as "OnMouseDown", and invoked
            // with a single left click at (15, 15). A misspelt name makes GetMethod return null
            // and the call throw.
            typeof(Control).GetMethod(mouseEvent, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] { new MouseEventArgs(MouseButtons.Left, 1, 15, 15, 0) });
        }

        static List<TestItemBase> Items()
        {
            // The sample test is decoded and each item is cloned; the items are not prepared with
            // PrepareTest.
            return SampleStore.Open().GetTestDescriptorByName(SampleStore.MathTest).DecodeTests().ConvertAll(i => i.Clone());
        }

        [Fact]
        public void SelectTestControlListsAGroupsTestsWithTheirStatus()
        {
            TestService service = SampleStore.Open();
            SelectTestControl control = new SelectTestControl();
            Form form = new Form();
            form.Controls.Add(control);
            form.Show();
            ListView list = Find<ListView>(control, "lvTests");
            // For 5-А the status column offers taking the test, and for 5-Б it offers viewing
            // results.
            control.Initialize(service, service.GetGroupByName("kyiv-1", "5-А"));
            Assert.Equal(SampleStore.MathTest, list.Items[0].Text);
            Assert.Equal("Пройти тестування", list.Items[0].SubItems[1].Text);
            control.Initialize(service, service.GetGroupByName("kyiv-1", "5-Б"));
            Assert.Equal("Перегляд результатів", list.Items[0].SubItems[1].Text);
            bool changed = false;
            // Selecting a list item raises SelectedTestChanged synchronously, so the flag is
            // already set when the next assertion runs.
            control.SelectedTestChanged += delegate { changed = true; };
            list.Items[0].Selected = true;
            Assert.True(changed);
            Assert.Equal("5-Б", control.SelectedTestInformation.Group.Name);
            // Group 6-А has no subscribed test, and re-initializing clears the earlier rows.
            control.Initialize(service, service.GetGroupByName("lviv-5", "6-А"));
            Assert.Empty(list.Items);
        }

        [Fact]
        public void ChoiceControlsSetTheChosenAnswers()
        {
            List<TestItemBase> items = Items();
            TestItemSelect select = (TestItemSelect)items[0];
            Control view = Show(select, true);
            // A newly shown select view reports index 0 before the student has chosen anything.
            Assert.Equal(0, select.SelectedAnswerItemIndex);
            Children<RadioButton>(Find<Panel>(view, "pAnswers")).Find(r => r.Text == "4").Checked = true;
            Assert.Equal("4", select.ToString());

            TestItemMultiselect multiselect = (TestItemMultiselect)items[4];
            view = Show(multiselect, true);
            List<CheckBox> boxes = Children<CheckBox>(Find<Panel>(view, "pAnswers"));
            // Checking "3" and then unchecking it again leaves only "8" in the multiselect's text
            // form.
            boxes.Find(c => c.Text == "8").Checked = true;
            boxes.Find(c => c.Text == "3").Checked = true;
            boxes.Find(c => c.Text == "3").Checked = false;
            Assert.Equal("8", multiselect.ToString());
        }

        [Fact]
        public void TextControlsSetTheTypedAnswers()
        {
            List<TestItemBase> items = Items();
            Control view = Show(items[1], true);
            Find<TextBox>(view, "tbAnswer").Text = "сума";
            Assert.Equal("сума", items[1].Answers[0].Text);

            view = Show(items[2], true);
            // The gap boxes sit directly in pContainer, and each Tag holds the gap's index as a
            // boxed int; the (int) cast throws if a Tag is anything else.
            List<TextBox> gaps = Children<TextBox>(Find<Panel>(view, "pContainer"));
            Assert.Equal(2, gaps.Count);
            gaps.Find(t => (int)t.Tag == 1).Text = "360";
            Assert.Equal("360", items[2].Answers[1].Text);
            // A gap with no stored answer takes the typing and keeps nothing.
            items[2].Answers.RemoveAt(1);
            gaps.Find(t => (int)t.Tag == 1).Text = "180";
            // The typing did not add a new answer, so the list still has its single entry.
            Assert.Single(items[2].Answers);
        }

        [Fact]
        public void OrderControlMovesTheSelectedAnswer()
        {
            TestItemOrder order = (TestItemOrder)Items()[3];
            Control view = Show(order, true);
            ListBox list = Find<ListBox>(view, "lbAnswers");
            string first = order.Answers[0].Text;
            list.SelectedIndex = 0;
            // Moving down updates the item's answer list and the ListBox together.
            Find<Button>(view, "btnDown").PerformClick();
            Assert.Equal(first, order.Answers[1].Text);
            Assert.Equal(first, list.Items[1]);
            Find<Button>(view, "btnUp").PerformClick();
            // The second Up click happens with the answer already at the top, and it stays at
            // index 0.
            Find<Button>(view, "btnUp").PerformClick();
            Assert.Equal(first, order.Answers[0].Text);
        }

        [Fact]
        public void CategorizeControlsPlaceTheAnswers()
        {
            List<TestItemBase> items = Items();
            TestItemCategorize categorize = (TestItemCategorize)items[5];
            // PrepareTest runs before the Tag is set so that Show sees the placement; Tag 2 puts
            // the label inside Panel1.Controls[1].
            categorize.PrepareTest(true);
            categorize.Answers.Find(a => a.Text == "Коло").Tag = 2;
            Control view = Show(categorize, false);
            SplitContainer split = Find<SplitContainer>(view, "splitContainer1");
            Assert.Contains(Children<Label>(split.Panel1.Controls[1]), l => l.Text == "Коло");
            // The other three answers are still unplaced and lie as labels directly in Panel2.
            Assert.Equal(3, Children<Label>(split.Panel2).Count);
            // A move reported by another label than the pressed one ends the drag and moves nothing.
            List<Label> loose = Children<Label>(split.Panel2);
            Raise(loose[0], "OnMouseDown");
            Raise(loose[1], "OnMouseMove");
            Raise(loose[1], "OnMouseUp");
            // No label left Panel2 after the mismatched mouse events.
            Assert.Equal(3, Children<Label>(split.Panel2).Count);
            // With the item taken away, resizing the control does not reach for it.
            ((TestItemCategorizeControl)view).TestItem = null;
            view.Height += 40;

            TestItemPicCategorize picture = (TestItemPicCategorize)items[6];
            view = Show(picture, true);
            List<ComboBox> cells = Children<ComboBox>(Find<PictureBox>(view, "pbPicture"));
            // The second combo box is placed at (10, 60) on the picture.
            Assert.Equal(new Point(10, 60), cells[1].Location);
            TestAnswerItem vertex = picture.Answers.Find(a => a.Text == "Вершина");
            cells[0].SelectedItem = vertex;
            Assert.Equal("Вершина", cells[0].GetItemText(vertex));
            // Choosing an answer in combo k sets its Tag to k + 1, so cells[0] gives 1 and
            // cells[1] gives 2; Tag 0 means the answer is unplaced.
            Assert.Equal(1, vertex.Tag);
            cells[1].SelectedItem = vertex;
            Assert.Equal(2, vertex.Tag);
            // Choosing the same answer in the second combo moves it there, and the first combo
            // falls back to index 0.
            Assert.Equal(0, cells[0].SelectedIndex);
            cells[1].SelectedIndex = 0;
            Assert.Equal(0, vertex.Tag);
        }

        [Fact]
        public void ResultAndPointGridsShowAGroupsAnswers()
        {
            TestService service = SampleStore.Open();
            TestDescriptor test = service.GetTestDescriptorByName(SampleStore.MathTest);
            test.CacheAnswers();
            List<TestAnswerDescriptor> answers = test.GetTestAnswersByGroup(service.GetGroupByName("kyiv-1", "5-Б"));
            // The comment on the first question should show up as that cell's tooltip.
            answers[0].AddComment(answers[0].Tests[0], "Перевір додавання");

            ShowResultsControl results = new ShowResultsControl();
            results.ShowEtalon = results.ShowMarks = results.ShowColors = true;
            results.DataColumnWidth = 120;
            results.Initialize(test, answers);
            DataGridView grid = Find<DataGridView>(results, "dg");
            Assert.Equal(2, grid.Rows.Count);
            Assert.Equal("Еталон", grid.Rows[0].Cells[0].Value);
            // With marks shown, a cell holds the answer and, on the next line, its points in
            // brackets; the etalon row shows "4" worth 2.
            Assert.Equal("4" + Environment.NewLine + "(2)", grid.Rows[0].Cells[3].Value);
            Assert.Equal("Шевчук Ірина", grid.Rows[1].Cells[0].Value);
            Assert.Equal("14", grid.Rows[1].Cells[2].Value);
            Assert.Equal("3" + Environment.NewLine + "(0)", grid.Rows[1].Cells[3].Value);
            // A question that scored 0 is coloured red, and the next one, scored above zero, is
            // green.
            Assert.Equal(Color.Red, grid.Rows[1].Cells[3].Style.BackColor);
            Assert.Equal(Color.Green, grid.Rows[1].Cells[4].Style.BackColor);
            Assert.Equal("Перевір додавання", grid.Rows[1].Cells[3].ToolTipText);
            Assert.Equal(120, grid.Columns[3].Width);

            results.ShowEtalon = results.ShowMarks = false;
            results.Initialize(test, answers);
            Assert.Equal(1, grid.Rows.Count);
            // Without the etalon row and marks, only the student row remains, the total column is
            // gone, and answers appear without points, so "3" moves to column 2.
            Assert.Equal("3", grid.Rows[0].Cells[2].Value);

            ShowPointsControl points = new ShowPointsControl();
            points.ShowEtalon = true;
            points.Initialize(test, answers);
            grid = Find<DataGridView>(points, "dg");
            // The points grid shows totals as text, 16 for the etalon and 14 for the student,
            // while per-question cells hold numbers, such as 0d here.
            Assert.Equal("16", grid.Rows[0].Cells[2].Value);
            Assert.Equal("14", grid.Rows[1].Cells[2].Value);
            Assert.Equal(0d, grid.Rows[1].Cells[3].Value);

            // A test whose questions were never decoded shows no etalon row.
            points.Initialize(SampleStore.Reopen().GetTestDescriptorByName(SampleStore.MathTest), new List<TestAnswerDescriptor>());
            Assert.Equal(0, grid.Rows.Count);
        }
    }
}
