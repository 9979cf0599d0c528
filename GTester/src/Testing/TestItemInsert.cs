/*
 * Handles a fill-in-the-gaps test item. Task holds text parts separated by '$', and Answers holds
 * one expected word per gap, in order. AquireString loads the task from row 2 and one answer from
 * each later row. PrepareTest can blank the answers for a fresh attempt, SerializeTest grades the
 * entered words against a reference item, DeserializeTest restores them, and ToString renders the
 * text with words or blanks.
 */
namespace GTester.Testing
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Windows.Forms;

	/// <summary>
	/// Тестовое задание: Вставка слов в пропуски текста
	/// </summary>
	public class TestItemInsert : TestItemBase
	{
		/// <summary>
		/// Created once and reused by every ProvideTestView call.
		/// </summary>
		private TestItemInsertControl control;

		public TestItemInsert()
			: base()
		{
		}
		public TestItemInsert(TestItemInsert oth)
			: base(oth)
		{
			this.Task = oth.Task;
		}

		/// <summary>
		/// Задание для данного типа вопроса.
		/// </summary>
		public string Task { get; private set; }

		private static char TaskPartsSeparator = '$';

		/// <summary>
		/// Получить текстовые части из задания/
		/// </summary>
		/// <returns>Части задания</returns>
		public List<string> GetTaskParts()
		{
			List<string> result = new List<string>();

			if (string.IsNullOrEmpty(Task))
			{
				return result;
			}

			// With None, empty parts are kept, so n separators always give n+1 parts; "a$b$" gives
			// "a", "b" and "".
			var txtparts = Task.Split(new char[] { TaskPartsSeparator }, StringSplitOptions.None);
			result.AddRange(txtparts);
			return result;
		}

		#region Реализация TestItemBase

		internal override void AquireString(int row, int column, string data)
		{
			base.AquireString(row, column, data);
			if (row == 2 && column == 1)
			{
				Task = data;
			}

			// Each row after the task adds one answer, so row order fixes which gap an answer
			// belongs to.
			if (column == 1 && row > 2)
			{
				this.Answers.Add(new TestAnswerItem(data));
			}
		}
		/// <summary>
		/// См. реализацию в <see cref="TestItemBase"/>
		/// </summary>
		public override System.Windows.Forms.Control ProvideTestView(bool randomize)
		{
			if (control == null)
			{
				control = new TestItemInsertControl();
			}
			if (control.TestItem == null || control.Randomize != randomize)
			{
				control.TestItem = null;
				control.Randomize = randomize;
				control.TestItem = this;
			}

			return control;
		}

		/// <summary>
		/// См. реализацию в <see cref="TestItemBase"/>
		/// </summary>
		internal override void PrepareTest(bool resetChanges)
		{
			if (resetChanges)
			{
				foreach (var i in this.Answers)
					i.Text = "";
			}
		}

		/// <summary>
		/// См. реализацию в <see cref="TestItemBase"/>
		/// </summary>
		internal override TestItemSerialized SerializeTest(TestItemBase etalon)
		{
			// Null means the item cannot be graded; the zero-count check also keeps the division
			// below from dividing by zero.
			if (!(etalon is TestItemInsert))
				return null;

			if (etalon.Answers.Count != Answers.Count)
				return null;

			if (etalon.Answers.Count == 0)
				return null;

			TestItemSerialized result = new TestItemSerialized();

			// Each gap is worth an equal share of the reference points, for example 9 points over
			// 3 gaps gives 3 per correct gap.
			double onePoint = (etalon.Points / etalon.Answers.Count);
			for (int i = 0; i < etalon.Answers.Count; i++)
			{
				// The match ignores surrounding whitespace and case, so "Paris " matches "paris".
				if (Answers[i].Text.Trim().ToLower().Equals(etalon.Answers[i].Text.Trim().ToLower()))
				{
					result.Points += onePoint;
				}
				result.SerializedCells.Add(Answers[i].Text.Trim());
			}

			return result;
		}

		/// <summary>
		/// См. реализацию в <see cref="TestItemBase"/>
		/// </summary>
		internal override void DeserializeTest(string[] serializedTest)
		{
			// Clearing first leaves any gap without a serialized entry empty; extra entries are
			// ignored.
			foreach (var t in this.Answers)
				t.Text = "";

			for (int i = 0; i < serializedTest.Length && i < Answers.Count; i++)
			{
				Answers[i].Text = serializedTest[i];
			}
		}

		/// <summary>
		/// См. реализацию в <see cref="TestItemBase"/>
		/// </summary>
		public override string ToString()
		{
			string result = "";
			int ansIdx = 0;

			var tstParts = GetTaskParts();
			for (int i = 0; i < tstParts.Count; i++)
			{
				// Rendering stops at the first empty part, so the trailing empty part left by a
				// final '$' adds nothing.
				if (string.IsNullOrEmpty(tstParts[i]))
					break;

				result += tstParts[i].Trim();
				// For example, with Task "The $ is $", answers "sky" and "", the result is "The
				// sky is ____ ".
				if (ansIdx < Answers.Count && !string.IsNullOrEmpty(Answers[ansIdx].Text))
					result += " " + Answers[ansIdx].Text.Trim() + " ";
				else if (i != tstParts.Count - 1)
					result += " ____ ";

				if (ansIdx < Answers.Count)
					ansIdx++;
			}

			return result;
		}

		/// <summary>
		/// См. реализацию в <see cref="TestItemBase"/>
		/// </summary>
		public override TestItemBase Clone()
		{
			return new TestItemInsert(this);
		}
		#endregion Реализация TestItemBase
	}
}
