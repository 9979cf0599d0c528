/*
 * Builds a read-only results grid for one test: a name, a start-time and a total-score column,
 * then one column per reference item, named after its question. An optional frozen reference row
 * comes first, then one row per submitted answer set. ShowColors and ShowEtalon are read only
 * while Initialize runs, so set them before calling it. Each cell keeps the answer item it shows
 * in its Tag, and each row keeps its answer set, so the source objects can be recovered from the
 * grid. Columns and rows are fitted to their content whenever the control's visibility changes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using GTester.Service;
using System.Drawing;
using GTester.Testing;
using GTester.Common;

namespace GTester.Common
{
	public class ShowPointsControl : UserControl
	{
		#region Fields

		/// <summary>
		/// Shared by every instance and applied only when ShowColors is true at the time Initialize
		/// builds the rows.
		/// </summary>
		internal static Color CorrectColor = Color.Green;
		internal static Color IncorrectColor = Color.Red;
		internal static Color PartiallyCorrectColor = Color.YellowGreen;
		internal static Color EtalonColor = Color.LightGreen;
		internal static Color NoMarkColor = Color.LightGray;

		private TestDescriptor testDescriptor;
		private List<TestAnswerDescriptor> testAnswers;

		private IContainer components;
		private DataGridView dg;

		#endregion

		#region Constructors

		public ShowPointsControl()
		{
			InitializeComponent();
		}

		#endregion

		#region Functions

		#region Public

		/// <summary>
		/// Rebuilds the grid from scratch on every call. Answer cells are added by position, so
		/// tad.Tests[i] is shown under, and coloured against, reference item tests[i].
		/// </summary>
		public void Initialize(TestDescriptor testDescriptor, List<TestAnswerDescriptor> testAnswers)
		{
			this.testDescriptor = testDescriptor;
			this.testAnswers = testAnswers;
			dg.Rows.Clear();
			dg.Columns.Clear();
			
			DataGridViewTextBoxColumn column = new DataGridViewTextBoxColumn() { Name = "Ім'я", HeaderText = "Ім'я" };
			dg.Columns.Add(column);
			column = new DataGridViewTextBoxColumn() { Name = "Час складання", HeaderText = "Час складання" };
			dg.Columns.Add(column);
			column = new DataGridViewTextBoxColumn() { Name = "Сумарна Оцінка", HeaderText = "Сумарна Оцінка" };
			dg.Columns.Add(column);
			List<TestItemBase> tests = testDescriptor.EtalonTestItems;
			if (tests != null)
				foreach (TestItemBase ti in tests)
				{
					column = new DataGridViewTextBoxColumn() { Name = ti.Queston, HeaderText = ti.Queston };
					dg.Columns.Add(column);
				}

			DataGridViewRow row = null;
			DataGridViewTextBoxCell cell = null;
			// The reference row is frozen so it stays visible while scrolling. Its total is the
			// sum of the item points, rounded to one decimal.
			if (ShowEtalon && tests != null)
			{
				row = new DataGridViewRow();
				cell = new DataGridViewTextBoxCell() { Value = "Еталон" };
				if (ShowColors)
					cell.Style.BackColor = EtalonColor;
				row.Cells.Add(cell);
				cell = new DataGridViewTextBoxCell() { Value = "" };
				if (ShowColors)
					cell.Style.BackColor = EtalonColor;
				row.Cells.Add(cell);
				cell = new DataGridViewTextBoxCell() { Value = CalculateTotalScore(tests).ToString() };
				if (ShowColors)
					cell.Style.BackColor = EtalonColor;
				row.Cells.Add(cell);
				foreach (TestItemBase ti in tests)
				{
					cell = new DataGridViewTextBoxCell() { Value = ti.Points };
					if (ShowColors)
						cell.Style.BackColor = EtalonColor;
					cell.Style.WrapMode = DataGridViewTriState.True;
					row.Cells.Add(cell);
				}
				row.Frozen = true;
				dg.Rows.Add(row);
			}
			foreach (TestAnswerDescriptor tad in testAnswers)
			{
				row = new DataGridViewRow();

				cell = new DataGridViewTextBoxCell();
				Guid stid = System.Guid.Empty;
				StudentDescriptor studentDescription = null;
				// The username is treated as a student id only when it parses to a non-empty Guid
				// and the service finds a student with that id. Otherwise the raw username is
				// shown.
				if ((stid = GTestHelper.TryParseGuid(tad.Username)) != Guid.Empty && (studentDescription = testDescriptor.service.GetStudentById(stid)) != null)
					cell.Value = studentDescription.StudentName;
				else
					cell.Value = tad.Username;
				row.Cells.Add(cell);
				cell = new DataGridViewTextBoxCell() { Value = tad.StartTime.ToString() };
				row.Cells.Add(cell);
				cell = new DataGridViewTextBoxCell() { Value = RoundPoints(tad.TotalPoints).ToString() };
				row.Cells.Add(cell);
				if (tad.Tests != null)
					for (int i = 0; i < tad.Tests.Count; i++)
					{
						cell = new DataGridViewTextBoxCell() { Value = RoundPoints(tad.Tests[i].Points) };
						cell.Tag = tad.Tests[i];
						cell.Style.WrapMode = DataGridViewTriState.True;
						if (ShowColors)
						{
							// For a reference item worth 2: a reference of 0 gives gray whatever
							// was scored, 2 gives green, 0.5 gives yellow-green, and 0 or less
							// gives red. The comparison uses the unrounded values.
							if (tests[i].Points == 0)
								cell.Style.BackColor = NoMarkColor;
							else if (tad.Tests[i].Points == tests[i].Points)
								cell.Style.BackColor = CorrectColor;
							else if (tad.Tests[i].Points > 0)
								cell.Style.BackColor = PartiallyCorrectColor;
							else
								cell.Style.BackColor = IncorrectColor;
						}
						// An answer that carries a comment shows it as a tooltip, and its cell is
						// marked in bold underline.
						if (!string.IsNullOrEmpty(tad.Tests[i].Comment))
						{
							cell.ToolTipText= tad.Tests[i].Comment;
							cell.Style.Font = new Font(Font, FontStyle.Bold | FontStyle.Underline);
						}
						row.Cells.Add(cell);
					}
				row.Tag = tad;
				dg.Rows.Add(row);
			}
		}

		double CalculateTotalScore(List<TestItemBase> etalonTests)
		{
			double result = 0;
			foreach (TestItemBase tib in etalonTests)
				result += tib.Points;
			return RoundPoints(result);
		}

		/// <summary>
		/// Rounds to one decimal with Math.Round's default midpoint-to-even rule, so 3.14159
		/// becomes 3.1 and 2.25 becomes 2.2.
		/// </summary>
		double RoundPoints(double value)
		{
			return Math.Round(value, 1);
		}

		#endregion

		#endregion

		#region Properties

		public bool ShowColors { get; set; }
		public bool ShowEtalon { get; set; }

		#endregion

		/// <summary>
		/// Content added by Initialize is fitted here, when the control is shown or hidden, not at
		/// the moment it is added.
		/// </summary>
		private void ShowPointsControl_VisibleChanged(object sender, EventArgs e)
		{
			dg.AutoResizeColumns(DataGridViewAutoSizeColumnsMode.AllCells);
			dg.AutoResizeRows(DataGridViewAutoSizeRowsMode.AllCells);
			dg.AutoResizeColumnHeadersHeight();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
				components.Dispose();
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			dg = new DataGridView();
			((ISupportInitialize)dg).BeginInit();
			SuspendLayout();
			dg.AllowUserToAddRows = false;
			dg.AllowUserToDeleteRows = false;
			dg.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
			dg.Dock = DockStyle.Fill;
			dg.Location = new Point(0, 0);
			dg.Name = "dg";
			dg.Size = new Size(329, 232);
			dg.TabIndex = 0;
			AutoScaleDimensions = new SizeF(6F, 13F);
			AutoScaleMode = AutoScaleMode.Font;
			Controls.Add(dg);
			Name = "ShowPointsControl";
			Size = new Size(329, 232);
			VisibleChanged += new EventHandler(ShowPointsControl_VisibleChanged);
			((ISupportInitialize)dg).EndInit();
			ResumeLayout(false);
		}
	}
}
