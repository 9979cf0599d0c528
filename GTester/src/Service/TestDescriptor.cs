/*
 * Describes one test that is backed by a Google spreadsheet, and lazily caches its worksheets,
 * registration rows, decoded questions and answer rows. CacheSheets fills a map from normalized
 * worksheet titles that every other method looks up. UpdateRegisterInformation and DecodeTests
 * fill that map on demand, and CacheAnswers reaches it through DecodeTests. Registration data and
 * answer rows are both keyed by group id. A new answer row is appended to the sheet, and also to
 * the cache when the cache is already loaded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GTester.Testing;
using Google.GData.Client;
using Google.GData.Spreadsheets;

namespace GTester.Service
{
    public class TestDescriptor
    {
        /// <summary>
        /// Supplies the SpreadsheetsService used for every query, and resolves school codes and
        /// group names to groups.
        /// </summary>
        internal TestService service;
        
        public TestDescriptor(TestService service)
        {
            this.service = service;
        }
        public int TestId { set; get; }
        public int TestSetId { set; get; }
        public string Name { set; get; }
        public SpreadsheetEntry Spreadsheet { set; get; }

        #region cache
        /// <summary>
        /// Kept so that DecodeTests can search the full worksheet list for the question sheet.
        /// </summary>
        private WorksheetFeed wsFeed;
        /// <summary>
        /// Keys are trimmed and lowercased titles, so a worksheet titled " Reg " is stored under
        /// "reg". When two titles normalize alike, the last one wins.
        /// </summary>
        private Dictionary<string, WorksheetEntry> nameToWorksheetMap = new Dictionary<string, WorksheetEntry>();
        /// <summary>
        /// An empty map counts as not loaded, so a spreadsheet with no worksheets is queried again
        /// on every check.
        /// </summary>
        private bool WorksheetsCached { get { return nameToWorksheetMap.Count > 0; } }
        private Dictionary<string, TestRegisterInformation> groupIdToTestRegisterInfo = new Dictionary<string, TestRegisterInformation>();
        private Dictionary<string, List<TestAnswerDescriptor>> groupIdToTestAnswerMap = new Dictionary<string, List<TestAnswerDescriptor>>();
        /// <summary>
        /// As with the worksheet flag, if no answer row matched a group, CacheAnswers runs again on
        /// each later request for an existing answer.
        /// </summary>
        private bool CachedAnswers { get { return groupIdToTestAnswerMap.Count > 0; } }

        private void CacheSheets()
        {
            // With no spreadsheet the map stays empty, and later lookups return early.
            if (Spreadsheet == null) return;
            AtomLink worksheetFeedLink = Spreadsheet.Links.FindService(GDataSpreadsheetsNameTable.WorksheetRel,
                                                                       "application/atom+xml");
            // Create a query for the worksheet feed
            var wsQuery = new WorksheetQuery(worksheetFeedLink.HRef.Content);
            wsFeed = service.SpreadsheetsService.Query(wsQuery);

            // The map is cleared only after the query succeeds, so a failing query leaves the
            // previous map in place.
            nameToWorksheetMap.Clear();
            foreach (WorksheetEntry item in wsFeed.Entries)
                nameToWorksheetMap[item.Title.Text.Trim().ToLower()] = item;
        }

        public void CacheAnswers()
        {
            // Stops when no question sheet can be decoded. DecodeTests also loads the worksheet
            // map if it is empty.
            if ((EtalonTestItems == null) && (DecodeTests() == null)) return;
            if (!nameToWorksheetMap.ContainsKey(GTestHelper.AnswersSheetTitle.Trim().ToLower())) return;
            WorksheetEntry wsEntry = nameToWorksheetMap[GTestHelper.AnswersSheetTitle.Trim().ToLower()];

            AtomLink listFeedLink = wsEntry.Links.FindService(GDataSpreadsheetsNameTable.ListRel,
                                                               "application/atom+xml");
            // Create a query for the list feed
            var listQuery = new ListQuery(listFeedLink.AbsoluteUri);

            // Make a request to the API to fetch information about all 
            // rows on the worksheet.
            ListFeed listFeed = service.SpreadsheetsService.Query(listQuery);
            // Cleared only after the row query returns, so a failed query keeps the old answers.
            groupIdToTestAnswerMap.Clear();
                        
            foreach (ListEntry item in listFeed.Entries)
            {
                var answer = new TestAnswerDescriptor(this, item);
                // Rows whose school or group does not resolve are dropped instead of being cached
                // under a null key.
                if ((answer.School == null) || (answer.Group == null)) continue;
                if (!groupIdToTestAnswerMap.ContainsKey(answer.Group.GetGroupId()))
                    groupIdToTestAnswerMap.Add(answer.Group.GetGroupId(), new List<TestAnswerDescriptor>());
                groupIdToTestAnswerMap[answer.Group.GetGroupId()].Add(answer);
            }
        }

        /// <summary>
        /// Does not load worksheets itself, so it returns null until the map has been filled.
        /// </summary>
        internal WorksheetEntry GetRegistrationSheet()
        {
            if (!nameToWorksheetMap.ContainsKey(GTestHelper.RegistrationSheetTitle.Trim().ToLower()))
                return null;
            return nameToWorksheetMap[GTestHelper.RegistrationSheetTitle.Trim().ToLower()];
        }

        public void UpdateRegisterInformation()
        {
            if (!WorksheetsCached) CacheSheets();
            if (!nameToWorksheetMap.ContainsKey(GTestHelper.RegistrationSheetTitle.Trim().ToLower())) return;
            // The old entries survive when there is no registration sheet, because the method
            // returns before this point.
            groupIdToTestRegisterInfo.Clear();
            
            WorksheetEntry wsEntry = nameToWorksheetMap[GTestHelper.RegistrationSheetTitle.Trim().ToLower()];
            AtomLink listFeedLink = wsEntry.Links.FindService(GDataSpreadsheetsNameTable.ListRel,
                                                               "application/atom+xml");
            // Create a query for the list feed
            var listQuery = new ListQuery(listFeedLink.AbsoluteUri);

            // Make a request to the API to fetch information about all 
            // rows on the worksheet.
            ListFeed listFeed = service.SpreadsheetsService.Query(listQuery);

            foreach (ListEntry item in listFeed.Entries)
            {
                // Columns are read by position: school code, group name, start, finish, time on
                // test, marks-view deadline and testing-mode flag. A missing column or a value
                // that fails to parse skips the whole row silently. A later row for the same group
                // replaces an earlier one.
                try
                {
                    var regInfo = new TestRegisterInformation(this);
                    string schoolCode = item.Elements[0].Value;
                    string groupName = item.Elements[1].Value;
                    regInfo.Group = service.GetGroupByName(schoolCode, groupName);
                    if (regInfo.Group == null) continue;
                    DateTime time = DateTime.Parse(item.Elements[2].Value, TestService.DefaultCultureInfo);
                    regInfo.TestStart = time;
                    time = DateTime.Parse(item.Elements[3].Value, TestService.DefaultCultureInfo);
                    regInfo.TestFinish = time;
                    // Unlike the dates, this is parsed with the current culture.
                    var timeOnTest = TimeSpan.Parse(item.Elements[4].Value);
                    regInfo.TimeOnTest = timeOnTest;
                    time = DateTime.Parse(item.Elements[5].Value, TestService.DefaultCultureInfo);
                    regInfo.MarksViewDeadline = time;
                    // Matches "true" in any letter case. Any other text, including empty text,
                    // gives false.
                    regInfo.IsInTestingMode = bool.TrueString.ToLower().Equals(item.Elements[6].Value.ToLower());
                    regInfo.ListEntry = item;
                    
                    groupIdToTestRegisterInfo[regInfo.Group.GetGroupId()] = regInfo;

                }
                catch
                { 
                }
            }
        }

        #endregion

        internal List<TestItemBase> EtalonTestItems { get; private set; }

        public override string ToString()
        {
            return string.Format("{0}.{1}", TestId, Name);
        }

        public bool IsGroupSubscribedOnTest(GroupDescriptor group)
        {
            return groupIdToTestRegisterInfo.ContainsKey(group.GetGroupId());
        }

        /// <summary>
        /// When a group has no registration row but belongs to this test set, a blank entry is
        /// created and stored. From then on, IsGroupSubscribedOnTest returns true for that group.
        /// </summary>
        public TestRegisterInformation GetTestInformationForGroup(GroupDescriptor group)
        {
            if (groupIdToTestRegisterInfo.ContainsKey(group.GetGroupId()))
                return groupIdToTestRegisterInfo[group.GetGroupId()];
            if (group.TestSetId == TestSetId)
            {
                TestRegisterInformation regInfo = new TestRegisterInformation(this);
                regInfo.Group = group;
                groupIdToTestRegisterInfo[group.GetGroupId()] = regInfo;
                return regInfo;
            }
            return null;
        }

        /// <summary>
        /// A decoded list is memoized. A null result is not, so decoding is retried on the next
        /// call.
        /// </summary>
        public List<TestItemBase> DecodeTests()
        {
            if (!WorksheetsCached) CacheSheets();
            if (EtalonTestItems != null) return EtalonTestItems;
            WorksheetEntry wsEntry = GTestHelper.GetQuestionWorksheet(wsFeed);
            if (wsEntry == null) return null;

            return EtalonTestItems = GTestHelper.DecodeTestItems(service.SpreadsheetsService, wsEntry);
        }

        /// <summary>
        /// Reuses an existing answer row whose username matches exactly within the group. Otherwise
        /// it appends a row to the answers sheet. When provideExistingAnswer is false, the
        /// worksheet map is not loaded here, so null is returned unless the map was filled earlier.
        /// </summary>
        public TestAnswerDescriptor GetTestAnswerDescriptor(
            bool provideExistingAnswer, GroupDescriptor group, string name)
        {
            if (provideExistingAnswer)
            {
                if (!CachedAnswers) CacheAnswers();
                if (groupIdToTestAnswerMap.ContainsKey(group.GetGroupId()))
                {
                    var answer = groupIdToTestAnswerMap[group.GetGroupId()].FirstOrDefault(a => a.Username == name);
                    if (answer != null) return answer;
                }
            }
            
            string wsName = GTestHelper.AnswersSheetTitle.Trim().ToLower();
            if (!nameToWorksheetMap.ContainsKey(wsName)) return null;
            WorksheetEntry wsEntry = nameToWorksheetMap[wsName];

            // For example, school " AB1 " becomes "ab1", followed by the group name, the user name
            // and the current time in the default culture.
            string[] values = new string[] { group.SchoolCode.ToLower().Trim(), group.Name, name, DateTime.Now.ToString(TestService.DefaultCultureInfo) };
            var listEntry = GTestHelper.InsertLine(service.SpreadsheetsService, wsEntry, values);
            var newAnswer = new TestAnswerDescriptor(this) { StartTime = DateTime.Now, ListEntry = listEntry, Username = name, Group = group };
            // A loaded cache gets the new row too, so the next call reuses it instead of adding
            // another one.
            if (CachedAnswers)
            {
                if (!groupIdToTestAnswerMap.ContainsKey(group.GetGroupId()))
                    groupIdToTestAnswerMap.Add(group.GetGroupId(), new List<TestAnswerDescriptor>());
                groupIdToTestAnswerMap[group.GetGroupId()].Add(newAnswer);
            }
            return newAnswer;
        }

        /// <summary>
        /// Returns the cached list itself, so changes to it show up in the cache. Returns null when
        /// answers are not loaded or the group has none.
        /// </summary>
        public List<TestAnswerDescriptor> GetTestAnswersByGroup(GroupDescriptor group)
        {
            if (groupIdToTestAnswerMap.ContainsKey(group.GetGroupId()))
                return groupIdToTestAnswerMap[group.GetGroupId()];
            return null;
        }


    }
}
