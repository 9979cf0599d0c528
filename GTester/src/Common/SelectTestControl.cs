/*
 * Lists the tests of a group's test set in a single-select details view and raises
 * SelectedTestChanged whenever the selection moves. Initialize must be called with a service and a
 * group before the list has any rows. It fetches the tests by the group's set id, refreshes each
 * test's register information, and keeps only tests the group may pass or view marks for. Each
 * row's Tag holds that test's TestRegisterInformation, which SelectedTestInformation hands back to
 * the caller.
 */
namespace GTester.Common
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Drawing;
	using System.Windows.Forms;
	using GTester.Service;

	public class SelectTestControl : UserControl
	{
		private IContainer components;
		private ListView lvTests;
		private ColumnHeader chName;
		private ColumnHeader chStatus;
		private ColumnHeader chDeadline;
		private TestService testService;
		private GroupDescriptor group;

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code

		private void InitializeComponent()
		{
			this.lvTests = new System.Windows.Forms.ListView();
			this.chName = new System.Windows.Forms.ColumnHeader();
			this.chStatus = new System.Windows.Forms.ColumnHeader();
			this.chDeadline = new System.Windows.Forms.ColumnHeader();
			this.SuspendLayout();
			// 
			// lvTests
			// 
			this.lvTests.Columns.AddRange(new ColumnHeader[] {
            this.chName,
            this.chStatus,
            this.chDeadline});
			this.lvTests.Dock = System.Windows.Forms.DockStyle.Fill;
			this.lvTests.FullRowSelect = true;
			this.lvTests.HideSelection = false;
			this.lvTests.Location = new System.Drawing.Point(0, 0);
			this.lvTests.MultiSelect = false;
			this.lvTests.Name = "lvTests";
			this.lvTests.Size = new System.Drawing.Size(233, 193);
			this.lvTests.TabIndex = 0;
			this.lvTests.UseCompatibleStateImageBehavior = false;
			this.lvTests.View = System.Windows.Forms.View.Details;
			this.lvTests.SelectedIndexChanged += new System.EventHandler(this.lvTests_SelectedIndexChanged);
			// 
			// chName
			// 
			this.chName.Text = "Назва";
			// 
			// chStatus
			// 
			this.chStatus.Text = "Статус";
			// 
			// chDeadline
			// 
			this.chDeadline.Text = "До";
			// 
			// SelectTestControl
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.lvTests);
			this.Name = "SelectTestControl";
			this.Size = new System.Drawing.Size(233, 193);
			this.ResumeLayout(false);
		}

		#endregion

		public SelectTestControl()
		{
			InitializeComponent();
		}

		public void Initialize(TestService service, GroupDescriptor group)
		{
			this.testService = service;
			this.group = group;
			// The fetch runs before the try block, so a failure here leaves the list untouched
			// rather than half-updated.
			List<TestDescriptor> tests = testService.GetTestsBySetId(this.group.TestSetId);

			try
			{
				lvTests.BeginUpdate();
				lvTests.Items.Clear();
				// For a null or empty result the list stays cleared and the columns keep their
				// sizes.
				if ((tests != null) && (tests.Count > 0))
				{
					foreach (var t in tests)
					{
						t.UpdateRegisterInformation();
						TestRegisterInformation testInfo = t.GetTestInformationForGroup(group);
						if (TestInfoIsValid(testInfo))
						{
							string status = "";
							string deadline = "";
							if (testInfo.CanViewMarks)
							{
								status = "Перегляд результатів";
								deadline = testInfo.MarksViewDeadline.ToString();
							}
							// This check runs second, so when both flags are set the pass-test
							// status and TestFinish deadline replace the marks-view ones.
							if (testInfo.CanPassTest)
							{
								status = "Пройти тестування";
								deadline = testInfo.TestFinish.ToString();
							}

							ListViewItem lvi = new ListViewItem(t.Name);
							lvi.SubItems.Add(new ListViewItem.ListViewSubItem(lvi, status));
							lvi.SubItems.Add(new ListViewItem.ListViewSubItem(lvi, deadline));
							lvi.Tag = testInfo;
							lvTests.Items.Add(lvi);
						}
					}
					lvTests.AutoResizeColumns(ColumnHeaderAutoResizeStyle.HeaderSize);
				}
			}
			finally
			{
				// EndUpdate sits in finally so the list resumes painting even if a test throws
				// while its row is being built.
				lvTests.EndUpdate();
			}
		}

		private bool TestInfoIsValid(TestRegisterInformation testInfo)
		{
			return (testInfo != null) && (testInfo.CanViewMarks || testInfo.CanPassTest);
		}

		public event EventHandler SelectedTestChanged;

		protected void OnSelectedTestChanged()
		{
			// The handler is copied to a local first, so an unsubscribe between the null check and
			// the call cannot null it.
			var handler = SelectedTestChanged;
			if (handler != null)
				handler(this, EventArgs.Empty);
		}

		public TestRegisterInformation SelectedTestInformation
		{
			get
			{
				// With MultiSelect off there is at most one selected row; with no selection this
				// returns null.
				return (lvTests.SelectedItems.Count > 0) ? (lvTests.SelectedItems[0].Tag as TestRegisterInformation) : null;
			}
		}

		private void lvTests_SelectedIndexChanged(object sender, EventArgs e)
		{
			OnSelectedTestChanged();
		}
	}
}
