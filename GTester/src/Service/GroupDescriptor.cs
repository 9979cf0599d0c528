using Google.GData.Spreadsheets;

namespace GTester.Service
{
    /// <summary>
    /// One row of the groups sheet: the teacher, the school, the test set and the group's name.
    /// </summary>
    public class GroupDescriptor
    {
        public string TeacherId { get; set; }
        public string SchoolCode { get; set; }
        public int TestSetId { get; set; }
        public string Name { get; set; }
        internal ListEntry ListEntry { get; set; }

        /// <summary>
        /// The "school.group" key, lower-cased, as TestService keys its maps.
        /// </summary>
        public string GetGroupId()
        {
            return string.Format("{0}.{1}", SchoolCode.Trim().ToLower(), Name.Trim().ToLower());
        }
    }
}
