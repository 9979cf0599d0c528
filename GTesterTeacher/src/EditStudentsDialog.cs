/*
 * A dialog lets a teacher view, add, rename and remove the students of one school, or of a single
 * group when one is given. It works on cloned descriptors, which the caller reads back from
 * Students after OK. The constructor clones and sorts the list, fills the list view, builds one
 * count label per test set and shows how many students may still be added. testIdToStudentsDelta
 * holds the net students added or removed per test set inside this dialog. Each add or remove
 * updates that delta, redraws the list and recomputes the labels, which enable or disable the Add
 * and Save buttons.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using GTester.Service;

namespace GTester.Teacher
{
	public class EditStudentsDialog : Form
	{
		/// <summary>
		/// Horizontal step in pixels between consecutive per-test-set count labels placed by
		/// CacheShowTestSets.
		/// </summary>
		private const int labelsDistance = 25;

		private IContainer components;
		private ListView lvStudents;
		private Button btnCancel;
		private Button btnOk;
		private Button btnAdd;
		private ContextMenuStrip cmsStudent;
		private ToolStripMenuItem miAddStudent;
		private ToolStripSeparator toolStripSeparator1;
		private ToolStripMenuItem miRemoveStudent;
		private ColumnHeader chSchoolCode;
		private ColumnHeader chGroup;
		private ColumnHeader chName;
		private ToolStripMenuItem miEdit;
		private Label lblGroupsLeft;
		private ToolTip ttTestSetName;

		private TestService testService;
		private TeacherDescriptor teacher;

		/// <summary>
		/// Disposing components also disposes the context menu and tooltip, which were created with
		/// that container.
		/// </summary>
		protected override void Dispose (bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent ()
		{
			this.components = new Container();
			this.lvStudents = new ListView();
			this.chSchoolCode = new ColumnHeader();
			this.chGroup = new ColumnHeader();
			this.chName = new ColumnHeader();
			this.cmsStudent = new ContextMenuStrip(this.components);
			this.miAddStudent = new ToolStripMenuItem();
			this.toolStripSeparator1 = new ToolStripSeparator();
			this.miEdit = new ToolStripMenuItem();
			this.miRemoveStudent = new ToolStripMenuItem();
			this.btnCancel = new Button();
			this.btnOk = new Button();
			this.btnAdd = new Button();
			this.lblGroupsLeft = new Label();
			this.ttTestSetName = new ToolTip(this.components);
			this.cmsStudent.SuspendLayout();
			this.SuspendLayout();
			// 
			// lvStudents
			// 
			this.lvStudents.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			this.lvStudents.Columns.AddRange(new ColumnHeader[] { this.chSchoolCode, this.chGroup, this.chName });
			this.lvStudents.ContextMenuStrip = this.cmsStudent;
			this.lvStudents.FullRowSelect = true;
			this.lvStudents.HeaderStyle = ColumnHeaderStyle.Nonclickable;
			this.lvStudents.Location = new Point(12, 12);
			// Single selection matters because the edit and remove handlers read only
			// SelectedItems[0].
			this.lvStudents.MultiSelect = false;
			this.lvStudents.Name = "lvStudents";
			this.lvStudents.ShowGroups = false;
			this.lvStudents.Size = new Size(414, 227);
			this.lvStudents.TabIndex = 0;
			this.lvStudents.UseCompatibleStateImageBehavior = false;
			this.lvStudents.View = View.Details;
			this.lvStudents.MouseDoubleClick += new MouseEventHandler(this.lvStudents_MouseDoubleClick);
			// 
			// chSchoolCode
			// 
			this.chSchoolCode.Text = "Код школи";
			// 
			// chGroup
			// 
			this.chGroup.Text = "Група";
			// 
			// chName
			// 
			this.chName.Text = "Ім'я";
			// 
			// cmsStudent
			// 
			this.cmsStudent.Items.AddRange(new ToolStripItem[] { this.miAddStudent, this.toolStripSeparator1, this.miEdit, this.miRemoveStudent });
			this.cmsStudent.Name = "cmsStudent";
			this.cmsStudent.Size = new Size(158, 76);
			this.cmsStudent.Opening += new CancelEventHandler(this.cmsStudent_Opening);
			this.cmsStudent.Closed += new ToolStripDropDownClosedEventHandler(this.cmsStudent_Closed);
			// 
			// miAddStudent
			// 
			this.miAddStudent.Name = "miAddStudent";
			this.miAddStudent.Size = new Size(157, 22);
			this.miAddStudent.Text = "Додати...";
			this.miAddStudent.Click += new EventHandler(this.miAddStudent_Click);
			// 
			// toolStripSeparator1
			// 
			this.toolStripSeparator1.Name = "toolStripSeparator1";
			this.toolStripSeparator1.Size = new Size(154, 6);
			// 
			// miEdit
			// 
			this.miEdit.Name = "miEdit";
			this.miEdit.Size = new Size(157, 22);
			this.miEdit.Text = "Редагувати...";
			this.miEdit.Click += new EventHandler(this.miEdit_Click);
			// 
			// miRemoveStudent
			// 
			this.miRemoveStudent.Name = "miRemoveStudent";
			// Delete removes the selected student without opening the menu, but only while this
			// item is enabled; cmsStudent_Closed restores that.
			this.miRemoveStudent.ShortcutKeys = Keys.Delete;
			this.miRemoveStudent.Size = new Size(157, 22);
			this.miRemoveStudent.Text = "Вилучити";
			this.miRemoveStudent.Click += new EventHandler(this.miRemoveStudent_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			// Cancel closes the dialog through its DialogResult alone, while btnOk has none, so
			// btnOk_Click sets the result itself.
			this.btnCancel.DialogResult = DialogResult.Cancel;
			this.btnCancel.Location = new Point(351, 260);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new Size(75, 23);
			this.btnCancel.TabIndex = 1;
			this.btnCancel.Text = "Скасувати";
			this.btnCancel.UseVisualStyleBackColor = true;
			// 
			// btnOk
			// 
			this.btnOk.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			this.btnOk.Location = new Point(270, 260);
			this.btnOk.Name = "btnOk";
			this.btnOk.Size = new Size(75, 23);
			this.btnOk.TabIndex = 1;
			this.btnOk.Text = "Зберегти";
			this.btnOk.UseVisualStyleBackColor = true;
			this.btnOk.Click += new EventHandler(this.btnOk_Click);
			// 
			// btnAdd
			// 
			this.btnAdd.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
			this.btnAdd.Location = new Point(12, 260);
			this.btnAdd.Name = "btnAdd";
			this.btnAdd.Size = new Size(75, 23);
			this.btnAdd.TabIndex = 2;
			this.btnAdd.Text = "Додати...";
			this.btnAdd.UseVisualStyleBackColor = true;
			this.btnAdd.Click += new EventHandler(this.btnAdd_Click);
			// 
			// lblGroupsLeft
			// 
			this.lblGroupsLeft.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
			this.lblGroupsLeft.AutoSize = true;
			// CacheShowTestSets places the per-test-set count labels to the right of this label,
			// on the same row.
			this.lblGroupsLeft.Location = new Point(28, 243);
			this.lblGroupsLeft.Name = "lblGroupsLeft";
			this.lblGroupsLeft.Size = new Size(110, 13);
			this.lblGroupsLeft.TabIndex = 3;
			this.lblGroupsLeft.Text = "Можна додати учнів:";
			// 
			// EditStudentsDialog
			// 
			this.AcceptButton = this.btnOk;
			this.AutoScaleDimensions = new SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new Size(438, 295);
			this.Controls.Add(this.btnAdd);
			this.Controls.Add(this.lblGroupsLeft);
			this.Controls.Add(this.btnOk);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.lvStudents);
			this.MinimumSize = new Size(270, 100);
			this.Name = "EditStudentsDialog";
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = "Список учнів";
			this.cmsStudent.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		public EditStudentsDialog (TestService testService, TeacherDescriptor teacher, SchoolDescriptor school, List<StudentDescriptor> students)
		{
			InitializeComponent();
			
			this.testService = testService;
			School = school;
			// The dialog edits clones, so the rename in EditStudent and any list changes touch only
			// these copies. The caller reads the result from Students after OK.
			Students = new List<StudentDescriptor>(students.Count);
			this.teacher = teacher;
			foreach (StudentDescriptor student in students)
			{
				Students.Add(student.Clone());
			}
			// Students are listed in ascending StudentId order; added students are appended after
			// the sorted ones until the dialog reopens.
			Students.Sort(delegate(StudentDescriptor s1, StudentDescriptor s2){ return s1.StudentId.CompareTo(s2.StudentId); });
			
			// CacheShowTestSets must run before ShowAllowedStudentsCount, which indexes the labels
			// it creates in parallel with the dictionary keys.
			ShowStudents();
			CacheShowTestSets();
			ShowAllowedStudentsCount();
		}
		
		/// <summary>
		/// The chained constructor has already built labels for every group of the school; setting
		/// Group and rerunning CacheShowTestSets replaces them with a single label for this group.
		/// </summary>
		public EditStudentsDialog (TestService testService, TeacherDescriptor teacher, SchoolDescriptor school, GroupDescriptor group, List<StudentDescriptor> students)
			: this(testService, teacher, school, students)
		{
			Group = group;
			CacheShowTestSets();
			ShowAllowedStudentsCount();
		}
		
		public List<StudentDescriptor> Students { get; private set; }

		private SchoolDescriptor School { get; set; }

		private GroupDescriptor Group { get; set; }

		/// <summary>
		/// Maps test set id to additions minus removals made in this dialog. Only CacheShowTestSets
		/// creates keys, and the ++ and -- in AddStudent and miRemoveStudent_Click need the key to
		/// exist.
		/// </summary>
		private Dictionary<int, int> testIdToStudentsDelta = new Dictionary<int, int>();
		/// <summary>
		/// Labels are kept in the order the dictionary keys were enumerated;
		/// ShowAllowedStudentsCount pairs label i with key i of the unchanged dictionary.
		/// </summary>
		private List<Label> testSetLabels = new List<Label>();
		
		private void ShowStudents ()
		{
			lvStudents.Items.Clear();
			lvStudents.BeginUpdate();
			try
			{
				ListViewItem lvi;
				foreach (StudentDescriptor student in Students)
				{
					lvi = new ListViewItem(student.SchoolCode);
					lvi.SubItems.Add(student.GroupName);
					lvi.SubItems.Add(student.StudentName);
					// The Tag keeps the descriptor so edit and remove act on the object in
					// Students itself.
					lvi.Tag = student;
					lvStudents.Items.Add(lvi);
				}
				lvStudents.AutoResizeColumns(ColumnHeaderAutoResizeStyle.HeaderSize);
			}
			finally
			{
				lvStudents.EndUpdate();
			}
		}
		
		/// <summary>
		/// Without a fixed Group, the inner dialog offers only those school groups whose test set
		/// still has free places; with a Group, the choice is fixed.
		/// </summary>
		private void AddStudent ()
		{
			using (Common.Dialogs.AddStudentDialog dialog = new Common.Dialogs.AddStudentDialog(testService))
			{
				dialog.SchoolCode = School.SchoolCode;
				if (Group == null)
				{
					List<GroupDescriptor> groups = testService.GetGroupsBySchool(School.SchoolCode);
					List<GroupDescriptor> groupsWithStudentsLeft = new List<GroupDescriptor>();
					// If the service returns no group list, Add is disabled and no dialog is
					// shown.
					if (groups == null)
					{
						btnAdd.Enabled = false;
						return;
					}
					foreach (GroupDescriptor desc in groups)
					{
						// For example, an allowance of 10 with 8 stored students and 2 added here
						// leaves 0, so that group is not offered.
						if (GetStudentsLeft(desc.TestSetId) > 0)
						{
							groupsWithStudentsLeft.Add(desc);
						}
					}
					dialog.Groups = groupsWithStudentsLeft;
				}
				else
				{
					dialog.Group = Group;
				}
				if (dialog.ShowDialog() == DialogResult.OK)
				{
					StudentDescriptor student = StudentDescriptor.CreateNewStudent(dialog.Group, dialog.StudentName);
					Students.Add(student);
					// The count is charged to the test set of the group picked in the inner
					// dialog.
					testIdToStudentsDelta[dialog.Group.TestSetId]++;
					ShowStudents();
					ShowAllowedStudentsCount();
				}
			}
		}
		
		/// <summary>
		/// Only the name is changed: the group chosen in the inner dialog is ignored, so the deltas
		/// stay the same and no recount is needed.
		/// </summary>
		private void EditStudent ()
		{
			if (lvStudents.SelectedItems.Count == 0)
			{
				return;
			}
			StudentDescriptor student = lvStudents.SelectedItems[0].Tag as StudentDescriptor;
			using (Common.Dialogs.AddStudentDialog dialog = new GTester.Common.Dialogs.AddStudentDialog(testService))
			{
				dialog.SchoolCode = student.SchoolCode;
				dialog.Group = student.Group;
				dialog.StudentName = student.StudentName;
				if (dialog.ShowDialog() == DialogResult.OK)
				{
					student.StudentName = dialog.StudentName;
					ShowStudents();
				}
			}
		}
		
		/// <summary>
		/// Each label shows the places left for its test set, green above zero and red at zero or
		/// below. A negative value disables Save, and Add stays enabled only while the positive
		/// values sum above zero. For example, with 3 and -1 left, Save is disabled and Add is
		/// enabled. With no test sets, Add is disabled and Save enabled.
		/// </summary>
		private void ShowAllowedStudentsCount ()
		{
			btnOk.Enabled = true;
			// Keys are copied to a list so they can be indexed alongside testSetLabels.
			List<int> testIds = new List<int>(testIdToStudentsDelta.Keys);

			int totalLeft = 0;
			for (int i = 0; i < testIdToStudentsDelta.Keys.Count; i++)
			{
				int testId = testIds[i];
				int groupStudentsLeft = GetStudentsLeft(testId);
				Label label = testSetLabels[i];
				label.Text = groupStudentsLeft.ToString();
				label.ForeColor = groupStudentsLeft > 0 ? Color.Green : Color.Red;
				if (groupStudentsLeft < 0)
				{
					btnOk.Enabled = false;
				}
				totalLeft += groupStudentsLeft > 0 ? groupStudentsLeft : 0;
			}
			btnAdd.Enabled = totalLeft > 0;
		}
		
		/// <summary>
		/// Allowance minus stored students minus this dialog's delta. For example, 20 − 15 − 3
		/// gives 2. Removing a stored student makes the delta −1, which frees a place.
		/// </summary>
		private int GetStudentsLeft (int testSetId)
		{
			return teacher.GetAllowedStudentsCount(testSetId) // students allowed by credit
				- GetStudentsForTestId(testSetId) // students added previously
				- testIdToStudentsDelta[testSetId]; // students added within this dialog
		}
		
		/// <summary>
		/// The service is queried on every call, so each refresh costs one query per test set.
		/// </summary>
		private int GetStudentsForTestId (int testId)
		{
			return testService.GetStudentsByTeacherIdAndTestSetCode(teacher.Id, testId).Count;
		}
		
		/// <summary>
		/// Resets every delta to zero, which discards pending counts, then rebuilds the labels.
		/// With no groups it returns early with an empty dictionary, so ShowAllowedStudentsCount
		/// loops zero times.
		/// </summary>
		private void CacheShowTestSets ()
		{
			testIdToStudentsDelta.Clear();
			if (Group != null)
			{
				testIdToStudentsDelta[Group.TestSetId] = 0;
			}
			else
			{
				List<GroupDescriptor> groups = testService.GetGroupsBySchool(School.SchoolCode);
				if (groups == null || groups.Count == 0)
				{
					return;
				}
				foreach (GroupDescriptor desc in groups)
				{
					testIdToStudentsDelta[desc.TestSetId] = 0;
				}
			}

			// Earlier labels are removed so that the second call from the group constructor
			// replaces them instead of stacking new ones on top.
			if (testSetLabels.Count > 0)
			{
				foreach (Label label in testSetLabels)
				{
					this.Controls.Remove(label);
				}
			}
			testSetLabels.Clear();
			
			// Labels start one pixel right of lblGroupsLeft and step by labelsDistance; for three
			// test sets the x positions are x, x+25 and x+50.
			int labelXPos = lblGroupsLeft.Right + 1;
			foreach (int testId in testIdToStudentsDelta.Keys)
			{
				Label label = new Label();
				label.Text = "0";
				label.Location = new Point(labelXPos, lblGroupsLeft.Location.Y);
				label.BorderStyle = BorderStyle.FixedSingle;
				label.AutoSize = true;
				// Sharing the anchor keeps the labels on the same row as lblGroupsLeft when the
				// form is resized.
				label.Anchor = lblGroupsLeft.Anchor;
				// The tooltip shows the test set name only when the service returns the set.
				TestSetDescriptor ts = testService.GetTestSetById(testId);
				if (ts != null)
					ttTestSetName.SetToolTip(label, ts.Name);
				testSetLabels.Add(label);
				this.Controls.Add(label);
				labelXPos += labelsDistance;
			}
		}
		
		/// <summary>
		/// Edit and Remove are offered only when a row is selected.
		/// </summary>
		private void cmsStudent_Opening (object sender, CancelEventArgs e)
		{
			miRemoveStudent.Enabled = lvStudents.SelectedItems.Count > 0;
			miEdit.Enabled = lvStudents.SelectedItems.Count > 0;
		}
		
		private void cmsStudent_Closed (object sender, ToolStripDropDownClosedEventArgs e)
		{
			// The Delete shortcut works only through an enabled item; its handler checks the
			// selection itself.
			miRemoveStudent.Enabled = true;
		}
		
		/// <summary>
		/// Students holds the edited clones once OK is returned.
		/// </summary>
		private void btnOk_Click (object sender, EventArgs e)
		{
			DialogResult = DialogResult.OK;
			Close();
		}
		
		private void btnAdd_Click (object sender, EventArgs e)
		{
			AddStudent();
		}
		
		/// <summary>
		/// Removing a stored student lowers the delta below zero, which frees a place; removing one
		/// added in this dialog cancels its earlier increment.
		/// </summary>
		private void miRemoveStudent_Click (object sender, EventArgs e)
		{
			if (lvStudents.SelectedItems.Count == 0)
			{
				return;
			}
			StudentDescriptor student = lvStudents.SelectedItems[0].Tag as StudentDescriptor;
			Students.Remove(student);
			testIdToStudentsDelta[student.Group.TestSetId]--;
			ShowStudents();
			ShowAllowedStudentsCount();
		}
		
		private void miAddStudent_Click (object sender, EventArgs e)
		{
			AddStudent();
		}
		
		private void miEdit_Click (object sender, EventArgs e)
		{
			EditStudent();
		}
		
		/// <summary>
		/// With no selected row, EditStudent returns without doing anything.
		/// </summary>
		private void lvStudents_MouseDoubleClick (object sender, MouseEventArgs e)
		{
			EditStudent();
		}
		
	}
}
