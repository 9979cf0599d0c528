namespace GTester.Testing
{
    partial class TestItemInsertControl
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.lblPoints = new System.Windows.Forms.Label();
            this.lblQuestion = new System.Windows.Forms.Label();
            this.pContainer = new System.Windows.Forms.Panel();
            this.SuspendLayout();
            // 
            // lblPoints
            // 
            this.lblPoints.AutoSize = true;
            this.lblPoints.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.lblPoints.Location = new System.Drawing.Point(3, 36);
            this.lblPoints.Name = "lblPoints";
            this.lblPoints.Size = new System.Drawing.Size(32, 13);
            this.lblPoints.TabIndex = 8;
            this.lblPoints.Text = "Бали";
            // 
            // lblQuestion
            // 
            this.lblQuestion.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.lblQuestion.Location = new System.Drawing.Point(3, 0);
            this.lblQuestion.Name = "lblQuestion";
            this.lblQuestion.Size = new System.Drawing.Size(208, 36);
            this.lblQuestion.TabIndex = 7;
            this.lblQuestion.Text = "Запитання";
            this.lblQuestion.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // pContainer
            // 
            this.pContainer.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.pContainer.AutoScroll = true;
            this.pContainer.Location = new System.Drawing.Point(0, 52);
            this.pContainer.Name = "pContainer";
            this.pContainer.Size = new System.Drawing.Size(214, 143);
            this.pContainer.TabIndex = 9;
            this.pContainer.Resize += new System.EventHandler(this.pContainer_Resize);
            // 
            // TestItemInsertControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.pContainer);
            this.Controls.Add(this.lblPoints);
            this.Controls.Add(this.lblQuestion);
            this.Name = "TestItemInsertControl";
            this.Size = new System.Drawing.Size(214, 195);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Label lblPoints;
        private System.Windows.Forms.Label lblQuestion;
        private System.Windows.Forms.Panel pContainer;
    }
}
