/*
 * Shows a single-choice question with a label for its text, a label for its points, and one radio
 * button per answer stacked in a scrolling panel. Assigning TestItem clears the old buttons and
 * rebuilds them from the item. Checking a button writes that answer's index back into the item's
 * SelectedAnswerItemIndex.
 */
using System;
using System.Windows.Forms;
using GTester.Testing;

namespace GTester.Testing
{
    public partial class TestItemSelectControl : UserControl
    {
        public TestItemSelectControl()
        {
            InitializeComponent();
        }

        public TestItemSelectControl(TestItemSelect testItem) : this()
        {
            TestItem = testItem;
        }

        TestItemSelect testItem;
        public TestItemSelect TestItem
        {
            get { return testItem; }
            set
            {
                // Reassigning the same item does nothing, so a changed Randomize takes effect only
                // after TestItem is set to null and then back.
                if (testItem == value) return;
                testItem = value;
                UpdateTest();
            }
        }

        public bool Randomize { set; get; }

        private void UpdateTest()
        {
            lblPoints.Text = "";
            lblQuestion.Text = "";
            // The buttons are copied out before clearing so that each one can be disposed after it
            // has been removed from the panel.
            Control[] removed = new Control[pAnswers.Controls.Count];
            pAnswers.Controls.CopyTo(removed, 0);
            pAnswers.Controls.Clear();
            foreach (Control control in removed)
                control.Dispose();
            if (testItem == null) return;
            testItem.PrepareTest(Randomize);
            lblQuestion.Text = testItem.Queston;
            lblPoints.Text = testItem.GetFormattedPointsString();
            ShowAnswers();
            // Button order matches Answers order, so the saved index selects the right button.
            // With no saved choice, the first button is checked. That fires CheckedChanged, which
            // sets the item's index to 0.
            if ((pAnswers.Controls.Count > 0) && (pAnswers.Controls[0] is RadioButton))
            {
                if (testItem.SelectedAnswerItemIndex < 0)
                    (pAnswers.Controls[0] as RadioButton).Checked = true;
                else
                    (pAnswers.Controls[testItem.SelectedAnswerItemIndex] as RadioButton).Checked = true;
            }
        }

        private void ShowAnswers()
        {
            // Each button is placed one button-height below the previous one, starting at 1.
            int top = 1;
            RadioButton rbtn;
            foreach (var item in testItem.Answers)
            {
                rbtn = new RadioButton();
                rbtn.AutoSize = true;
                rbtn.Text = item.Text;
                rbtn.Tag = item;
                rbtn.Location = new System.Drawing.Point(2, top);
                top += rbtn.Height;
                pAnswers.Controls.Add(rbtn);
                rbtn.CheckedChanged += new EventHandler(rbtn_CheckedChanged);
            }
        }

        void rbtn_CheckedChanged(object sender, EventArgs e)
        {
            if (!(sender is RadioButton)) return;
            var rbtn = sender as RadioButton;
            if (rbtn.Checked)
            {
                // The Tag holds the answer, which maps the button back to its index in Answers.
                testItem.SelectedAnswerItemIndex = testItem.Answers.IndexOf(rbtn.Tag as TestAnswerItem);
            }
        }
    }
}
