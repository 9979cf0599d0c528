/*
 * Shows a fill-in-the-gaps item: GetTaskParts splits the task text, each part becomes a label, and
 * a text box goes between each pair of neighbouring parts, so n parts give n−1 gaps. Labels and
 * boxes flow left to right in the container and wrap to a new line when they would pass its width.
 * Each box keeps its gap index in Tag and writes its text straight into the answer at that index.
 * A resize that changes the width by more than 10 px, or shows a horizontal scrollbar, disposes
 * every control and lays the task out again.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace GTester.Testing
{
    public partial class TestItemInsertControl : UserControl
    {
        private TestItemInsert testItem;

        /// <summary>
        /// Container width at the last layout; changes of 10 px or less do not rebuild.
        /// </summary>
        private int previousPanelWidth;

        public TestItemInsertControl()
        {
            InitializeComponent();
            previousPanelWidth = pContainer.Width;
        }

        public TestItemInsertControl(TestItemInsert testItem)
            : this()
        {
            TestItem = testItem;
        }

        public TestItemInsert TestItem
        {
            get { return testItem; }
            set
            {
                if (testItem == value)
                    return;

                testItem = value;
                UpdateTest();
            }
        }

        public bool Randomize { get; set; }

        private void UpdateTest()
        {
            lblPoints.Text = "";
            lblQuestion.Text = "";
            pContainer.Controls.Clear();

            if (testItem == null)
                return;

            testItem.PrepareTest(Randomize);

            lblQuestion.Text = testItem.Queston;
            lblPoints.Text = testItem.GetFormattedPointsString();

            ShowTask();
        }

        private void ShowTask()
        {
            Point currentPosition = new Point(1, 1);
            int maxWidth = pContainer.Width - 1;

            List<string> taskParts = testItem.GetTaskParts();

            using (Graphics graphics = CreateGraphics())
            {
                int partIndex = 0;
                foreach (string textPart in taskParts)
                {
                    Label label = new Label();
                    label.MaximumSize = new Size(maxWidth, int.MaxValue);
                    label.Text = textPart;

                    SizeF size = graphics.MeasureString(label.Text, label.Font);
                    // The width comes from the measured text plus 4 px, capped by MaximumSize at
                    // the container width minus 1.
                    int labelWidth = ((int)Math.Ceiling(size.Width)) + 4;

                    label.Width = labelWidth;

                    // Only a label not at the start of a line wraps, so a part wider than the line
                    // still begins at x 1.
                    if (currentPosition.X > 1)
                        if (label.Width + currentPosition.X > maxWidth)
                            currentPosition = new Point(1, currentPosition.Y + label.Height);

                    label.Location = currentPosition;
                    currentPosition = new Point(label.Location.X + labelWidth + 2, label.Location.Y);

                    pContainer.Controls.Add(label);
                    label.SendToBack();

                    int index = partIndex++;

                    if (index != taskParts.Count - 1)
                    {
                        TextBox tbx = new TextBox();
                        tbx.Size = textBoxSize;

                        // With a max width of 213, a 60 px label at x 1 moves the position to 63,
                        // and a 100 px box fits (63 + 100 = 163), so it goes at 63 and the next
                        // part starts at 163.
                        if (currentPosition.X + tbx.Size.Width > maxWidth)
                            currentPosition = new Point(1, currentPosition.Y + label.Height);

                        // The box sits 2 px above the label's line.
                        tbx.Location = new Point(currentPosition.X, currentPosition.Y - 2);

                        pContainer.Controls.Add(tbx);
                        tbx.BringToFront();

                        if (tbx.Location.X + tbx.Width < maxWidth)
                            currentPosition = new Point(tbx.Location.X + tbx.Width, currentPosition.Y);
                        else
                            currentPosition = new Point(1, currentPosition.Y + label.Height);

                        // Boxes are prefilled from stored answers, so a rebuild on resize keeps
                        // what was typed.
                        tbx.Text = testItem.Answers.Count > index ? testItem.Answers[index].Text : "";
                        tbx.Tag = index;
                        tbx.TextChanged += new EventHandler(tbx_TextChanged);
                    }
                }
            }
        }

        private static Size textBoxSize = new Size(100, 20);

        void tbx_TextChanged(object sender, EventArgs e)
        {
            int index = (int)(sender as TextBox).Tag;
            // Tag holds the gap index, so each box writes straight into its own answer; as in
            // ShowTask, a gap without a stored answer keeps nothing.
            if (index >= testItem.Answers.Count)
                return;
            testItem.Answers[index].Text = (sender as TextBox).Text;
        }

        private void pContainer_Resize(object sender, EventArgs e)
        {
            // the designer's layout resizes the panel before an item is set
            if (testItem == null)
                return;
            if (Math.Abs(previousPanelWidth - pContainer.Width) > 10
                || pContainer.HorizontalScroll.Visible)
            {
                foreach (Control control in pContainer.Controls)
                    if (control is TextBox)
                        (control as TextBox).TextChanged -= new EventHandler(tbx_TextChanged);

                // The old controls are disposed rather than only removed, then the layout is built
                // fresh for the new width.
                Control[] removed = new Control[pContainer.Controls.Count];
                pContainer.Controls.CopyTo(removed, 0);
                pContainer.Controls.Clear();
                foreach (Control control in removed)
                    control.Dispose();

                ShowTask();
                previousPanelWidth = pContainer.Width;
            }
        }
    }
}
