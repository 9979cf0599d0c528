namespace GTester.Teacher {
    partial class MainForm {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing) {
            if ( disposing && (components != null) ) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
            this.menuStrip1 = new System.Windows.Forms.MenuStrip();
            this.fileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.miOpen = new System.Windows.Forms.ToolStripMenuItem();
            this.miAllowPupilsToSeeResults = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.miReload = new System.Windows.Forms.ToolStripMenuItem();
            this.miAutoRefresh = new System.Windows.Forms.ToolStripMenuItem();
            this.miClose = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.miExit = new System.Windows.Forms.ToolStripMenuItem();
            this.групиToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.miCreateGroup = new System.Windows.Forms.ToolStripMenuItem();
            this.miUpdateSchools = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.miSetTesting = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
            this.miEditStudentList = new System.Windows.Forms.ToolStripMenuItem();
            this.label1 = new System.Windows.Forms.Label();
            this.cbxCurrentSchool = new System.Windows.Forms.ComboBox();
            this.label2 = new System.Windows.Forms.Label();
            this.cbxCurrentGroup = new System.Windows.Forms.ComboBox();
            this.scTestView = new System.Windows.Forms.SplitContainer();
            this.resultsControl = new GTester.Common.ShowResultsControl();
            this.pointsControl = new GTester.Common.ShowPointsControl();
            this.btnRefresh = new System.Windows.Forms.Button();
            this.ttButtons = new System.Windows.Forms.ToolTip(this.components);
            this.autoRefreshTimer = new System.Windows.Forms.Timer(this.components);
            this.menuStrip1.SuspendLayout();
            this.scTestView.Panel1.SuspendLayout();
            this.scTestView.Panel2.SuspendLayout();
            this.scTestView.SuspendLayout();
            this.SuspendLayout();
            // 
            // menuStrip1
            // 
            this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.fileToolStripMenuItem,
            this.групиToolStripMenuItem});
            this.menuStrip1.Location = new System.Drawing.Point(0, 0);
            this.menuStrip1.Name = "menuStrip1";
            this.menuStrip1.Size = new System.Drawing.Size(803, 24);
            this.menuStrip1.TabIndex = 0;
            this.menuStrip1.Text = "menuStrip1";
            // 
            // fileToolStripMenuItem
            // 
            this.fileToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.miOpen,
            this.miAllowPupilsToSeeResults,
            this.toolStripSeparator3,
            this.miReload,
            this.miAutoRefresh,
            this.miClose,
            this.toolStripSeparator1,
            this.miExit});
            this.fileToolStripMenuItem.Name = "fileToolStripMenuItem";
            this.fileToolStripMenuItem.Size = new System.Drawing.Size(78, 20);
            this.fileToolStripMenuItem.Text = "Тестування";
            this.fileToolStripMenuItem.DropDownOpening += new System.EventHandler(this.fileToolStripMenuItem_DropDownOpening);
            // 
            // miOpen
            // 
            this.miOpen.Name = "miOpen";
            this.miOpen.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.O)));
            this.miOpen.Size = new System.Drawing.Size(261, 22);
            this.miOpen.Text = "Відкрити тестування...";
            this.miOpen.Click += new System.EventHandler(this.miOpen_Click);
            // 
            // miAllowPupilsToSeeResults
            // 
            this.miAllowPupilsToSeeResults.Name = "miAllowPupilsToSeeResults";
            this.miAllowPupilsToSeeResults.Size = new System.Drawing.Size(261, 22);
            this.miAllowPupilsToSeeResults.Text = "Дозволити перегляд учнями...";
            this.miAllowPupilsToSeeResults.Click += new System.EventHandler(this.miAllowPupilsToSeeResults_Click);
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new System.Drawing.Size(258, 6);
            // 
            // miReload
            // 
            this.miReload.Name = "miReload";
            this.miReload.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.R)));
            this.miReload.Size = new System.Drawing.Size(261, 22);
            this.miReload.Text = "Оновити";
            this.miReload.Click += new System.EventHandler(this.miReload_Click);
            // 
            // miAutoRefresh
            // 
            this.miAutoRefresh.Name = "miAutoRefresh";
            this.miAutoRefresh.Size = new System.Drawing.Size(261, 22);
            this.miAutoRefresh.Text = "Автоматично обновляти документ";
            this.miAutoRefresh.Click += new System.EventHandler(this.miAutoRefresh_Click);
            // 
            // miClose
            // 
            this.miClose.Name = "miClose";
            this.miClose.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.Q)));
            this.miClose.Size = new System.Drawing.Size(261, 22);
            this.miClose.Text = "Закрити";
            this.miClose.Click += new System.EventHandler(this.miClose_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(258, 6);
            // 
            // miExit
            // 
            this.miExit.Name = "miExit";
            this.miExit.Size = new System.Drawing.Size(261, 22);
            this.miExit.Text = "Вийти";
            this.miExit.Click += new System.EventHandler(this.miExit_Click);
            // 
            // групиToolStripMenuItem
            // 
            this.групиToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.miCreateGroup,
            this.miUpdateSchools,
            this.toolStripSeparator2,
            this.miSetTesting,
            this.toolStripSeparator4,
            this.miEditStudentList});
            this.групиToolStripMenuItem.Name = "групиToolStripMenuItem";
            this.групиToolStripMenuItem.Size = new System.Drawing.Size(49, 20);
            this.групиToolStripMenuItem.Text = "Групи";
            this.групиToolStripMenuItem.DropDownOpening += new System.EventHandler(this.групиToolStripMenuItem_DropDownOpening);
            // 
            // miCreateGroup
            // 
            this.miCreateGroup.Name = "miCreateGroup";
            this.miCreateGroup.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.N)));
            this.miCreateGroup.Size = new System.Drawing.Size(223, 22);
            this.miCreateGroup.Text = "Створити групу...";
            this.miCreateGroup.Click += new System.EventHandler(this.miCreateGroup_Click);
            // 
            // miUpdateSchools
            // 
            this.miUpdateSchools.Name = "miUpdateSchools";
            this.miUpdateSchools.Size = new System.Drawing.Size(223, 22);
            this.miUpdateSchools.Text = "Оновити школи і групи";
            this.miUpdateSchools.Click += new System.EventHandler(this.miUpdateSchools_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(220, 6);
            // 
            // miSetTesting
            // 
            this.miSetTesting.Name = "miSetTesting";
            this.miSetTesting.Size = new System.Drawing.Size(223, 22);
            this.miSetTesting.Text = "Призначити тестування...";
            this.miSetTesting.Click += new System.EventHandler(this.miSetTesting_Click);
            // 
            // toolStripSeparator4
            // 
            this.toolStripSeparator4.Name = "toolStripSeparator4";
            this.toolStripSeparator4.Size = new System.Drawing.Size(220, 6);
            // 
            // miEditStudentList
            // 
            this.miEditStudentList.Name = "miEditStudentList";
            this.miEditStudentList.Size = new System.Drawing.Size(223, 22);
            this.miEditStudentList.Text = "Редагувати список учнів...";
            this.miEditStudentList.Click += new System.EventHandler(this.miEditStudentList_Click);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(12, 31);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(85, 13);
            this.label1.TabIndex = 1;
            this.label1.Text = "Поточна Школа";
            // 
            // cbxCurrentSchool
            // 
            this.cbxCurrentSchool.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbxCurrentSchool.FormattingEnabled = true;
            this.cbxCurrentSchool.Location = new System.Drawing.Point(103, 28);
            this.cbxCurrentSchool.Name = "cbxCurrentSchool";
            this.cbxCurrentSchool.Size = new System.Drawing.Size(250, 21);
            this.cbxCurrentSchool.Sorted = true;
            this.cbxCurrentSchool.TabIndex = 2;
            this.cbxCurrentSchool.SelectedIndexChanged += new System.EventHandler(this.cbxCurrentSchool_SelectedIndexChanged);
            this.cbxCurrentSchool.Format += new System.Windows.Forms.ListControlConvertEventHandler(this.cbxCurrentSchool_Format);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(359, 31);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(84, 13);
            this.label2.TabIndex = 3;
            this.label2.Text = "Поточна Група:";
            // 
            // cbxCurrentGroup
            // 
            this.cbxCurrentGroup.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbxCurrentGroup.FormattingEnabled = true;
            this.cbxCurrentGroup.Location = new System.Drawing.Point(449, 28);
            this.cbxCurrentGroup.Name = "cbxCurrentGroup";
            this.cbxCurrentGroup.Size = new System.Drawing.Size(168, 21);
            this.cbxCurrentGroup.Sorted = true;
            this.cbxCurrentGroup.TabIndex = 4;
            this.cbxCurrentGroup.DropDown += new System.EventHandler(this.cbxCurrentGroup_DropDown);
            this.cbxCurrentGroup.Format += new System.Windows.Forms.ListControlConvertEventHandler(this.cbxCurrentGroup_Format);
            // 
            // scTestView
            // 
            this.scTestView.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.scTestView.Location = new System.Drawing.Point(0, 55);
            this.scTestView.Name = "scTestView";
            this.scTestView.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // scTestView.Panel1
            // 
            this.scTestView.Panel1.Controls.Add(this.resultsControl);
            // 
            // scTestView.Panel2
            // 
            this.scTestView.Panel2.Controls.Add(this.pointsControl);
            this.scTestView.Size = new System.Drawing.Size(803, 527);
            this.scTestView.SplitterDistance = 260;
            this.scTestView.TabIndex = 6;
            this.scTestView.Visible = false;
            // 
            // resultsControl
            // 
            this.resultsControl.AllowAddComments = true;
            this.resultsControl.DataColumnWidth = 0;
            this.resultsControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.resultsControl.Location = new System.Drawing.Point(0, 0);
            this.resultsControl.Name = "resultsControl";
            this.resultsControl.ShowColors = true;
            this.resultsControl.ShowEtalon = true;
            this.resultsControl.ShowMarks = true;
            this.resultsControl.Size = new System.Drawing.Size(803, 260);
            this.resultsControl.TabIndex = 0;
            // 
            // pointsControl
            // 
            this.pointsControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pointsControl.Location = new System.Drawing.Point(0, 0);
            this.pointsControl.Name = "pointsControl";
            this.pointsControl.ShowColors = true;
            this.pointsControl.ShowEtalon = true;
            this.pointsControl.Size = new System.Drawing.Size(803, 263);
            this.pointsControl.TabIndex = 0;
            // 
            // btnRefresh
            // 
            this.btnRefresh.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnRefresh.Image = ((System.Drawing.Image)(resources.GetObject("btnRefresh.Image")));
            this.btnRefresh.Location = new System.Drawing.Point(766, 28);
            this.btnRefresh.Name = "btnRefresh";
            this.btnRefresh.Size = new System.Drawing.Size(25, 21);
            this.btnRefresh.TabIndex = 5;
            this.ttButtons.SetToolTip(this.btnRefresh, "Оновити документ");
            this.btnRefresh.UseVisualStyleBackColor = true;
            this.btnRefresh.Visible = false;
            this.btnRefresh.Click += new System.EventHandler(this.btnRefresh_Click);
            // 
            // autoRefreshTimer
            // 
            this.autoRefreshTimer.Tick += new System.EventHandler(this.autoRefreshTimer_Tick);
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(803, 582);
            this.Controls.Add(this.scTestView);
            this.Controls.Add(this.btnRefresh);
            this.Controls.Add(this.cbxCurrentGroup);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.cbxCurrentSchool);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.menuStrip1);
            this.MainMenuStrip = this.menuStrip1;
            this.MinimumSize = new System.Drawing.Size(660, 27);
            this.Name = "MainForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Викладач GTester";
            this.menuStrip1.ResumeLayout(false);
            this.menuStrip1.PerformLayout();
            this.scTestView.Panel1.ResumeLayout(false);
            this.scTestView.Panel2.ResumeLayout(false);
            this.scTestView.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.MenuStrip menuStrip1;
        private System.Windows.Forms.ToolStripMenuItem fileToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem miOpen;
        private System.Windows.Forms.ToolStripMenuItem miClose;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripMenuItem miExit;
        private System.Windows.Forms.ToolStripMenuItem групиToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem miCreateGroup;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ComboBox cbxCurrentSchool;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.ComboBox cbxCurrentGroup;
        private System.Windows.Forms.Button btnRefresh;
        private System.Windows.Forms.ToolStripMenuItem miAllowPupilsToSeeResults;
        private System.Windows.Forms.ToolStripMenuItem miSetTesting;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.SplitContainer scTestView;
        private GTester.Common.ShowResultsControl resultsControl;
        private GTester.Common.ShowPointsControl pointsControl;
        private System.Windows.Forms.ToolStripMenuItem miEditStudentList;
        private System.Windows.Forms.ToolStripMenuItem miReload;
        private System.Windows.Forms.ToolStripMenuItem miUpdateSchools;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator4;
        private System.Windows.Forms.ToolTip ttButtons;
        private System.Windows.Forms.ToolStripMenuItem miAutoRefresh;
        private System.Windows.Forms.Timer autoRefreshTimer;
    }
}
