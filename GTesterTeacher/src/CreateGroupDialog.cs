/*
 * Collects a new group's school, test set and name. The school list comes from the service, and
 * the test set list from the teacher's registered set IDs, skipping IDs the service cannot find.
 * OK is enabled only when a school, a test set and a non-blank name are given, and SchoolCode and
 * TestSet expect a selection, so they are read after OK.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using GTester.Service;

namespace GTester.Teacher
{
	/// <summary>
	/// A new group: its school, one of the teacher's test categories, and its name.
	/// </summary>
	public class CreateGroupDialog : Form
	{
		private IContainer components;
		private Label lblSchool;
		private ComboBox cbxSchool;
		private Label lblTestSet;
		private ComboBox cbxTestSet;
		private Label lblGroupName;
		private TextBox tbGroupName;
		private Button btnOk;
		private Button btnCancel;

		public CreateGroupDialog(TestService testService, TeacherDescriptor teacher)
		{
			InitializeComponent();
			foreach (SchoolDescriptor school in testService.GetSchools())
				cbxSchool.Items.Add(school);
			foreach (int testSetId in teacher.RegisteredTestSets)
			{
				TestSetDescriptor testSet = testService.GetTestSetById(testSetId);
				if (testSet != null)
					cbxTestSet.Items.Add(testSet);
			}
			// Nothing is preselected, so OK starts disabled.
			UpdateOkButton();
		}

		public string SchoolCode
		{
			// Throws if no school is selected.
			get { return (cbxSchool.SelectedItem as SchoolDescriptor).SchoolCode; }
		}

		public int TestSet
		{
			get { return (cbxTestSet.SelectedItem as TestSetDescriptor).SetId; }
		}

		public string GroupName
		{
			// Trimmed, so a name of only spaces keeps OK disabled.
			get { return tbGroupName.Text.Trim(); }
		}

		private void UpdateOkButton()
		{
			// Called on every change of the three fields, wired in InitializeComponent.
			btnOk.Enabled = cbxSchool.SelectedItem != null && cbxTestSet.SelectedItem != null && GroupName.Length > 0;
		}

		private void field_Changed(object sender, EventArgs e)
		{
			UpdateOkButton();
		}

		private void cbxSchool_Format(object sender, ListControlConvertEventArgs e)
		{
			// The lists hold descriptors, and these handlers show only their names.
			e.Value = (e.ListItem as SchoolDescriptor).SchoolName;
		}

		private void cbxTestSet_Format(object sender, ListControlConvertEventArgs e)
		{
			e.Value = (e.ListItem as TestSetDescriptor).Name;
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
			this.lblSchool = new Label();
			this.cbxSchool = new ComboBox();
			this.lblTestSet = new Label();
			this.cbxTestSet = new ComboBox();
			this.lblGroupName = new Label();
			this.tbGroupName = new TextBox();
			this.btnOk = new Button();
			this.btnCancel = new Button();
			this.SuspendLayout();
			// 
			// lblSchool
			// 
			this.lblSchool.AutoSize = true;
			this.lblSchool.Location = new Point(12, 15);
			this.lblSchool.Name = "lblSchool";
			this.lblSchool.Size = new Size(43, 13);
			this.lblSchool.TabIndex = 0;
			this.lblSchool.Text = "Школа:";
			// 
			// cbxSchool
			// 
			this.cbxSchool.DropDownStyle = ComboBoxStyle.DropDownList;
			this.cbxSchool.FormattingEnabled = true;
			this.cbxSchool.Location = new Point(120, 12);
			this.cbxSchool.Name = "cbxSchool";
			this.cbxSchool.Size = new Size(220, 21);
			this.cbxSchool.TabIndex = 1;
			this.cbxSchool.SelectedIndexChanged += new EventHandler(this.field_Changed);
			this.cbxSchool.Format += new ListControlConvertEventHandler(this.cbxSchool_Format);
			// 
			// lblTestSet
			// 
			this.lblTestSet.AutoSize = true;
			this.lblTestSet.Location = new Point(12, 42);
			this.lblTestSet.Name = "lblTestSet";
			this.lblTestSet.Size = new Size(100, 13);
			this.lblTestSet.TabIndex = 2;
			this.lblTestSet.Text = "Категорія тестів:";
			// 
			// cbxTestSet
			// 
			this.cbxTestSet.DropDownStyle = ComboBoxStyle.DropDownList;
			this.cbxTestSet.FormattingEnabled = true;
			this.cbxTestSet.Location = new Point(120, 39);
			this.cbxTestSet.Name = "cbxTestSet";
			this.cbxTestSet.Size = new Size(220, 21);
			this.cbxTestSet.TabIndex = 3;
			this.cbxTestSet.SelectedIndexChanged += new EventHandler(this.field_Changed);
			this.cbxTestSet.Format += new ListControlConvertEventHandler(this.cbxTestSet_Format);
			// 
			// lblGroupName
			// 
			this.lblGroupName.AutoSize = true;
			this.lblGroupName.Location = new Point(12, 69);
			this.lblGroupName.Name = "lblGroupName";
			this.lblGroupName.Size = new Size(77, 13);
			this.lblGroupName.TabIndex = 4;
			this.lblGroupName.Text = "Назва групи:";
			// 
			// tbGroupName
			// 
			this.tbGroupName.Location = new Point(120, 66);
			this.tbGroupName.Name = "tbGroupName";
			this.tbGroupName.Size = new Size(220, 20);
			this.tbGroupName.TabIndex = 5;
			this.tbGroupName.TextChanged += new EventHandler(this.field_Changed);
			// 
			// btnOk
			// 
			this.btnOk.DialogResult = DialogResult.OK;
			this.btnOk.Location = new Point(184, 100);
			this.btnOk.Name = "btnOk";
			this.btnOk.Size = new Size(75, 23);
			this.btnOk.TabIndex = 6;
			this.btnOk.Text = "Створити";
			this.btnOk.UseVisualStyleBackColor = true;
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = DialogResult.Cancel;
			this.btnCancel.Location = new Point(265, 100);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new Size(75, 23);
			this.btnCancel.TabIndex = 7;
			this.btnCancel.Text = "Скасувати";
			this.btnCancel.UseVisualStyleBackColor = true;
			// 
			// CreateGroupDialog
			// 
			this.AcceptButton = this.btnOk;
			this.AutoScaleDimensions = new SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new Size(352, 135);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnOk);
			this.Controls.Add(this.tbGroupName);
			this.Controls.Add(this.lblGroupName);
			this.Controls.Add(this.cbxTestSet);
			this.Controls.Add(this.lblTestSet);
			this.Controls.Add(this.cbxSchool);
			this.Controls.Add(this.lblSchool);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "CreateGroupDialog";
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = "Створити групу";
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
