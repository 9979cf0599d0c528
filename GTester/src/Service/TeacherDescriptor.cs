/*
 * Holds one teacher's account fields and a per-test-set tally of how many students are allowed.
 */
using System;
using System.Collections.Generic;
using Google.GData.Spreadsheets;

namespace GTester.Service
{
	public class TeacherDescriptor
	{
		#region Fields

		private Dictionary<int, int> testSetToAllowedStudentsCount = new Dictionary<int, int>();

		#endregion

		#region Functions

		/// <summary>
		/// The login is compared case-insensitively after trimming the input. The password must
		/// match exactly. A null Login or login throws.
		/// </summary>
		public bool IsLoginPasswordCorrect(string login, string password)
		{
			return Login.ToLower().Equals(login.Trim().ToLower()) && Password.Equals(password);
		}

		/// <summary>
		/// Repeated registrations add up: registering set 5 with 10 students and then with 3 leaves
		/// 13.
		/// </summary>
		internal void RegisterTestSet(int testSet, int studentCount)
		{
			if (testSetToAllowedStudentsCount.ContainsKey(testSet))
				testSetToAllowedStudentsCount[testSet] += studentCount;
			else
				testSetToAllowedStudentsCount.Add(testSet, studentCount);
		}

		public int GetAllowedStudentsCount(int testSet)
		{
			if (testSetToAllowedStudentsCount.ContainsKey(testSet))
				return testSetToAllowedStudentsCount[testSet];
			return 0;
		}

		#endregion

		#region Properties

		public string Id { get; set; }
		public string Login { get; set; }
		public string Password { get; set; }
		public string Name { get; set; }
		public string EMail { get; set; }
		internal ListEntry ListEntry { get; set; }
		/// <summary>
		/// A whitespace-only login counts as unregistered.
		/// </summary>
		public bool IsRegistered { get { return !string.IsNullOrEmpty(Login.Trim()); } }
		public IEnumerable<int> RegisteredTestSets { get { return testSetToAllowedStudentsCount.Keys; } }
		#endregion
	}
}
