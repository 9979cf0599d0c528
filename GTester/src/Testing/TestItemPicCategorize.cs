namespace GTester.Testing
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Windows.Forms;
	using System.Drawing;

	/// <summary>
	/// Тестовое задание: Задания на выбор соответствия
	/// </summary>
	public class TestItemPicCategorize : TestItemBase
	{
		private TestItemPicCategorizeControl control;


		public TestItemPicCategorize()
		{
			this.PictureAddress = "";
			this.AnswerCellDescriptors = new List<PicCategorizeAnswerDescriptor>();
		}
		public TestItemPicCategorize(TestItemPicCategorize oth)
			: base(oth)
		{
			this.PictureAddress = oth.PictureAddress;
			this.AnswerCellDescriptors = new List<PicCategorizeAnswerDescriptor>();
			foreach (var d in oth.AnswerCellDescriptors)
			{
				AnswerCellDescriptors.Add(new PicCategorizeAnswerDescriptor(d));
			}
		}

		/// <summary>
		/// Путь до файла изображения
		/// </summary>
		public string PictureAddress { get; private set; }

		/// <summary>
		/// "10;20", "10,20" and "10 20" all parse to x=10, y=20.
		/// </summary>
		static string[] INTSEPARATORS = new string[] { ";", ",", " " };

		internal List<PicCategorizeAnswerDescriptor> AnswerCellDescriptors { get; private set; }
		#region Логика варианта задания

		/// <summary>
		/// Anything other than exactly two parts gives (0,0). A part that does not parse gives 0
		/// for that coordinate.
		/// </summary>
		private void ParseInts(string data, out int x, out int y)
		{
			x = 0;
			y = 0;

			var parts = data.Split(INTSEPARATORS, StringSplitOptions.RemoveEmptyEntries);
			if (parts.Length != 2)
				return;
			int.TryParse(parts[0], out x);
			int.TryParse(parts[1], out y);
		}

		/// <summary>
		/// Map test items to cell descriptors.
		/// </summary>
		/// <param name="Answers">The ordered by tag ID test items.</param>
		/// <returns>
		/// The test item texts, specified by cell descriptors. If cell snot specified then
		/// empty string is taken.
		/// </returns>
		private string[] GetSpecifiedAnswers(List<TestAnswerItem> Answers)
		{
			// Merge walk. It needs Answers sorted by Tag and descriptors in ascending ID order.
			// Example: cell IDs 1,2,3 and answer tags 0,2,2 give ["", text of the first tag-2
			// answer, ""]. Tag 0 means an answer placed in no cell, and it never matches.
			string[] result = new string[AnswerCellDescriptors.Count];

			int i = 0;
			int j = 0;
			while (j < AnswerCellDescriptors.Count)
			{
				// Tag must hold a boxed int, or the cast throws.
				while (i < Answers.Count && (int)Answers[i].Tag < AnswerCellDescriptors[j].ID)
					i++;
				if (i >= Answers.Count || (int)Answers[i].Tag > AnswerCellDescriptors[j].ID)
				{	//Cell was not specified
					result[j] = "";
				}
				else if ((int)Answers[i].Tag == AnswerCellDescriptors[j].ID)
				{	//Cell was specified
					result[j] = Answers[i].Text;
				}
				j++;
			}

			return result;
		}

		/// <summary>
		/// Sort answers by tag, which combines ids of 
		/// pic categorize grid cells and test items.
		/// </summary>
		/// <param name="answers">Answers collection to sort.</param>
		private void SortAnswers(List<TestAnswerItem> answers)
		{
			answers.Sort((item1, item2) =>
				{
					return ((int)item1.Tag).CompareTo((int)item2.Tag);
				});
		}

		/// <summary>
		/// Get answer item with specified name.
		/// </summary>
		/// <param name="text">Test item name.</param>
		/// <returns>Test answer item.</returns>
		private TestAnswerItem GetTestItemWithName(string text)
		{
			foreach (var t in this.Answers)
				if (t.Text.Equals(text))
					return t;
			return null;
		}
		#endregion

		#region Реализация TestItemBase
		/// <summary>
		/// См. реализацию в <see cref="TestItemBase"/>
		/// </summary>
		public override System.Windows.Forms.Control ProvideTestView(bool randomize)
		{
			if (control == null)
			{
				control = new TestItemPicCategorizeControl();
			}
			// The control is rebound only when it has no item yet or the randomize setting
			// changed. TestItem is cleared first so the new Randomize is in place when the item is
			// bound again.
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
			Randomize();
			// A Tag of 0 puts the answer in no cell. Cell IDs start at 1 because they come from
			// rows 3 and up.
			if (resetChanges)
			{
				foreach (var i in this.Answers)
					i.Tag = 0;
			}
		}

		/// <summary>
		/// См. реализацию в <see cref="TestItemBase"/>
		/// </summary>
		internal override TestItemSerialized SerializeTest(TestItemBase etalon)
		{
			if (!(etalon is TestItemPicCategorize))
				return null;

			if (etalon.Answers.Count != Answers.Count)
				return null;

			// Besides rejecting an empty reference, this keeps the per-answer point share from
			// dividing by zero.
			if (etalon.Answers.Count == 0)
				return null;

			TestItemSerialized result = new TestItemSerialized();

			// This sorts this.Answers in place, so their order changes. GetSpecifiedAnswers
			// depends on the sorted order.
			SortAnswers(Answers);

			// Example: 4 points over 4 answers gives 1 point per answer.
			double onepoint = etalon.Points / etalon.Answers.Count;
			var answers = GetSpecifiedAnswers(Answers);

			//Serialize texts for descriptors
			for (int i = 0; i < AnswerCellDescriptors.Count; i++)
				result.SerializedCells.Add(answers[i]);

			//Calculate right answers
			foreach (TestAnswerItem t in Answers)
			{
				foreach (TestAnswerItem et in etalon.Answers)
				{
					// Scores when the answer is in the same cell as a reference answer with the
					// same text. et.Tag is compared as an object, so it must also be a boxed int.
					if (((int)t.Tag).Equals(et.Tag) && t.Text.Equals(et.Text))
						result.Points += onepoint;
				}
			}

			return result;
		}

		/// <summary>
		/// См. реализацию в <see cref="TestItemBase"/>
		/// </summary>
		internal override void DeserializeTest(string[] serializedTest)
		{
			foreach (var t in this.Answers)
				t.Tag = 0;

			// Every answer has already been reset to no cell, so a stored record that is too short
			// leaves everything unplaced.
			if (serializedTest.Length < AnswerCellDescriptors.Count)
				return;

			for (int i = 0; i < AnswerCellDescriptors.Count; i++)
			{
				if (!string.IsNullOrEmpty(serializedTest[i]))
				{
					// Looked up by text, so when two answers share a text, only the first is
					// placed.
					var ti = GetTestItemWithName(serializedTest[i]);
					if (ti != null)
					{	//Set cell ID to answer
						ti.Tag = AnswerCellDescriptors[i].ID;
					}
				}
			}
		}

		/// <summary>
		/// См. реализацию в <see cref="TestItemBase"/>
		/// </summary>
		internal override void AquireString(int row, int column, string data)
		{
			base.AquireString(row, column, data);

			if (row == 2 && column == 1)
			{ //Picture
				// Row 2 holds the picture. Each row from 3 up defines cell ID row-2, so row 3 is
				// cell 1.
				this.PictureAddress = data;
			}
			else if (row > 2 && column == 1)
			{//Cell location
				PicCategorizeAnswerDescriptor desc = new PicCategorizeAnswerDescriptor(row - 2);
				int x, y;
				ParseInts(data, out x, out y);
				desc.Location = new Point(x, y);
				AnswerCellDescriptors.Add(desc);
			}
			else if (row > 2 && column == 2)
			{//Cell size
				if (AnswerCellDescriptors.Count == 0)
					return;

				int xs, ys;
				ParseInts(data, out xs, out ys);
				// The size applies to the cell added last, so a row's location must be read before
				// its size.
				AnswerCellDescriptors[AnswerCellDescriptors.Count - 1].Size = new System.Drawing.Size(xs, ys);
			}
			else if (row > 2 && column == 3)
			{ //Answers
				var answer = new TestAnswerItem(data);
				// In the reference, each answer starts in the cell of its own row.
				answer.Tag = row - 2; //Cell ID corresponds the cell descriptor ID
				this.Answers.Add(answer);
			}
		}

		/// <summary>
		/// См. реализацию в <see cref="TestItemBase"/>
		/// </summary>
		public override TestItemBase Clone()
		{
			return new TestItemPicCategorize(this);
		}

		/// <summary>
		/// См. реализацию в <see cref="TestItemBase"/>
		/// </summary>
		public override string ToString()
		{
			// The sort works on a copy, so ToString leaves the order of Answers unchanged.
			var list = new List<TestAnswerItem>(this.Answers);
			SortAnswers(list);
			string[] answ = GetSpecifiedAnswers(list);

			string result = "";

			for (int i = 0; i < answ.Length; i++)
			{
				if (result.Length > 0)
				{
					result += Environment.NewLine;
				}
				result += answ[i];
			}

			return result;
		}
		#endregion Реализация TestItemBase

		internal class PicCategorizeAnswerDescriptor
		{
			public PicCategorizeAnswerDescriptor(int Id)
			{
				ID = Id;
				Location = System.Drawing.Point.Empty;
				Size = System.Drawing.Size.Empty;
			}
			public PicCategorizeAnswerDescriptor(int Id, System.Drawing.Point location, System.Drawing.Size size)
				: this(Id)
			{
				Location = location;
				Size = size;
			}

			public PicCategorizeAnswerDescriptor(PicCategorizeAnswerDescriptor oth)
			{
				ID = oth.ID;
				Location = oth.Location;
				Size = oth.Size;
			}

			public int ID { get; private set; }
			public System.Drawing.Point Location { get; internal set; }
			public System.Drawing.Size Size { get; internal set; }
		}
	}
}
