/*
 * Lets one student work through their group's tests. Picking a test in the list either starts it,
 * when it can be taken, or shows the group's marks, when they may be viewed. Starting builds one
 * tab per item and resumes stored answers when their count matches the etalon. The answer is saved
 * at the start and each time a tab is left. Finish scores it once and then locks the tabs.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using GTester.Common;
using GTester.Service;

namespace GTester.Testing
{
	/// <summary>
	/// The group's tests: one that can be taken is answered item by item and finished; the marks
	/// of one whose results may be seen are shown.
	/// </summary>
	public class StudentForm : Form
	{
		private IContainer components;
		private SelectTestControl selectTestControl;
		private TabControl tcItems;
		private Panel pMarks;
		private ShowPointsControl pointsControl;
		private Button btnFinish;
		private Label lblScore;

		private TestService testService;
		private StudentDescriptor student;
		private TestAnswerDescriptor answer;
		private List<TestItemBase> items;

		public StudentForm(TestService testService, StudentDescriptor student)
		{
			InitializeComponent();
			this.testService = testService;
			this.student = student;
			Text = student.StudentName + " - " + Text;
			selectTestControl.Initialize(testService, student.Group);
		}

		private void selectTestControl_SelectedTestChanged(object sender, EventArgs e)
		{
			TestRegisterInformation info = selectTestControl.SelectedTestInformation;
			if (info == null)
				return;
			if (info.CanPassTest)
				StartTest(info.ParentTest);
			else if (info.CanViewMarks)
				ShowMarks(info.ParentTest);
		}

		private void StartTest(TestDescriptor test)
		{
			List<TestItemBase> etalon = test.DecodeTests();
			answer = test.GetTestAnswerDescriptor(true, student.Group, student.StudentId.ToString());
			// Stored answers are reused only when they cover every etalon item. For example, 5
			// stored against 6 etalon items are dropped, and the test starts from fresh clones of
			// the etalon.
			bool continuing = answer.Tests != null && answer.Tests.Count == etalon.Count;
			if (continuing)
				items = answer.Tests;
			else
				items = etalon.ConvertAll(delegate(TestItemBase item) { return item.Clone(); });

			tcItems.TabPages.Clear();
			for (int i = 0; i < items.Count; i++)
			{
				TabPage page = new TabPage((i + 1).ToString());
				// The randomize flag is true only on a fresh start, so a resumed test is built
				// with it off.
				Control view = items[i].ProvideTestView(!continuing);
				view.Dock = DockStyle.Fill;
				page.Controls.Add(view);
				tcItems.TabPages.Add(page);
			}
			// Saving right away stores the starting state, fresh or resumed, before any tab is
			// left.
			answer.SaveTest(items);
			pMarks.Visible = false;
			lblScore.Text = "";
			tcItems.Visible = btnFinish.Visible = btnFinish.Enabled = true;
		}

		private void ShowMarks(TestDescriptor test)
		{
			test.CacheAnswers();
			List<TestAnswerDescriptor> answers = test.GetTestAnswersByGroup(student.Group);
			// A null answer list becomes an empty one, so the points control always gets a list.
			pointsControl.Initialize(test, answers ?? new List<TestAnswerDescriptor>());
			tcItems.Visible = btnFinish.Visible = false;
			lblScore.Text = "";
			pMarks.Visible = true;
		}

		/// <summary>
		/// Deselected fires when the student leaves a tab, so each move to another item saves all
		/// items.
		/// </summary>
		private void tcItems_Deselected(object sender, TabControlEventArgs e)
		{
			answer.SaveTest(items);
		}

		private void btnFinish_Click(object sender, EventArgs e)
		{
			double score = answer.FinishTest(items);
			// Double.MinValue is treated as failure. The button and tabs then stay enabled, so
			// Finish can be pressed again.
			if (score == Double.MinValue)
			{
				MessageBox.Show("Не вдалося завершити тест.", "Помилка", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}
			// Disabling the tabs after a score stops further edits and tab switches, and so stops
			// the saves that Deselected would make.
			btnFinish.Enabled = tcItems.Enabled = false;
			lblScore.Text = "Ваш результат: " + score;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.selectTestControl = new SelectTestControl();
			this.tcItems = new TabControl();
			this.pMarks = new Panel();
			this.pointsControl = new ShowPointsControl();
			this.btnFinish = new Button();
			this.lblScore = new Label();
			this.pMarks.SuspendLayout();
			this.SuspendLayout();
			// 
			// selectTestControl
			// 
			this.selectTestControl.Dock = DockStyle.Left;
			this.selectTestControl.Location = new Point(0, 0);
			this.selectTestControl.Name = "selectTestControl";
			this.selectTestControl.Size = new Size(260, 450);
			this.selectTestControl.TabIndex = 0;
			this.selectTestControl.SelectedTestChanged += new EventHandler(this.selectTestControl_SelectedTestChanged);
			// 
			// tcItems
			// 
			this.tcItems.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			this.tcItems.Location = new Point(266, 6);
			this.tcItems.Name = "tcItems";
			this.tcItems.Size = new Size(426, 400);
			this.tcItems.TabIndex = 1;
			this.tcItems.Visible = false;
			this.tcItems.Deselected += new TabControlEventHandler(this.tcItems_Deselected);
			// 
			// pMarks
			// 
			this.pMarks.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			this.pMarks.Controls.Add(this.pointsControl);
			this.pMarks.Location = new Point(266, 6);
			this.pMarks.Name = "pMarks";
			this.pMarks.Size = new Size(426, 432);
			this.pMarks.TabIndex = 2;
			this.pMarks.Visible = false;
			// 
			// pointsControl
			// 
			this.pointsControl.Dock = DockStyle.Fill;
			this.pointsControl.Location = new Point(0, 0);
			this.pointsControl.Name = "pointsControl";
			this.pointsControl.Size = new Size(426, 432);
			this.pointsControl.TabIndex = 0;
			// 
			// btnFinish
			// 
			this.btnFinish.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			this.btnFinish.Location = new Point(592, 415);
			this.btnFinish.Name = "btnFinish";
			this.btnFinish.Size = new Size(100, 23);
			this.btnFinish.TabIndex = 3;
			this.btnFinish.Text = "Завершити тест";
			this.btnFinish.UseVisualStyleBackColor = true;
			this.btnFinish.Visible = false;
			this.btnFinish.Click += new EventHandler(this.btnFinish_Click);
			// 
			// lblScore
			// 
			this.lblScore.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
			this.lblScore.AutoSize = true;
			this.lblScore.Location = new Point(270, 420);
			this.lblScore.Name = "lblScore";
			this.lblScore.Size = new Size(0, 13);
			this.lblScore.TabIndex = 4;
			// 
			// StudentForm
			// 
			this.AutoScaleDimensions = new SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.ClientSize = new Size(700, 450);
			this.Controls.Add(this.lblScore);
			this.Controls.Add(this.btnFinish);
			this.Controls.Add(this.pMarks);
			this.Controls.Add(this.tcItems);
			this.Controls.Add(this.selectTestControl);
			this.Name = "StudentForm";
			this.StartPosition = FormStartPosition.CenterScreen;
			this.Text = "Учень GTester";
			this.pMarks.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
