/*
 * Dialog that collects a student's name and group. The caller either sets Groups to offer a
 * choice, or sets Group to fix one group and disable the combo. OK is re-checked on every name
 * edit and group selection. It is enabled only when the trimmed name is non-empty and a group is
 * selected. The combo shows each group by its Name.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using GTester.Service;

namespace GTester.Common.Dialogs
{
	/// <summary>
	/// A student's name and group: the group is chosen from Groups, or fixed by setting Group.
	/// OK is enabled only with a name and a group.
	/// </summary>
	public class AddStudentDialog : Form
	{
		private IContainer components;
		private Label lblSchool;
		private Label lblSchoolCode;
		private Label lblGroup;
		private ComboBox cbxGroup;
		private Label lblName;
		private TextBox tbName;
		private Button btnOk;
		private Button btnCancel;

		private TestService testService;

		public AddStudentDialog(TestService testService)
		{
			InitializeComponent();
			this.testService = testService;
			// Run once here so OK starts disabled until both fields are filled.
			UpdateOkButton();
		}

		public string SchoolCode
		{
			get { return lblSchoolCode.Text; }
			set { lblSchoolCode.Text = value; }
		}

		public List<GroupDescriptor> Groups
		{
			set
			{
				cbxGroup.Items.Clear();
				foreach (GroupDescriptor group in value)
					cbxGroup.Items.Add(group);
				// Re-enables the combo in case Group locked it earlier. Clearing the items also
				// drops any selection, so OK turns off until a group is picked.
				cbxGroup.Enabled = true;
				UpdateOkButton();
			}
		}

		public GroupDescriptor Group
		{
			get { return cbxGroup.SelectedItem as GroupDescriptor; }
			set
			{
				cbxGroup.Items.Clear();
				cbxGroup.Items.Add(value);
				// Selecting the single item fires SelectedIndexChanged, which re-checks the OK
				// button.
				cbxGroup.SelectedItem = value;
				cbxGroup.Enabled = false;
			}
		}

		public string StudentName
		{
			// The name is trimmed, so a name of only spaces counts as empty and keeps OK disabled.
			get { return tbName.Text.Trim(); }
			set { tbName.Text = value; }
		}

		private void UpdateOkButton()
		{
			btnOk.Enabled = StudentName.Length > 0 && Group != null;
		}

		private void field_Changed(object sender, EventArgs e)
		{
			UpdateOkButton();
		}

		private void cbxGroup_Format(object sender, ListControlConvertEventArgs e)
		{
			if (e.ListItem is GroupDescriptor)
				e.Value = (e.ListItem as GroupDescriptor).Name;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
				components.Dispose();
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.lblSchool = new Label();
			this.lblSchoolCode = new Label();
			this.lblGroup = new Label();
			this.cbxGroup = new ComboBox();
			this.lblName = new Label();
			this.tbName = new TextBox();
			this.btnOk = new Button();
			this.btnCancel = new Button();
			this.SuspendLayout();
			// 
			// lblSchool
			// 
			this.lblSchool.AutoSize = true;
			this.lblSchool.Location = new Point(12, 15);
			this.lblSchool.Name = "lblSchool";
			this.lblSchool.Size = new Size(63, 13);
			this.lblSchool.TabIndex = 0;
			this.lblSchool.Text = "Код школи:";
			// 
			// lblSchoolCode
			// 
			this.lblSchoolCode.AutoSize = true;
			this.lblSchoolCode.Location = new Point(90, 15);
			this.lblSchoolCode.Name = "lblSchoolCode";
			this.lblSchoolCode.Size = new Size(0, 13);
			this.lblSchoolCode.TabIndex = 1;
			// 
			// lblGroup
			// 
			this.lblGroup.AutoSize = true;
			this.lblGroup.Location = new Point(12, 42);
			this.lblGroup.Name = "lblGroup";
			this.lblGroup.Size = new Size(39, 13);
			this.lblGroup.TabIndex = 2;
			this.lblGroup.Text = "Група:";
			// 
			// cbxGroup
			// 
			this.cbxGroup.DropDownStyle = ComboBoxStyle.DropDownList;
			this.cbxGroup.FormattingEnabled = true;
			this.cbxGroup.Location = new Point(90, 39);
			this.cbxGroup.Name = "cbxGroup";
			this.cbxGroup.Size = new Size(200, 21);
			this.cbxGroup.TabIndex = 3;
			this.cbxGroup.SelectedIndexChanged += new EventHandler(this.field_Changed);
			this.cbxGroup.Format += new ListControlConvertEventHandler(this.cbxGroup_Format);
			// 
			// lblName
			// 
			this.lblName.AutoSize = true;
			this.lblName.Location = new Point(12, 69);
			this.lblName.Name = "lblName";
			this.lblName.Size = new Size(29, 13);
			this.lblName.TabIndex = 4;
			this.lblName.Text = "Ім'я:";
			// 
			// tbName
			// 
			this.tbName.Location = new Point(90, 66);
			this.tbName.Name = "tbName";
			this.tbName.Size = new Size(200, 20);
			this.tbName.TabIndex = 5;
			this.tbName.TextChanged += new EventHandler(this.field_Changed);
			// 
			// btnOk
			// 
			this.btnOk.DialogResult = DialogResult.OK;
			this.btnOk.Location = new Point(134, 100);
			this.btnOk.Name = "btnOk";
			this.btnOk.Size = new Size(75, 23);
			this.btnOk.TabIndex = 6;
			this.btnOk.Text = "OK";
			this.btnOk.UseVisualStyleBackColor = true;
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = DialogResult.Cancel;
			this.btnCancel.Location = new Point(215, 100);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new Size(75, 23);
			this.btnCancel.TabIndex = 7;
			this.btnCancel.Text = "Скасувати";
			this.btnCancel.UseVisualStyleBackColor = true;
			// 
			// AddStudentDialog
			// 
			this.AcceptButton = this.btnOk;
			this.AutoScaleDimensions = new SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new Size(302, 135);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnOk);
			this.Controls.Add(this.tbName);
			this.Controls.Add(this.lblName);
			this.Controls.Add(this.cbxGroup);
			this.Controls.Add(this.lblGroup);
			this.Controls.Add(this.lblSchoolCode);
			this.Controls.Add(this.lblSchool);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "AddStudentDialog";
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = "Учень";
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
