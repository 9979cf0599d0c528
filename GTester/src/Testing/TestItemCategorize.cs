namespace GTester.Testing
{
	using System;
	using System.Collections.Generic;
	using System.Windows.Forms;

	/// <summary>
	/// Тестовое задание: распределение ответов по категориям. Rows from 3 hold a category in
	/// column 1 and the answers that belong to it in the columns after it.
	/// </summary>
	public class TestItemCategorize : TestItemBase
	{
		private TestItemCategorizeControl control;

		private static char AnswersSeparator = '\n';

		public TestItemCategorize()
		{
			this.Categories = new List<string>();
		}

		public TestItemCategorize(TestItemCategorize oth)
			: base(oth)
		{
			this.Categories = new List<string>(oth.Categories);
		}

		/// <summary>
		/// Category names; an answer's Tag is the 1-based index of its category, 0 for none.
		/// </summary>
		public List<string> Categories { get; private set; }

		#region Реализация TestItemBase

		internal override void AquireString(int row, int column, string data)
		{
			base.AquireString(row, column, data);
			if (row <= 2)
				return;
			if (column == 1)
				this.Categories.Add(data);
			else
				this.Answers.Add(new TestAnswerItem(data) { Tag = row - 2 });
		}

		public override Control ProvideTestView(bool randomize)
		{
			if (control == null)
			{
				control = new TestItemCategorizeControl();
			}
			if (control.TestItem == null || control.Randomize != randomize)
			{
				control.TestItem = null;
				control.Randomize = randomize;
				control.TestItem = this;
			}
			return control;
		}

		internal override void PrepareTest(bool resetChanges)
		{
			Randomize();
			if (resetChanges)
			{
				foreach (var i in this.Answers)
					i.Tag = 0;
			}
		}

		/// <summary>
		/// An equal share of the points for each answer in its etalon category; one cell per
		/// category with the texts of the answers placed in it.
		/// </summary>
		internal override TestItemSerialized SerializeTest(TestItemBase etalon)
		{
			if (!(etalon is TestItemCategorize))
				return null;

			if (etalon.Answers.Count != Answers.Count)
				return null;

			if (etalon.Answers.Count == 0)
				return null;

			TestItemSerialized result = new TestItemSerialized();
			for (int i = 0; i < Categories.Count; i++)
				result.SerializedCells.Add(string.Join(AnswersSeparator.ToString(), GetCategoryAnswers(i + 1).ToArray()));

			double onepoint = etalon.Points / etalon.Answers.Count;
			foreach (TestAnswerItem t in Answers)
			{
				foreach (TestAnswerItem et in etalon.Answers)
				{
					if (((int)t.Tag).Equals(et.Tag) && t.Text.Equals(et.Text))
						result.Points += onepoint;
				}
			}

			return result;
		}

		internal override void DeserializeTest(string[] serializedTest)
		{
			foreach (var t in this.Answers)
				t.Tag = 0;

			if (serializedTest.Length < Categories.Count)
				return;

			for (int i = 0; i < Categories.Count; i++)
			{
				foreach (string text in serializedTest[i].Split(AnswersSeparator))
				{
					TestAnswerItem answer = this.Answers.Find(a => a.Text.Equals(text) && a.Tag.Equals(0));
					if (answer != null)
						answer.Tag = i + 1;
				}
			}
		}

		public override string ToString()
		{
			string result = "";
			for (int i = 0; i < Categories.Count; i++)
			{
				if (result.Length > 0)
					result += Environment.NewLine;
				result += Categories[i] + ": " + string.Join(", ", GetCategoryAnswers(i + 1).ToArray());
			}
			return result;
		}

		public override TestItemBase Clone()
		{
			return new TestItemCategorize(this);
		}
		#endregion Реализация TestItemBase

		private List<string> GetCategoryAnswers(int category)
		{
			List<string> texts = new List<string>();
			foreach (TestAnswerItem answer in this.Answers)
				if (answer.Tag.Equals(category))
					texts.Add(answer.Text);
			return texts;
		}
	}
}
