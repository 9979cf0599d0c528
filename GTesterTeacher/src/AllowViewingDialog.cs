/*
 * Asks until when pupils may view their results; the picker starts seven days after today and the
 * caller reads ViewDeadline once the dialog closes with OK.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace GTester.Teacher
{
	/// <summary>
	/// The time until which pupils may see their results.
	/// </summary>
	public class AllowViewingDialog : Form
	{
		private IContainer components;
		private Label lblDeadline;
		private DateTimePicker dtpDeadline;
		private Button btnOk;
		private Button btnCancel;

		public AllowViewingDialog()
		{
			InitializeComponent();
			// DateTime.Today has time 00:00, so the default is midnight seven days ahead.
			dtpDeadline.Value = DateTime.Today.AddDays(7);
		}

		public DateTime ViewDeadline
		{
			get { return dtpDeadline.Value; }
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
			this.lblDeadline = new Label();
			this.dtpDeadline = new DateTimePicker();
			this.btnOk = new Button();
			this.btnCancel = new Button();
			this.SuspendLayout();
			// 
			// lblDeadline
			// 
			this.lblDeadline.AutoSize = true;
			this.lblDeadline.Location = new Point(12, 15);
			this.lblDeadline.Name = "lblDeadline";
			this.lblDeadline.Size = new Size(118, 13);
			this.lblDeadline.TabIndex = 0;
			this.lblDeadline.Text = "Перегляд дозволено до:";
			// 
			// dtpDeadline
			// 
			this.dtpDeadline.CustomFormat = "dd.MM.yyyy HH:mm";
			this.dtpDeadline.Format = DateTimePickerFormat.Custom;
			this.dtpDeadline.Location = new Point(150, 12);
			this.dtpDeadline.Name = "dtpDeadline";
			this.dtpDeadline.Size = new Size(190, 20);
			this.dtpDeadline.TabIndex = 1;
			// 
			// btnOk
			// 
			this.btnOk.DialogResult = DialogResult.OK;
			this.btnOk.Location = new Point(184, 46);
			this.btnOk.Name = "btnOk";
			this.btnOk.Size = new Size(75, 23);
			this.btnOk.TabIndex = 2;
			this.btnOk.Text = "Дозволити";
			this.btnOk.UseVisualStyleBackColor = true;
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = DialogResult.Cancel;
			this.btnCancel.Location = new Point(265, 46);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new Size(75, 23);
			this.btnCancel.TabIndex = 3;
			this.btnCancel.Text = "Скасувати";
			this.btnCancel.UseVisualStyleBackColor = true;
			// 
			// AllowViewingDialog
			// 
			this.AcceptButton = this.btnOk;
			this.AutoScaleDimensions = new SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new Size(352, 81);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnOk);
			this.Controls.Add(this.dtpDeadline);
			this.Controls.Add(this.lblDeadline);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "AllowViewingDialog";
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = "Дозволити перегляд учнями";
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
