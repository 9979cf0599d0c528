/*
 * Dialog in which the teacher picks, for one or more groups, a test from the first group's test
 * set, a start and finish time, a duration in minutes and a test-mode flag. The caller reads these
 * back through the read-only properties after ShowDialog returns OK. The OK button is enabled only
 * while a test is selected in the list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using GTester.Service;

namespace GTester.Teacher
{
	/// <summary>
	/// Testing for the groups: one of their category's tests, the window in which it can be
	/// taken, the time for it and whether it runs in testing mode.
	/// </summary>
	public class SetTestingDialog : Form
	{
		private IContainer components;
		private Label lblTest;
		private ComboBox cbxTest;
		private Label lblStart;
		private DateTimePicker dtpStart;
		private Label lblFinish;
		private DateTimePicker dtpFinish;
		private Label lblTime;
		private NumericUpDown nudMinutes;
		private CheckBox cbTestMode;
		private Button btnOk;
		private Button btnCancel;

		public SetTestingDialog(TestService testService, List<GroupDescriptor> groups)
		{
			InitializeComponent();
			// Tests come only from the first group's set; a null list leaves the combo box empty,
			// so OK can never be enabled.
			List<TestDescriptor> tests = testService.GetTestsBySetId(groups[0].TestSetId);
			if (tests != null)
				foreach (TestDescriptor test in tests)
					cbxTest.Items.Add(test);
			List<string> names = groups.ConvertAll(delegate(GroupDescriptor g) { return g.Name; });
			Text += ": " + string.Join(", ", names.ToArray());
			// The start defaults to the next whole hour and the finish to one hour later: at 14:20
			// they are today 15:00 and 16:00, and at 23:20 Today plus 24 hours gives tomorrow
			// 00:00.
			dtpStart.Value = DateTime.Today.AddHours(DateTime.Now.Hour + 1);
			dtpFinish.Value = dtpStart.Value.AddHours(1);
			// Turned on by cbxTest_SelectedIndexChanged once a test is chosen.
			btnOk.Enabled = false;
		}

		public TestDescriptor SelectedTest
		{
			get { return cbxTest.SelectedItem as TestDescriptor; }
		}

		public DateTime TestStartTime
		{
			get { return dtpStart.Value; }
		}

		public DateTime TestFinishTime
		{
			get { return dtpFinish.Value; }
		}

		public TimeSpan TestTime
		{
			get { return TimeSpan.FromMinutes((double)nudMinutes.Value); }
		}

		public bool IsInTestMode
		{
			get { return cbTestMode.Checked; }
		}

		private void cbxTest_SelectedIndexChanged(object sender, EventArgs e)
		{
			btnOk.Enabled = SelectedTest != null;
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
			this.lblTest = new Label();
			this.cbxTest = new ComboBox();
			this.lblStart = new Label();
			this.dtpStart = new DateTimePicker();
			this.lblFinish = new Label();
			this.dtpFinish = new DateTimePicker();
			this.lblTime = new Label();
			this.nudMinutes = new NumericUpDown();
			this.cbTestMode = new CheckBox();
			this.btnOk = new Button();
			this.btnCancel = new Button();
			((ISupportInitialize)(this.nudMinutes)).BeginInit();
			this.SuspendLayout();
			// 
			// lblTest
			// 
			this.lblTest.AutoSize = true;
			this.lblTest.Location = new Point(12, 15);
			this.lblTest.Name = "lblTest";
			this.lblTest.Size = new Size(34, 13);
			this.lblTest.TabIndex = 0;
			this.lblTest.Text = "Тест:";
			// 
			// cbxTest
			// 
			this.cbxTest.DropDownStyle = ComboBoxStyle.DropDownList;
			this.cbxTest.FormattingEnabled = true;
			this.cbxTest.Location = new Point(140, 12);
			this.cbxTest.Name = "cbxTest";
			this.cbxTest.Size = new Size(200, 21);
			this.cbxTest.TabIndex = 1;
			this.cbxTest.SelectedIndexChanged += new EventHandler(this.cbxTest_SelectedIndexChanged);
			// 
			// lblStart
			// 
			this.lblStart.AutoSize = true;
			this.lblStart.Location = new Point(12, 42);
			this.lblStart.Name = "lblStart";
			this.lblStart.Size = new Size(72, 13);
			this.lblStart.TabIndex = 2;
			this.lblStart.Text = "Час початку:";
			// 
			// dtpStart
			// 
			this.dtpStart.CustomFormat = "dd.MM.yyyy HH:mm";
			this.dtpStart.Format = DateTimePickerFormat.Custom;
			this.dtpStart.Location = new Point(140, 39);
			this.dtpStart.Name = "dtpStart";
			this.dtpStart.Size = new Size(200, 20);
			this.dtpStart.TabIndex = 3;
			// 
			// lblFinish
			// 
			this.lblFinish.AutoSize = true;
			this.lblFinish.Location = new Point(12, 68);
			this.lblFinish.Name = "lblFinish";
			this.lblFinish.Size = new Size(94, 13);
			this.lblFinish.TabIndex = 4;
			this.lblFinish.Text = "Час закінчення:";
			// 
			// dtpFinish
			// 
			this.dtpFinish.CustomFormat = "dd.MM.yyyy HH:mm";
			this.dtpFinish.Format = DateTimePickerFormat.Custom;
			this.dtpFinish.Location = new Point(140, 65);
			this.dtpFinish.Name = "dtpFinish";
			this.dtpFinish.Size = new Size(200, 20);
			this.dtpFinish.TabIndex = 5;
			// 
			// lblTime
			// 
			this.lblTime.AutoSize = true;
			this.lblTime.Location = new Point(12, 94);
			this.lblTime.Name = "lblTime";
			this.lblTime.Size = new Size(118, 13);
			this.lblTime.TabIndex = 6;
			this.lblTime.Text = "Час на виконання, хв:";
			// 
			// nudMinutes
			// 
			this.nudMinutes.Location = new Point(140, 92);
			this.nudMinutes.Maximum = new decimal(new int[] { 600, 0, 0, 0 });
			this.nudMinutes.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
			this.nudMinutes.Name = "nudMinutes";
			this.nudMinutes.Size = new Size(80, 20);
			this.nudMinutes.TabIndex = 7;
			this.nudMinutes.Value = new decimal(new int[] { 45, 0, 0, 0 });
			// 
			// cbTestMode
			// 
			this.cbTestMode.AutoSize = true;
			this.cbTestMode.Checked = true;
			this.cbTestMode.CheckState = CheckState.Checked;
			this.cbTestMode.Location = new Point(140, 118);
			this.cbTestMode.Name = "cbTestMode";
			this.cbTestMode.Size = new Size(163, 17);
			this.cbTestMode.TabIndex = 8;
			this.cbTestMode.Text = "Робота в режимі тестування";
			this.cbTestMode.UseVisualStyleBackColor = true;
			// 
			// btnOk
			// 
			this.btnOk.DialogResult = DialogResult.OK;
			this.btnOk.Location = new Point(184, 148);
			this.btnOk.Name = "btnOk";
			this.btnOk.Size = new Size(75, 23);
			this.btnOk.TabIndex = 9;
			this.btnOk.Text = "Призначити";
			this.btnOk.UseVisualStyleBackColor = true;
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = DialogResult.Cancel;
			this.btnCancel.Location = new Point(265, 148);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new Size(75, 23);
			this.btnCancel.TabIndex = 10;
			this.btnCancel.Text = "Скасувати";
			this.btnCancel.UseVisualStyleBackColor = true;
			// 
			// SetTestingDialog
			// 
			this.AcceptButton = this.btnOk;
			this.AutoScaleDimensions = new SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new Size(352, 183);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnOk);
			this.Controls.Add(this.cbTestMode);
			this.Controls.Add(this.nudMinutes);
			this.Controls.Add(this.lblTime);
			this.Controls.Add(this.dtpFinish);
			this.Controls.Add(this.lblFinish);
			this.Controls.Add(this.dtpStart);
			this.Controls.Add(this.lblStart);
			this.Controls.Add(this.cbxTest);
			this.Controls.Add(this.lblTest);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "SetTestingDialog";
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = "Призначити тестування";
			((ISupportInitialize)(this.nudMinutes)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
