/*
 * Grid of a test's answers. Initialize rebuilds the columns (name, start time, an optional total,
 * then one per etalon item) and the rows: an optional frozen etalon row first, then one row per
 * answer. The Show* and DataColumnWidth settings are read only while building, so they must be set
 * before Initialize. Each answer cell carries its item in Tag, and each row carries its
 * TestAnswerDescriptor. When comments are allowed, right-clicking such a cell opens a menu; its
 * save item writes the comment through the row's answer and restyles the cell.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using GTester.Service;
using GTester.Testing;

namespace GTester.Common
{
	/// <summary>
	/// The students' answers to a test: a row per answer, a column per item showing the answer
	/// given, with the etalon row, the points, colours and the teacher's comments.
	/// </summary>
	public class ShowResultsControl : UserControl
	{
		#region Fields

		private TestDescriptor testDescriptor;

		private IContainer components;
		private DataGridView dg;
		private ContextMenuStrip cmsComment;
		private ToolStripTextBox tbComment;
		private ToolStripMenuItem miSaveComment;
		private DataGridViewCell commentCell;

		#endregion

		#region Constructors

		public ShowResultsControl()
		{
			InitializeComponent();
		}

		#endregion

		#region Public

		public void Initialize(TestDescriptor testDescriptor, List<TestAnswerDescriptor> testAnswers)
		{
			this.testDescriptor = testDescriptor;
			dg.Rows.Clear();
			dg.Columns.Clear();

			dg.Columns.Add(new DataGridViewTextBoxColumn() { Name = "Ім'я", HeaderText = "Ім'я" });
			dg.Columns.Add(new DataGridViewTextBoxColumn() { Name = "Час складання", HeaderText = "Час складання" });
			if (ShowMarks)
				dg.Columns.Add(new DataGridViewTextBoxColumn() { Name = "Сумарна Оцінка", HeaderText = "Сумарна Оцінка" });
			// Null etalon items count as an empty list, which leaves only the fixed columns.
			List<TestItemBase> tests = testDescriptor.EtalonTestItems;
			if (tests == null)
				tests = new List<TestItemBase>();
			foreach (TestItemBase ti in tests)
			{
				DataGridViewTextBoxColumn column = new DataGridViewTextBoxColumn() { Name = ti.Queston, HeaderText = ti.Queston };
				column.DefaultCellStyle.WrapMode = DataGridViewTriState.True;
				if (DataColumnWidth > 0)
					column.Width = DataColumnWidth;
				dg.Columns.Add(column);
			}

			DataGridViewRow row;
			if (ShowEtalon)
			{
				row = new DataGridViewRow();
				Color etalonColor = ShowColors ? ShowPointsControl.EtalonColor : Color.Empty;
				// The etalon total is the sum of the item points, rounded to one decimal; items of
				// 1, 2 and 0.5 show 3.5.
				double total = 0;
				foreach (TestItemBase ti in tests)
					total += ti.Points;
				AddCell(row, "Еталон", etalonColor);
				AddCell(row, "", etalonColor);
				if (ShowMarks)
					AddCell(row, Math.Round(total, 1).ToString(), etalonColor);
				foreach (TestItemBase ti in tests)
					AddCell(row, GetItemText(ti), etalonColor);
				// Frozen keeps the etalon row visible while the answer rows scroll.
				row.Frozen = true;
				dg.Rows.Add(row);
			}
			foreach (TestAnswerDescriptor tad in testAnswers)
			{
				row = new DataGridViewRow();
				Guid stid;
				StudentDescriptor student = null;
				// A username that parses as a GUID is looked up as a student so the name can be
				// shown. If it does not parse, or no student matches, the raw username is shown.
				if ((stid = GTestHelper.TryParseGuid(tad.Username)) != Guid.Empty)
					student = testDescriptor.service.GetStudentById(stid);
				AddCell(row, student != null ? student.StudentName : tad.Username, Color.Empty);
				AddCell(row, tad.StartTime.ToString(), Color.Empty);
				if (ShowMarks)
					AddCell(row, Math.Round(tad.TotalPoints, 1).ToString(), Color.Empty);
				if (tad.Tests != null)
					for (int i = 0; i < tad.Tests.Count && i < tests.Count; i++)
					{
						// The colour compares this item's points with those of the etalon item at
						// the same index.
						DataGridViewCell cell = AddCell(row, GetItemText(tad.Tests[i]), ShowColors ? GetPointsColor(tad.Tests[i].Points, tests[i].Points) : Color.Empty);
						// This Tag marks the cell as commentable. Name, time, total and etalon
						// cells have no Tag, so right-clicks on them are ignored.
						cell.Tag = tad.Tests[i];
						ShowComment(cell);
					}
				row.Tag = tad;
				dg.Rows.Add(row);
			}
		}

		#endregion

		#region Private

		private string GetItemText(TestItemBase item)
		{
			if (!ShowMarks)
				return item.ToString();
			return item.ToString() + Environment.NewLine + "(" + Math.Round(item.Points, 1) + ")";
		}

		/// <summary>
		/// The checks run in order. An etalon item worth 0 always gets the no-mark colour. Then an
		/// exact match is correct, any positive points are partial, and anything else is incorrect;
		/// 1 of 2 points, for example, is partial.
		/// </summary>
		private static Color GetPointsColor(double points, double etalonPoints)
		{
			if (etalonPoints == 0)
				return ShowPointsControl.NoMarkColor;
			if (points == etalonPoints)
				return ShowPointsControl.CorrectColor;
			if (points > 0)
				return ShowPointsControl.PartiallyCorrectColor;
			return ShowPointsControl.IncorrectColor;
		}

		private static DataGridViewCell AddCell(DataGridViewRow row, string value, Color color)
		{
			DataGridViewTextBoxCell cell = new DataGridViewTextBoxCell() { Value = value };
			// Color.Empty leaves the grid's default background.
			if (color != Color.Empty)
				cell.Style.BackColor = color;
			row.Cells.Add(cell);
			return cell;
		}

		private void ShowComment(DataGridViewCell cell)
		{
			string comment = (cell.Tag as TestItemBase).Comment;
			cell.ToolTipText = comment;
			if (!string.IsNullOrEmpty(comment))
				cell.Style.Font = new Font(Font, FontStyle.Bold | FontStyle.Underline);
		}

		private void dg_CellMouseDown(object sender, DataGridViewCellMouseEventArgs e)
		{
			if (!AllowAddComments || e.Button != MouseButtons.Right || e.RowIndex < 0 || e.ColumnIndex < 0)
				return;
			DataGridViewCell cell = dg.Rows[e.RowIndex].Cells[e.ColumnIndex];
			if (!(cell.Tag is TestItemBase))
				return;
			// The cell is remembered for the save handler, because the menu item's click carries
			// no cell.
			commentCell = cell;
			tbComment.Text = (cell.Tag as TestItemBase).Comment;
			cmsComment.Show(Cursor.Position);
		}

		private void miSaveComment_Click(object sender, EventArgs e)
		{
			if (commentCell == null)
				return;
			// The row Tag is the answer set in Initialize, and the item comes from the cell Tag.
			TestAnswerDescriptor answer = commentCell.OwningRow.Tag as TestAnswerDescriptor;
			try
			{
				answer.AddComment(commentCell.Tag as TestItemBase, tbComment.Text);
				ShowComment(commentCell);
			}
			catch
			{
				// If AddComment throws, this message is shown and the cell's tooltip and font are
				// left unchanged.
				MessageBox.Show("Не вдалося зберегти коментар.", "Помилка", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		#endregion

		#region Properties

		/// <summary>
		/// These are read while building, except AllowAddComments, which is checked on each
		/// right-click; changing the others needs another Initialize call.
		/// </summary>
		public bool AllowAddComments { get; set; }
		public int DataColumnWidth { get; set; }
		public bool ShowColors { get; set; }
		public bool ShowEtalon { get; set; }
		public bool ShowMarks { get; set; }

		#endregion

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
				// under Mono the menu does not dispose its text box, whose finalizer then fails at exit
				tbComment.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			components = new Container();
			dg = new DataGridView();
			cmsComment = new ContextMenuStrip(components);
			tbComment = new ToolStripTextBox();
			miSaveComment = new ToolStripMenuItem();
			((ISupportInitialize)dg).BeginInit();
			cmsComment.SuspendLayout();
			SuspendLayout();
			dg.AllowUserToAddRows = false;
			dg.AllowUserToDeleteRows = false;
			dg.AutoSizeRowsMode = DataGridViewAutoSizeRowsMode.AllCells;
			dg.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
			dg.Dock = DockStyle.Fill;
			dg.Location = new Point(0, 0);
			dg.Name = "dg";
			dg.ReadOnly = true;
			dg.Size = new Size(329, 232);
			dg.TabIndex = 0;
			dg.CellMouseDown += new DataGridViewCellMouseEventHandler(dg_CellMouseDown);
			cmsComment.Items.AddRange(new ToolStripItem[] { tbComment, miSaveComment });
			cmsComment.Name = "cmsComment";
			cmsComment.Size = new Size(211, 51);
			tbComment.Name = "tbComment";
			tbComment.Size = new Size(150, 21);
			tbComment.ToolTipText = "Коментар";
			miSaveComment.Name = "miSaveComment";
			miSaveComment.Size = new Size(210, 22);
			miSaveComment.Text = "Зберегти коментар";
			miSaveComment.Click += new EventHandler(miSaveComment_Click);
			AutoScaleDimensions = new SizeF(6F, 13F);
			AutoScaleMode = AutoScaleMode.Font;
			Controls.Add(dg);
			Name = "ShowResultsControl";
			Size = new Size(329, 232);
			((ISupportInitialize)dg).EndInit();
			cmsComment.ResumeLayout(false);
			ResumeLayout(false);
		}
	}
}
