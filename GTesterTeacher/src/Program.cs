/*
 * Starts the teacher application: it polls the service's startup task every 100 ms, shows the
 * error and quits if that fails, then runs the main form only if the sign-in dialog returns OK,
 * with that dialog's teacher and the same service, disposed when the form closes.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using GTester.Service;

namespace GTester.Teacher
{
	static class Program
	{
		/// <summary>
		/// Loads what the teacher needs, asks the teacher to sign in, then opens the main form.
		/// </summary>
		[STAThread]
		static void Main()
		{
			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);

			using (TestService testService = new TestService())
			{
				TaskHandler handler = testService.InitializeTeachersAsync();
				while (handler.TaskStatus == TaskStatus.InProgress)
					Thread.Sleep(100);
				if (handler.TaskStatus != TaskStatus.Succeed)
				{
					MessageBox.Show(handler.Error, "Помилка", MessageBoxButtons.OK, MessageBoxIcon.Error);
					return;
				}

				TeacherDescriptor teacher;
				using (LoginDialog dialog = new LoginDialog(testService))
				{
					if (dialog.ShowDialog() != DialogResult.OK)
						return;
					teacher = dialog.Teacher;
				}
				Application.Run(new MainForm(testService, teacher));
			}
		}
	}
}
