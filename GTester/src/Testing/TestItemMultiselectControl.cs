/*
 * Shows a multiple-choice item as a vertical list of check boxes and keeps the item's
 * SelectedAnswerIndexes in step with which boxes are checked. Assigning TestItem rebuilds the
 * whole view. Randomize is read only during that rebuild, so set it first.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.ComponentModel;


namespace GTester.Testing
{
    public class TestItemMultiselectControl : UserControl
    {
        private IContainer components;
        private Panel pAnswers;
        private Label lblPoints;
        private Label lblQuestion;

        #region Constructors

        public TestItemMultiselectControl()
        {
            InitializeComponent();
        }

        public TestItemMultiselectControl(TestItemMultiselect testItem)
            : this()
        {
            TestItem = testItem;
        }

        #endregion

        #region Functions

        #region Private

        /// <summary>
        /// PrepareTest runs before any boxes are created, so the boxes follow the prepared Answers
        /// order. Previous selections are then restored by index into pAnswers.Controls. That works
        /// because ShowAnswers adds exactly one box per answer, in order. Checking a box here
        /// raises CheckedChanged, but its duplicate guard leaves the index list unchanged.
        /// </summary>
        private void UpdateTest()
        {
            lblPoints.Text = "";
            lblQuestion.Text = "";
            pAnswers.Controls.Clear();
            if (testItem == null)
                return;
            testItem.PrepareTest(Randomize);
            lblQuestion.Text = testItem.Queston;
            lblPoints.Text = testItem.GetFormattedPointsString();
            ShowAnswers();
            if (testItem.SelectedAnswerIndexes.Count > 0)
                foreach (int i in testItem.SelectedAnswerIndexes)
                    (pAnswers.Controls[i] as CheckBox).Checked = true;
        }

        /// <summary>
        /// Stacks the boxes from y = 1, each one its own height below the last: with a height of 24
        /// they sit at 1, 25 and 49.
        /// </summary>
        private void ShowAnswers()
        {
            int y = 1;
            foreach (TestAnswerItem item in testItem.Answers)
            {
                CheckBox cbx = new CheckBox();
                cbx.AutoSize = true;
                cbx.Text = item.Text;
                cbx.Tag = item;
                cbx.Location = new System.Drawing.Point(2, y);
                y += cbx.Height;
                pAnswers.Controls.Add(cbx);
                cbx.CheckedChanged += new EventHandler(cbx_CheckedChanged);
            }
        }

        /// <summary>
        /// The index comes from the answer's position in Answers. Adding it only when absent means
        /// Remove, which drops a single occurrence, clears it fully.
        /// </summary>
        void cbx_CheckedChanged(object sender, EventArgs e)
        {
            if (!(sender is CheckBox))
                return;
            CheckBox cbx = sender as CheckBox;
            if (cbx.Checked)
            {
                int index = testItem.Answers.IndexOf(cbx.Tag as TestAnswerItem);
                if (!testItem.SelectedAnswerIndexes.Contains(index))
                    testItem.SelectedAnswerIndexes.Add(index);
            }
            else testItem.SelectedAnswerIndexes.Remove(testItem.Answers.IndexOf(cbx.Tag as TestAnswerItem));
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            pAnswers = new Panel();
            lblPoints = new Label();
            lblQuestion = new Label();
            SuspendLayout();
            pAnswers.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            pAnswers.AutoScroll = true;
            pAnswers.Location = new System.Drawing.Point(3, 52);
            pAnswers.Name = "pAnswers";
            pAnswers.Size = new System.Drawing.Size(205, 100);
            pAnswers.TabIndex = 7;
            lblPoints.AutoSize = true;
            lblPoints.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            lblPoints.Location = new System.Drawing.Point(3, 36);
            lblPoints.Name = "lblPoints";
            lblPoints.Size = new System.Drawing.Size(32, 13);
            lblPoints.TabIndex = 6;
            lblPoints.Text = "Бали";
            lblQuestion.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            lblQuestion.Location = new System.Drawing.Point(3, 0);
            lblQuestion.Name = "lblQuestion";
            lblQuestion.Size = new System.Drawing.Size(208, 36);
            lblQuestion.TabIndex = 5;
            lblQuestion.Text = "Запитання";
            lblQuestion.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(pAnswers);
            Controls.Add(lblPoints);
            Controls.Add(lblQuestion);
            Name = "TestItemMultiselectControl";
            Size = new System.Drawing.Size(211, 155);
            ResumeLayout(false);
            PerformLayout();
        }

        #endregion
        #endregion

        #region Properties

        private TestItemMultiselect testItem;
        public TestItemMultiselect TestItem
        {
            get { return testItem; }
            set
            {
                // Assigning the same instance again does nothing. To force a rebuild, assign null
                // first.
                if (testItem == value)
                    return;
                testItem = value;
                UpdateTest();
            }
        }

        public bool Randomize { get; set; }

        #endregion

    }
}
