/*
 * View for a free-text item. Setting TestItem clears the labels and box, calls PrepareTest with
 * the Randomize flag, and fills in the question, the points and the first answer's text. Each edit
 * of the box writes back into the item's first answer, creating it when the item has none.
 * Randomize must be set before TestItem for the flag to take effect.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace GTester.Testing
{
    /// <summary>
    /// Free-text answer view: one text box bound to the item's single answer.
    /// </summary>
    public class TestItemInputControl : UserControl
    {
        private IContainer components;
        private Label lblPoints;
        private Label lblQuestion;
        private TextBox tbAnswer;

        public TestItemInputControl()
        {
            InitializeComponent();
        }

        public TestItemInputControl(TestItemInput testItem)
            : this()
        {
            TestItem = testItem;
        }

        private TestItemInput testItem;
        public TestItemInput TestItem
        {
            get { return testItem; }
            set
            {
                // Assigning the same item again returns early, so PrepareTest runs only when the
                // item changes.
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
            tbAnswer.Text = "";
            if (testItem == null)
                return;
            // The Randomize flag is passed as PrepareTest's resetChanges argument.
            testItem.PrepareTest(Randomize);
            lblQuestion.Text = testItem.Queston;
            lblPoints.Text = testItem.GetFormattedPointsString();
            if (testItem.Answers.Count > 0)
                tbAnswer.Text = testItem.Answers[0].Text;
        }

        private void tbAnswer_TextChanged(object sender, EventArgs e)
        {
            // With no item, or after it is set to null, edits are not stored.
            if (testItem == null)
                return;
            // The first edit creates the answer, so an item read without one still keeps the typed
            // text.
            if (testItem.Answers.Count == 0)
                testItem.Answers.Add(new TestAnswerItem());
            testItem.Answers[0].Text = tbAnswer.Text;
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
            this.tbAnswer = new System.Windows.Forms.TextBox();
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
            // tbAnswer
            // 
            this.tbAnswer.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.tbAnswer.Location = new System.Drawing.Point(3, 55);
            this.tbAnswer.Name = "tbAnswer";
            this.tbAnswer.Size = new System.Drawing.Size(205, 20);
            this.tbAnswer.TabIndex = 2;
            this.tbAnswer.TextChanged += new System.EventHandler(this.tbAnswer_TextChanged);
            // 
            // TestItemInputControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tbAnswer);
            this.Controls.Add(this.lblPoints);
            this.Controls.Add(this.lblQuestion);
            this.Name = "TestItemInputControl";
            this.Size = new System.Drawing.Size(211, 85);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
