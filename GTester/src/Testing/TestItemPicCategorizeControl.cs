/*
 * Shows a picture question with a drop-down list placed at each answer cell on the picture.
 * Setting TestItem prepares the item, loads the picture and builds one list per cell descriptor,
 * each holding an empty entry and every answer, with the answer whose Tag equals the cell's ID
 * preselected. Picking an entry releases whatever answer held that cell, takes the chosen answer
 * out of any other list and writes the cell's ID into its Tag. The updatingCells flag keeps the
 * selection handler from reacting to changes the code makes itself.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace GTester.Testing
{
    /// <summary>
    /// Picture view: a drop-down list at each cell of the picture, where the student puts one of
    /// the answers; the answer's Tag is then the cell's ID, and 0 once it is taken out.
    /// </summary>
    public class TestItemPicCategorizeControl : UserControl
    {
        private IContainer components;
        private Label lblPoints;
        private Label lblQuestion;
        private Panel pContainer;
        private PictureBox pbPicture;
        /// <summary>
        /// True while lists are filled or cleared by code; cell_SelectedIndexChanged returns at
        /// once while it is set.
        /// </summary>
        private bool updatingCells;

        public TestItemPicCategorizeControl()
        {
            InitializeComponent();
        }

        public TestItemPicCategorizeControl(TestItemPicCategorize testItem)
            : this()
        {
            TestItem = testItem;
        }

        private TestItemPicCategorize testItem;
        public TestItemPicCategorize TestItem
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
            // Lists from a previous item are removed so they do not pile up on the picture.
            pbPicture.Controls.Clear();
            pbPicture.Image = null;
            if (testItem == null)
                return;
            testItem.PrepareTest(Randomize);
            lblQuestion.Text = testItem.Queston;
            lblPoints.Text = testItem.GetFormattedPointsString();
            ShowPicture();
            ShowCells();
        }

        private void ShowPicture()
        {
            try
            {
                // The picture box sizes itself to the image, and the scrolling panel around it
                // lets large pictures be scrolled.
                pbPicture.Image = Image.FromFile(testItem.PictureAddress);
            }
            catch
            {
                // the cells stay usable on an empty picture
                pbPicture.Size = pContainer.ClientSize;
            }
        }

        private void ShowCells()
        {
            updatingCells = true;
            foreach (TestItemPicCategorize.PicCategorizeAnswerDescriptor cell in testItem.AnswerCellDescriptors)
            {
                ComboBox cbx = new ComboBox();
                cbx.DropDownStyle = ComboBoxStyle.DropDownList;
                cbx.Location = cell.Location;
                // A width of zero or less keeps the list's default width.
                if (cell.Size.Width > 0)
                    cbx.Width = cell.Size.Width;
                // The descriptor is kept on the list so the handler can find the cell's ID.
                cbx.Tag = cell;
                cbx.FormattingEnabled = true;
                cbx.Format += new ListControlConvertEventHandler(cell_Format);
                // Index 0 is the empty entry, meaning no answer; picking it leaves the cell empty.
                cbx.Items.Add("");
                foreach (TestAnswerItem answer in testItem.Answers)
                {
                    cbx.Items.Add(answer);
                    // Preselection is set while updatingCells is true, so it does not run the
                    // handler.
                    if (answer.Tag.Equals(cell.ID))
                        cbx.SelectedItem = answer;
                }
                cbx.SelectedIndexChanged += new EventHandler(cell_SelectedIndexChanged);
                pbPicture.Controls.Add(cbx);
            }
            updatingCells = false;
        }

        private void cell_Format(object sender, ListControlConvertEventArgs e)
        {
            // Answers show their Text; the empty entry is left as it is.
            if (e.ListItem is TestAnswerItem)
                e.Value = (e.ListItem as TestAnswerItem).Text;
        }

        private void cell_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (updatingCells)
                return;
            ComboBox cbx = sender as ComboBox;
            int cellId = (cbx.Tag as TestItemPicCategorize.PicCategorizeAnswerDescriptor).ID;
            // Any answer currently in this cell is released to 0 first, so a cell holds at most
            // one answer.
            foreach (TestAnswerItem answer in testItem.Answers)
                if (answer.Tag.Equals(cellId))
                    answer.Tag = 0;
            TestAnswerItem chosen = cbx.SelectedItem as TestAnswerItem;
            if (chosen == null)
                return;
            // an answer stands in one cell at a time, so it leaves the cell it was in
            updatingCells = true;
            // Other lists are cleared with updatingCells set, so the handler does not run for
            // them.
            foreach (Control other in pbPicture.Controls)
                if (other != cbx && (other as ComboBox).SelectedItem == chosen)
                    (other as ComboBox).SelectedIndex = 0;
            updatingCells = false;
            // The Tag is written last so the release loop above cannot reset it.
            chosen.Tag = cellId;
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
            this.pContainer = new System.Windows.Forms.Panel();
            this.pbPicture = new System.Windows.Forms.PictureBox();
            this.pContainer.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pbPicture)).BeginInit();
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
            this.lblQuestion.Size = new System.Drawing.Size(308, 36);
            this.lblQuestion.TabIndex = 0;
            this.lblQuestion.Text = "Запитання";
            this.lblQuestion.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // pContainer
            // 
            this.pContainer.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.pContainer.AutoScroll = true;
            this.pContainer.Controls.Add(this.pbPicture);
            this.pContainer.Location = new System.Drawing.Point(0, 52);
            this.pContainer.Name = "pContainer";
            this.pContainer.Size = new System.Drawing.Size(314, 243);
            this.pContainer.TabIndex = 2;
            // 
            // pbPicture
            // 
            this.pbPicture.Location = new System.Drawing.Point(0, 0);
            this.pbPicture.Name = "pbPicture";
            this.pbPicture.Size = new System.Drawing.Size(314, 243);
            this.pbPicture.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.pbPicture.TabIndex = 0;
            this.pbPicture.TabStop = false;
            // 
            // TestItemPicCategorizeControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.pContainer);
            this.Controls.Add(this.lblPoints);
            this.Controls.Add(this.lblQuestion);
            this.Name = "TestItemPicCategorizeControl";
            this.Size = new System.Drawing.Size(314, 295);
            this.pContainer.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pbPicture)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
