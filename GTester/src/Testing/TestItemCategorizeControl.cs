/*
 * Shows a categorization item as drag-and-drop. Each category is a panel stacked in the split
 * container's left side, and each answer is a label that starts in the right side unless its Tag
 * already names a category. Dragging a label onto a category panel stores that category's 1-based
 * position in the answer's Tag, which is how the choice is kept; 0 or null means uncategorized.
 * The drag state fields are shared by the three mouse handlers: MouseDown records the label,
 * MouseMove lifts it onto this control once it moves, and MouseUp drops it through GetPanelAtPoint
 * and AcceptAnswerItem before ClearDragging resets everything.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Security;
using System.Security.Permissions;
namespace GTester.Testing
{
    public partial class TestItemCategorizeControl : UserControl
    {
        private TestItemCategorize testItem;

        /// <summary>
        /// Each category panel's labels in layout order; PlaceLabels flows them by this list, and
        /// only answers placed into a category appear here, never those in the answer panel.
        /// </summary>
        private Dictionary<Control, List<Label>> groupsToAnswers = new Dictionary<Control, List<Label>>();
        private bool isMouseDownOnAnswer;

        /// <summary>
        /// Where the dragged label sat in its original parent, so ClearDragging can put it back
        /// when a drag is not accepted.
        /// </summary>
        private Point startDragPosition = Point.Empty;
        /// <summary>
        /// The pointer's grab offset inside the label, taken on MouseDown; MouseMove measures
        /// deltas from it.
        /// </summary>
        private Point curDragPosition = Point.Empty;
        /// <summary>
        /// True once the label has been lifted out of its parent; AcceptAnswerItem clears it so
        /// that ClearDragging does not move an accepted label back.
        /// </summary>
        private bool weMoved;
        private Label curDraggedLabel;
        private Panel curDraggedLabelsParentPanel;

        public TestItemCategorizeControl()
        {
            InitializeComponent();
        }

        public TestItemCategorizeControl(TestItemCategorize testItem)
            : this()
        {
            TestItem = testItem;
        }

        public TestItemCategorize TestItem
        {
            get { return testItem; }
            set
            {
                // Setting the same item does nothing, so a caller that wants the item prepared
                // again sets null first, as TestItemInput.ProvideTestView does.
                if (testItem == value)
                    return;

                testItem = value;
                UpdateTest();
            }
        }

        public bool Randomize { get; set; }

        private void UpdateTest()
        {
            lblPoints.Text = "";
            lblQuestion.Text = "";
            // ShowTask attaches the handler again for the new item; with no item it must not run.
            splitContainer1.Panel1.Resize -= new EventHandler(categoryPanel_Resize);

            if (testItem == null)
                return;

            // Randomize is passed to the item before its question, points and categories are read.
            testItem.PrepareTest(Randomize);

            lblQuestion.Text = testItem.Queston;
            lblPoints.Text = testItem.GetFormattedPointsString();

            ShowTask();
        }

        private void ShowTask()
        {
            Panel packagePanel = splitContainer1.Panel1;
            Panel answerPanel = splitContainer1.Panel2;

            // The old panels and labels are disposed and forgotten, so rebuilding leaks nothing.
            Control[] removed = new Control[packagePanel.Controls.Count + answerPanel.Controls.Count];
            packagePanel.Controls.CopyTo(removed, 0);
            answerPanel.Controls.CopyTo(removed, packagePanel.Controls.Count);
            groupsToAnswers.Clear();
            packagePanel.Controls.Clear();
            answerPanel.Controls.Clear();
            foreach (Control control in removed)
                control.Dispose();

            if (testItem.Categories.Count == 0)
                return;

            if (testItem.Answers.Count == 0)
                return;

            // Panels split the left side evenly by integer division; for a height of 140 and 3
            // categories each is 46 high, placed at 1, 47 and 93.
            int currentPosition = 1;
            int numberOfCategories = testItem.Categories.Count;
            int height = packagePanel.Height / numberOfCategories;

            foreach (string category in testItem.Categories)
            {
                Panel categoryPanel = new Panel();
                categoryPanel.Location = new Point(1, currentPosition);
                categoryPanel.Height = height;
                categoryPanel.Width = packagePanel.Width;
                categoryPanel.BorderStyle = BorderStyle.Fixed3D;
                categoryPanel.AutoScroll = true;
                categoryPanel.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
                // The category name in Tag lets PlaceLabels find the category's index again when a
                // label is dropped here.
                categoryPanel.Tag = category;

                Label label = new Label();
                label.AutoSize = true;

                label.Text = category;
                label.Location = new Point(1, 1);
                label.Font = new Font(label.Font, FontStyle.Bold);
                label.Font = new Font(label.Font.FontFamily, label.Font.Size + 2, FontStyle.Bold);

                categoryPanel.Controls.Add(label);

                currentPosition += height;

                packagePanel.Controls.Add(categoryPanel);
            }

            // UpdateTest detaches it first, so it runs once per resize.
            packagePanel.Resize += new EventHandler(categoryPanel_Resize);

            // Uncategorized answers are stacked down the answer panel; the position advances for
            // every answer, including those placed in a category.
            int labelsPosition = 1;

            foreach (TestAnswerItem answer in testItem.Answers)
            {
                Label label = new Label();
                label.AutoSize = true;
                label.Tag = answer;

                label.Text = answer.Text;
                label.Location = new Point(1, labelsPosition);
                label.MouseDown += new MouseEventHandler(answer_MouseDown);
                label.MouseMove += new MouseEventHandler(answer_MouseMove);
                label.MouseUp += new MouseEventHandler(answer_MouseUp);

                labelsPosition += label.Height;

                if (answer.Tag == null || answer.Tag.Equals(0))
                    answerPanel.Controls.Add(label);
                else
                {
                    // Tag is a 1-based category number, and category panels were added to the left
                    // side in category order, so Tag 2 picks the second panel.
                    Control panel = packagePanel.Controls[(int)answer.Tag - 1];
                    panel.Controls.Add(label);

                    if (!groupsToAnswers.ContainsKey(panel))
                        groupsToAnswers.Add(panel, new List<Label>());
                    groupsToAnswers[panel].Add(label);
                }
            }

            // Labels added above sit at their creation position until PlaceLabels flows each
            // panel's list into rows.
            foreach (object controlObject in packagePanel.Controls)
            {
                if (controlObject is Panel)
                    PlaceLabels(controlObject as Panel);
            }
        }

        /// <summary>
        /// Runs for the left side of the split container: re-stacks the category panels at the new
        /// even height and width and reflows each one's labels.
        /// </summary>
        private void categoryPanel_Resize(object sender, EventArgs e)
        {
            if (!(sender is Panel))
                return;

            Panel panelToResize = sender as Panel;

            if (testItem.Categories.Count > 0)
            {
                int currentPosition = 1;
                int height = panelToResize.Height / testItem.Categories.Count;

                foreach (Control controlObject in panelToResize.Controls)
                {
                    if (controlObject is Panel)
                    {
                        controlObject.Top = currentPosition;
                        controlObject.Height = height;
                        controlObject.Width = panelToResize.Width;
                        currentPosition += height;
                        PlaceLabels(controlObject as Panel);
                    }

                }
            }
        }

        private void ClearDragging()
        {
            // A drag that was started but not accepted puts the label back at its saved position
            // in its original panel, or in the answer panel when none was recorded.
            if (weMoved)
            {

                curDraggedLabel.Parent.Controls.Remove(curDraggedLabel);
                curDraggedLabel.Location = startDragPosition;
                if (curDraggedLabelsParentPanel != null)
                    curDraggedLabelsParentPanel.Controls.Add(curDraggedLabel);
                else
                    splitContainer1.Panel2.Controls.Add(curDraggedLabel);
            }
            isMouseDownOnAnswer = false;
            curDraggedLabel = null;
            startDragPosition = Point.Empty;
            curDragPosition = Point.Empty;
            curDraggedLabelsParentPanel = null;
            weMoved = false;
        }

        private void PlaceLabels(Panel panel)
        {
            if (!groupsToAnswers.ContainsKey(panel))
                return;

            List<Label> labels = groupsToAnswers[panel];
            if (labels.Count == 0)
                return;

            int currentPosition = 1;
            // Rows start at 25 so answers sit below the category's title label, which is not in
            // the list and is never moved.
            int labelsYposition = 25;

            foreach (Label label in labels)
            {
                // Wraps to a new row when the label plus a 3 px margin would pass the panel width;
                // with width 200 and labels 80 wide, they go at x 1 and 82, and the third wraps to
                // x 1 one label-height lower.
                if (currentPosition + label.Width + 3 > panel.Width)
                {
                    currentPosition = 1;
                    labelsYposition += label.Height;
                }

                label.Location = new Point(currentPosition, labelsYposition);
                currentPosition += label.Width + 1;

                // A label not yet in this panel is one just dropped here: its answer's Tag becomes
                // the category's 1-based index, so dropping on the panel tagged with the second
                // category stores 2.
                if (!panel.Controls.Contains(label))
                {
                    int category = testItem.Categories.IndexOf(panel.Tag as string) + 1;
                    TestAnswerItem item = label.Tag as TestAnswerItem;
                    item.Tag = category;
                    panel.Controls.Add(label);
                }
            }
        }

        private void AcceptAnswerItem(Panel owningPanel)
        {
            if (!groupsToAnswers.ContainsKey(owningPanel))
                groupsToAnswers.Add(owningPanel, new List<Label>());

            List<Label> labels = groupsToAnswers[owningPanel];

            // Dropping on the panel the label came from changes nothing; weMoved stays true, so
            // ClearDragging returns the label to its start position there.
            if (labels.Contains(curDraggedLabel))
                return;

            // The source panel loses the label and is reflowed; when it came from the answer panel
            // there is no list to update.
            if (groupsToAnswers.ContainsKey(curDraggedLabelsParentPanel))
            {
                groupsToAnswers[curDraggedLabelsParentPanel].Remove(curDraggedLabel);
                PlaceLabels(curDraggedLabelsParentPanel);
            }

            labels.Add(curDraggedLabel);

            // The label is on this control while dragged; removing it lets PlaceLabels see it as
            // new and add it to the target panel.
            if (curDraggedLabel.Parent != null)
                curDraggedLabel.Parent.Controls.Remove(curDraggedLabel);

            PlaceLabels(owningPanel);

            // Marks the drop as accepted so ClearDragging leaves the label where PlaceLabels put
            // it.
            weMoved = false;

        }

        /// <summary>
        /// Works in screen coordinates: a point over the answer panel or outside the left side
        /// gives null, otherwise the first category panel containing it.
        /// </summary>
        private Panel GetPanelAtPoint(Point point)
        {
            Rectangle rect = new Rectangle(splitContainer1.Panel2.PointToScreen(new Point(0, 0)),
                new Size(splitContainer1.Panel2.Width, splitContainer1.Panel2.Height));

            if (rect.Contains(point))
                return null;

            rect = new Rectangle(splitContainer1.Panel1.PointToScreen(new Point(0, 0)),
                new Size(splitContainer1.Panel1.Width, splitContainer1.Panel1.Height));

            if (!rect.Contains(point))
                return null;

            foreach (Control control in splitContainer1.Panel1.Controls)
            {
                if (control is Panel)
                {
                    rect = new Rectangle(control.PointToScreen(new Point(0, 0)), control.Size);
                    if (rect.Contains(point))
                        return control as Panel;
                }
            }
            return null;
        }


        private void answer_MouseDown(object sender, MouseEventArgs e)
        {
            if (!(sender is Label))
                return;


            if (isMouseDownOnAnswer)
                ClearDragging();

            isMouseDownOnAnswer = true;
            curDraggedLabel = sender as Label;

            startDragPosition = new Point(
                curDraggedLabel.Location.X,
                (sender as Label).Location.Y);

            // Mouse coordinates here are relative to the label, as the pointer answer_MouseMove
            // takes from the screen, so deltas are label-relative.
            curDragPosition = e.Location;
        }

        private void answer_MouseMove(object sender, MouseEventArgs e)
        {
            if (!isMouseDownOnAnswer)
                return;

            if (!(sender is Label))
                return;

            Label label = sender as Label;

            // Under Mono the move queued while the label changes parent can reach the label under
            // the pointer; once dragging, such a move is skipped.
            if (label != curDraggedLabel)
            {
                if (!weMoved)
                    ClearDragging();
                return;
            }


            try
            {

                // Mono hands captured moves in another window's coordinates, so the pointer is
                // taken from the screen.
                Point pointer = label.PointToClient(Control.MousePosition);
                int deltaX = pointer.X - curDragPosition.X;
                int deltaY = pointer.Y - curDragPosition.Y;

                if (deltaX == 0 && deltaY == 0)
                    return;

                // Movement of more than 2 px on either axis starts the drag; after that every
                // nonzero delta moves the label.
                if (weMoved || Math.Abs(deltaX) > 2 || Math.Abs(deltaY) > 2)
                {
                    Control parent = splitContainer1;

                    if (!weMoved)
                    {
                        Panel parentPanel = label.Parent as Panel;

                        if (parentPanel == null
                            || !parentPanel.Controls.Contains(label))
                        {
                            ClearDragging();
                            return;
                        }

                        parentPanel.Controls.Remove(label);

                        // The label moves onto this control at the same place on screen, so it can
                        // be dragged over both sides of the split container.
                        label.Location = PointToClient(parentPanel.PointToScreen(label.Location));
                        Controls.Add(label);

                        curDraggedLabelsParentPanel = parentPanel;

                        label.BringToFront();
                        // Mono drops the capture when the parent changes; it is taken again.
                        label.Capture = false;
                        label.Capture = true;
                        weMoved = true;
                    }

                    // Moving the label by the delta puts the grab point back under the pointer:
                    // grabbed at (10,5) with the pointer now at (14,5), the label shifts 4 px
                    // right. Left is kept between 0 and the container width minus the label width;
                    // top is limited by bounds converted from the container's Top and Bottom.
                    int left = Math.Max(
                            Math.Min(label.Location.X + deltaX, parent.Width - label.Width),
                            0);
                    int top = Math.Max(
                        Math.Min(label.Location.Y + deltaY, PointToClient(parent.PointToScreen(new Point(0, parent.Bottom))).Y - label.Height),
                        PointToClient(parent.PointToScreen(new Point(0, parent.Top))).Y);

                    label.Location = new Point(left, top);
                }
            }
            catch
            {
                // Any failure while dragging abandons the drag and restores the label.
                ClearDragging();
            }
        }

        private void answer_MouseUp(object sender, MouseEventArgs e)
        {
            try
            {
                try
                {
                    isMouseDownOnAnswer = false;

                    if (weMoved)
                    {
                        // The drop is judged by the label's top-left corner, converted from this
                        // control's coordinates to the screen.
                        Point tbPoint = curDraggedLabel.Location;

                        Panel targetPanel = GetPanelAtPoint(this.PointToScreen(tbPoint));
                        if (targetPanel != null)
                            AcceptAnswerItem(targetPanel);
                    }
                }
                catch { }
            }
            finally
            {
                // Runs after every release, including failed drops whose exceptions are swallowed
                // above; after an accepted drop weMoved is false, so only the state is reset.
                ClearDragging();
            }
        }
    }
}
