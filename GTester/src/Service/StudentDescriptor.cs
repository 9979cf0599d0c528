/*
 * Student record backed by one row of the students sheet. The row holds the id, school code, group
 * name and name in that column order, with the school code and group name taken from the group.
 * ListEntry links the object to its row. SaveChanges updates that row when linked, or otherwise
 * inserts a row and links it; RemoveEntry deletes the row and unlinks. Clone shares both the group
 * and the row link, while CreateNewStudent gives a new random id and no row.
 */
using System;
using Google.GData.Spreadsheets;
using GTester.Testing;

namespace GTester.Service
{
    /// <summary>
    /// One row of the students sheet: id, school code, group name, name.
    /// </summary>
    public class StudentDescriptor
    {
        public StudentDescriptor(GroupDescriptor group, Guid id, string name)
        {
            Group = group;
            StudentId = id;
            StudentName = name;
        }

        public Guid StudentId { get; private set; }
        public string StudentName { get; set; }
        public GroupDescriptor Group { get; private set; }
        public string SchoolCode { get { return Group.SchoolCode; } }
        public string GroupName { get { return Group.Name; } }
        internal ListEntry ListEntry { get; set; }

        public StudentDescriptor Clone()
        {
            StudentDescriptor clone = new StudentDescriptor(Group, StudentId, StudentName);
            // The clone shares this ListEntry, so saving either object writes the same sheet row.
            clone.ListEntry = ListEntry;
            return clone;
        }

        public static StudentDescriptor CreateNewStudent(GroupDescriptor group, string name)
        {
            return new StudentDescriptor(group, Guid.NewGuid(), name);
        }

        /// <summary>
        /// Updates the student's own row, or appends one when the student has none yet.
        /// </summary>
        public bool SaveChanges(TestService service)
        {
            try
            {
                if (ListEntry != null)
                {
                    // Indexes 0 to 3 follow the same column order as the insert below.
                    ListEntry.Elements[0].Value = StudentId.ToString();
                    ListEntry.Elements[1].Value = SchoolCode;
                    ListEntry.Elements[2].Value = GroupName;
                    ListEntry.Elements[3].Value = StudentName;
                    // The entry that Update returns replaces the old one, so later updates work
                    // from it.
                    ListEntry = service.SpreadsheetsService.Update(ListEntry);
                }
                else
                {
                    ListEntry = GTestHelper.InsertLine(service.SpreadsheetsService,
                        service.GetWorksheetByType(typeof(StudentDescriptor)),
                        new string[] { StudentId.ToString(), SchoolCode, GroupName, StudentName });
                }
                // Returns true only when a row is linked after the write.
                return ListEntry != null;
            }
            catch
            {
                // Any exception gives false. If Update throws, ListEntry keeps its previous entry,
                // though its element values were already changed above.
                return false;
            }
        }

        public bool RemoveEntry()
        {
            try
            {
                // A student with no row returns false and the sheet is not touched.
                if (ListEntry == null) return false;
                ListEntry.Delete();
                // Unlinking makes a later SaveChanges insert a new row rather than update the
                // deleted one.
                ListEntry = null;
                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
