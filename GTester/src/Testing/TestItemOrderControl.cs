/*
 * Shows an ordering question: setting TestItem prepares the item, fills the labels and lists the
 * answers in their current order. The up and down buttons move the selected answer one place
 * through the item's Move and redraw the whole list from Answers with the moved answer still
 * selected. Randomize is read only when an item is assigned, so it has to be set before TestItem
 * to take effect.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace GTester.Testing
{
    /// <summary>
    /// Ordering view: the answers in their current order, moved up and down through
    /// TestItemOrder.Move.
    /// </summary>
    public class TestItemOrderControl : UserControl
    {
        private IContainer components;
        private Label lblPoints;
        private Label lblQuestion;
        private ListBox lbAnswers;
        private Button btnUp;
        private Button btnDown;

        public TestItemOrderControl()
        {
            InitializeComponent();
        }

        public TestItemOrderControl(TestItemOrder testItem)
            : this()
        {
            TestItem = testItem;
        }

        private TestItemOrder testItem;
        public TestItemOrder TestItem
        {
            get { return testItem; }
            set
            {
                // Assigning the same item again does nothing, so it is not prepared a second time.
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
            lbAnswers.Items.Clear();
            if (testItem == null)
                return;
            // PrepareTest runs before the list is filled, so the list shows the order it leaves.
            testItem.PrepareTest(Randomize);
            lblQuestion.Text = testItem.Queston;
            lblPoints.Text = testItem.GetFormattedPointsString();
            ShowAnswers(-1);
        }

        private void ShowAnswers(int selectedIndex)
        {
            lbAnswers.Items.Clear();
            foreach (TestAnswerItem item in testItem.Answers)
                lbAnswers.Items.Add(item.Text);
            // An index of -1 leaves nothing selected.
            lbAnswers.SelectedIndex = selectedIndex;
        }

        /// <summary>
        /// Moves the selected answer by the given step, keeping it selected.
        /// </summary>
        private void MoveSelected(int step)
        {
            int index = lbAnswers.SelectedIndex;
            // Moves past either end are ignored, e.g. Up on index 0 gives -1 and Down on the last
            // answer gives Count.
            if (index < 0 || index + step < 0 || index + step >= testItem.Answers.Count)
                return;
            // The answer object is taken before the move, and the list is rebuilt from Answers
            // afterwards with the selection at its new place.
            testItem.Move(testItem.Answers[index], index + step);
            ShowAnswers(index + step);
        }

        private void btnUp_Click(object sender, EventArgs e)
        {
            MoveSelected(-1);
        }

        private void btnDown_Click(object sender, EventArgs e)
        {
            MoveSelected(1);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.lblPoints = new System.Windows.Forms.Label();
            this.lblQuestion = new System.Windows.Forms.Label();
            this.lbAnswers = new System.Windows.Forms.ListBox();
            this.btnUp = new System.Windows.Forms.Button();
            this.btnDown = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lblPoints
            // 
            this.lblPoints.AutoSize = true;
            this.lblPoints.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.lblPoints.Location = new System.Drawing.Point(3, 36);
            this.lblPoints.Name = "lblPoints";
            this.lblPoints.Size = new System.Drawing.Size(32, 13);
            this.lblPoints.TabIndex = 1;
            this.lblPoints.Text = "Бали";
            // 
            // lblQuestion
            // 
            this.lblQuestion.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.lblQuestion.Location = new System.Drawing.Point(3, 0);
            this.lblQuestion.Name = "lblQuestion";
            this.lblQuestion.Size = new System.Drawing.Size(208, 36);
            this.lblQuestion.TabIndex = 0;
            this.lblQuestion.Text = "Запитання";
            this.lblQuestion.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // lbAnswers
            // 
            this.lbAnswers.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.lbAnswers.IntegralHeight = false;
            this.lbAnswers.Location = new System.Drawing.Point(3, 52);
            this.lbAnswers.Name = "lbAnswers";
            this.lbAnswers.Size = new System.Drawing.Size(170, 100);
            this.lbAnswers.TabIndex = 2;
            // 
            // btnUp
            // 
            this.btnUp.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            this.btnUp.Location = new System.Drawing.Point(179, 52);
            this.btnUp.Name = "btnUp";
            this.btnUp.Size = new System.Drawing.Size(29, 23);
            this.btnUp.TabIndex = 3;
            this.btnUp.Text = "↑";
            this.btnUp.UseVisualStyleBackColor = true;
            this.btnUp.Click += new System.EventHandler(this.btnUp_Click);
            // 
            // btnDown
            // 
            this.btnDown.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            this.btnDown.Location = new System.Drawing.Point(179, 81);
            this.btnDown.Name = "btnDown";
            this.btnDown.Size = new System.Drawing.Size(29, 23);
            this.btnDown.TabIndex = 4;
            this.btnDown.Text = "↓";
            this.btnDown.UseVisualStyleBackColor = true;
            this.btnDown.Click += new System.EventHandler(this.btnDown_Click);
            // 
            // TestItemOrderControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.btnDown);
            this.Controls.Add(this.btnUp);
            this.Controls.Add(this.lbAnswers);
            this.Controls.Add(this.lblPoints);
            this.Controls.Add(this.lblQuestion);
            this.Name = "TestItemOrderControl";
            this.Size = new System.Drawing.Size(211, 155);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
