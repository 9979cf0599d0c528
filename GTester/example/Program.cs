/*
 * Starts the student's window: it loads the service data, looks up the student whose id is the
 * first command-line argument, and runs StudentForm for that student. It stops with an error box
 * if loading fails or no student matches.
 */
using System;
using System.Windows.Forms;
using GTester.Service;

namespace GTester.Testing
{
	/// <summary>
	/// The library's example: plays the student's part. Its argument is the student's id.
	/// </summary>
	static class Program
	{
		[STAThread]
		static void Main(string[] args)
		{
			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);

			TestService testService = new TestService();
			if (!testService.Initialize())
			{
				MessageBox.Show("Не вдалося завантажити дані.", "Помилка", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}
			Guid id;
			StudentDescriptor student = null;
			// A missing argument or one that is not a GUID leaves student null, so it gets the
			// same not-found message as an unknown id.
			if (args.Length > 0 && Guid.TryParse(args[0], out id))
				student = testService.GetStudentById(id);
			if (student == null)
			{
				MessageBox.Show("Учня з таким кодом не знайдено.", "Помилка", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}
			Application.Run(new StudentForm(testService, student));
		}
	}
}
