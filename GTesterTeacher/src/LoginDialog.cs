/*
 * Signs a teacher in by code. SignIn looks the teacher up, checks the login and password of a
 * registered one, and otherwise stores the given login and password and registers the teacher
 * through the service. The OK button calls SignIn; on success it sets Teacher and closes with OK,
 * and on failure it shows the message and keeps the dialog open.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using GTester.Service;

namespace GTester.Teacher
{
	/// <summary>
	/// Sign-in: the teacher's code, login and password. A teacher not yet registered is
	/// registered with the login and password given.
	/// </summary>
	public class LoginDialog : Form
	{
		private IContainer components;
		private Label lblCode;
		private TextBox tbCode;
		private Label lblLogin;
		private TextBox tbLogin;
		private Label lblPassword;
		private TextBox tbPassword;
		private Button btnOk;
		private Button btnCancel;

		private TestService testService;

		public LoginDialog(TestService testService)
		{
			InitializeComponent();
			this.testService = testService;
			UpdateOkButton();
		}

		public TeacherDescriptor Teacher { get; private set; }

		/// <summary>
		/// Finds the teacher by code and checks the login and password, or registers them for a
		/// teacher who has none yet. Returns the message to show, or null when signed in.
		/// </summary>
		public static string SignIn(TestService testService, string code, string login, string password, out TeacherDescriptor teacher)
		{
			// The code is passed to the service as typed, untrimmed.
			teacher = testService.GetTeacherById(code);
			if (teacher == null)
				return "Учителя з таким кодом не знайдено.";
			if (teacher.IsRegistered)
			{
				if (teacher.IsLoginPasswordCorrect(login, password))
					return null;
				// The out value is cleared, so callers get a teacher only on success.
				teacher = null;
				return "Невірний логін або пароль.";
			}
			// The login is stored trimmed, the password exactly as typed.
			teacher.Login = login.Trim();
			teacher.Password = password;
			if (testService.RegisterTeacher(teacher))
				return null;
			// On failed registration the login is cleared again, while the password stays set.
			teacher.Login = "";
			teacher = null;
			return "Не вдалося зареєструвати учителя.";
		}

		private void UpdateOkButton()
		{
			// Code and login must have non-space text; the password only needs one character.
			btnOk.Enabled = tbCode.Text.Trim().Length > 0 && tbLogin.Text.Trim().Length > 0 && tbPassword.Text.Length > 0;
		}

		private void field_TextChanged(object sender, EventArgs e)
		{
			UpdateOkButton();
		}

		/// <summary>
		/// This button has no DialogResult of its own, so the dialog closes only after a successful
		/// sign-in.
		/// </summary>
		private void btnOk_Click(object sender, EventArgs e)
		{
			TeacherDescriptor teacher;
			string error = SignIn(testService, tbCode.Text, tbLogin.Text, tbPassword.Text, out teacher);
			if (error != null)
			{
				MessageBox.Show(error, "Помилка", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}
			Teacher = teacher;
			DialogResult = DialogResult.OK;
			Close();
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
			this.lblCode = new Label();
			this.tbCode = new TextBox();
			this.lblLogin = new Label();
			this.tbLogin = new TextBox();
			this.lblPassword = new Label();
			this.tbPassword = new TextBox();
			this.btnOk = new Button();
			this.btnCancel = new Button();
			this.SuspendLayout();
			// 
			// lblCode
			// 
			this.lblCode.AutoSize = true;
			this.lblCode.Location = new Point(12, 15);
			this.lblCode.Name = "lblCode";
			this.lblCode.Size = new Size(75, 13);
			this.lblCode.TabIndex = 0;
			this.lblCode.Text = "Код учителя:";
			// 
			// tbCode
			// 
			this.tbCode.Location = new Point(100, 12);
			this.tbCode.Name = "tbCode";
			this.tbCode.Size = new Size(180, 20);
			this.tbCode.TabIndex = 1;
			this.tbCode.TextChanged += new EventHandler(this.field_TextChanged);
			// 
			// lblLogin
			// 
			this.lblLogin.AutoSize = true;
			this.lblLogin.Location = new Point(12, 41);
			this.lblLogin.Name = "lblLogin";
			this.lblLogin.Size = new Size(40, 13);
			this.lblLogin.TabIndex = 2;
			this.lblLogin.Text = "Логін:";
			// 
			// tbLogin
			// 
			this.tbLogin.Location = new Point(100, 38);
			this.tbLogin.Name = "tbLogin";
			this.tbLogin.Size = new Size(180, 20);
			this.tbLogin.TabIndex = 3;
			this.tbLogin.TextChanged += new EventHandler(this.field_TextChanged);
			// 
			// lblPassword
			// 
			this.lblPassword.AutoSize = true;
			this.lblPassword.Location = new Point(12, 67);
			this.lblPassword.Name = "lblPassword";
			this.lblPassword.Size = new Size(48, 13);
			this.lblPassword.TabIndex = 4;
			this.lblPassword.Text = "Пароль:";
			// 
			// tbPassword
			// 
			this.tbPassword.Location = new Point(100, 64);
			this.tbPassword.Name = "tbPassword";
			this.tbPassword.Size = new Size(180, 20);
			this.tbPassword.TabIndex = 5;
			this.tbPassword.UseSystemPasswordChar = true;
			this.tbPassword.TextChanged += new EventHandler(this.field_TextChanged);
			// 
			// btnOk
			// 
			this.btnOk.Location = new Point(124, 98);
			this.btnOk.Name = "btnOk";
			this.btnOk.Size = new Size(75, 23);
			this.btnOk.TabIndex = 6;
			this.btnOk.Text = "Увійти";
			this.btnOk.UseVisualStyleBackColor = true;
			this.btnOk.Click += new EventHandler(this.btnOk_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = DialogResult.Cancel;
			this.btnCancel.Location = new Point(205, 98);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new Size(75, 23);
			this.btnCancel.TabIndex = 7;
			this.btnCancel.Text = "Скасувати";
			this.btnCancel.UseVisualStyleBackColor = true;
			// 
			// LoginDialog
			// 
			this.AcceptButton = this.btnOk;
			this.AutoScaleDimensions = new SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new Size(292, 133);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnOk);
			this.Controls.Add(this.tbPassword);
			this.Controls.Add(this.lblPassword);
			this.Controls.Add(this.tbLogin);
			this.Controls.Add(this.lblLogin);
			this.Controls.Add(this.tbCode);
			this.Controls.Add(this.lblCode);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "LoginDialog";
			this.StartPosition = FormStartPosition.CenterScreen;
			this.Text = "Вхід до GTester";
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
