/*
 * Loads a registration workbook from the Google Spreadsheets service into in-memory dictionaries
 * and writes new or changed rows back to it. A load runs HashDocuments to find the root workbook,
 * then HashRootWorksheets to index its worksheets by lowercased title, then one Hash method per
 * sheet that reads its list feed into descriptor maps. Each step reads maps filled by earlier
 * ones, so documents and worksheets come first, groups before students, and documents before
 * tests. InitializeAsync and InitializeTeachersAsync run such a sequence on one background thread,
 * report progress through a TaskHandler and retry each step through HashRepeater. Getters read
 * only the caches, and the Register methods insert or update rows and then refresh the affected
 * cache.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Google.GData.Spreadsheets;
using System.Diagnostics;
using Google.GData.Client;
using GTester.Testing;
using System.Threading;

namespace GTester.Service
{
    // this object underligns GTester Service to access, create and update data at spreadsheet.google.com
    public class TestService: IDisposable
    {
        /// <summary>
        /// Number of retries after the first try in HashRepeater: its loop runs k from 0 to 3, so a
        /// step gets up to four attempts.
        /// </summary>
        const int REPEAT_COUNTER = 3;
        // this constants underlies document structure
        const string rootDocumentName = "реєстраційний";
        /// <summary>
        /// Worksheet titles inside the root workbook; HashRootWorksheets keys its map by trimmed
        /// lowercased title, and the Hash methods look these constants up after lowercasing them.
        /// </summary>
        const string GROUPSHEET = "групи";
        const string TESTSHEET = "тести";
        const string TESTSETSHEET = "категорії тестів";
        const string TEACHERSHEET = "учителі";
        const string SCHOOLSHEET = "школи";
        const string REGIONSHEET = "регіони";
        const string STUDENTSHEET = "учні1";

        // connector to Google service
        SpreadsheetsService ssService;

        // repository variables
        Dictionary<string, SpreadsheetEntry> nameToSpreadSheetMap = new Dictionary<string, SpreadsheetEntry>();
        /// <summary>
        /// Worksheets of the root workbook keyed by trimmed lowercased title, filled by
        /// HashRootWorksheets; every sheet-reading method returns early when its title is absent
        /// here.
        /// </summary>
        Dictionary<string, WorksheetEntry> nameToWorkSheetMap = new Dictionary<string, WorksheetEntry>();
        /// <summary>
        /// Groups keyed by the "school.group" id from GetGroupId; a later row with the same school
        /// and name replaces the earlier one here, while both stay in the teacher and school lists.
        /// </summary>
        Dictionary<string, GroupDescriptor> nameToGroupDescriptor = new Dictionary<string, GroupDescriptor>();
        /// <summary>
        /// Groups per lowercased school code; filled by HashGroups and padded with empty lists by
        /// HashSchools.
        /// </summary>
        Dictionary<string, List<GroupDescriptor>> schoolNameToGroupsDescriptor = new Dictionary<string, List<GroupDescriptor>>();
        Dictionary<string, TestDescriptor> nameToTestDescriptorMap = new Dictionary<string, TestDescriptor>();
        /// <summary>
        /// Test sets keyed by the integer in the first column of the test set sheet; each one gets
        /// its tests in Tests during the second pass of HashTests.
        /// </summary>
        Dictionary<int, TestSetDescriptor> idToTestSetMap = new Dictionary<int, TestSetDescriptor>();
        /// <summary>
        /// Teachers keyed by trimmed lowercased id, the same form GetTeacherById looks up.
        /// </summary>
        Dictionary<string, TeacherDescriptor> idToTeacherMap = new Dictionary<string, TeacherDescriptor>();
        Dictionary<string, List<GroupDescriptor>> teacherIdToGroupsMap = new Dictionary<string, List<GroupDescriptor>>();
        Dictionary<string, SchoolDescriptor> schoolNameToSchoolDescriptorMap = new Dictionary<string, SchoolDescriptor>();
        /// <summary>
        /// Students keyed by the Guid read from the first column of the student sheet.
        /// </summary>
        Dictionary<Guid, StudentDescriptor> idToStudentsMap = new Dictionary<Guid, StudentDescriptor>();
        /// <summary>
        /// Students per group id, in sheet row order; GetStudentsByGroup returns these lists
        /// themselves, not copies.
        /// </summary>
        Dictionary<string, List<StudentDescriptor>> groupIdToStudentsMap = new Dictionary<string, List<StudentDescriptor>>();

        // root document descriptor
        SpreadsheetEntry rootDocument = null;

        /// <summary>
        /// Trimmed first-column values of the region sheet, filled lazily by GetRegions through
        /// HashRegions.
        /// </summary>
        string[] regions = null;

        // thread for separate background job
        Thread thread = null;

        #region Initialization
        /// <summary>
        /// Connects with the static login and password, so SetCredentials must run before this
        /// constructor for other credentials to be used.
        /// </summary>
        public TestService()
        {
            ssService = new SpreadsheetsService("GTester");
            ssService.setUserCredentials(login, password);
        }

        /// <summary>
        /// Uses a service the caller has already configured; no credentials are set here.
        /// </summary>
        public TestService(SpreadsheetsService sservice)
        {
            ssService = sservice;
        }

        /// <summary>
        /// Queries every spreadsheet the account can see and keys each one by trimmed lowercased
        /// title, so titles differing only in case or surrounding spaces collapse to the last one
        /// returned. The root workbook is picked from this map, and HashTests later matches test
        /// names against it.
        /// </summary>
        private void HashDocuments()
        {
            SpreadsheetQuery query = new SpreadsheetQuery();
            SpreadsheetFeed feed = ssService.Query(query);

            nameToSpreadSheetMap.Clear();

            foreach (SpreadsheetEntry entry in feed.Entries)
            {
                nameToSpreadSheetMap[entry.Title.Text.Trim().ToLower()] = entry;
            }

            if (nameToSpreadSheetMap.ContainsKey(rootDocumentName))
            {
                rootDocument = nameToSpreadSheetMap[rootDocumentName];
            }
        }

        private void HashRootWorksheets()
        {
            // Every other Hash method depends on the worksheet map built here, so all of them need
            // the root workbook found first.
            if (rootDocument == null) return;

            // Fetch the list of worksheets
            AtomLink link = rootDocument.Links.FindService(GDataSpreadsheetsNameTable.WorksheetRel, "application/atom+xml");
            // The worksheet feed URL comes from the root entry's worksheet link, not from a fixed
            // address.
            WorksheetQuery query = new WorksheetQuery(link.HRef.Content);
            WorksheetFeed feed = ssService.Query(query);

            nameToWorkSheetMap.Clear();

            foreach (WorksheetEntry worksheet in feed.Entries)
            {                                                       
                nameToWorkSheetMap[worksheet.Title.Text.Trim().ToLower()] = worksheet;
            }
        }

        /// <summary>
        /// Reads the group sheet row by row: column 0 is the teacher id, 1 the school code, 2 the
        /// test set id and 3 the group name. Rows with an empty teacher id or a non-integer test
        /// set id are skipped.
        /// </summary>
        private void HashGroups()
        {
            if (rootDocument == null) return;
            if (!nameToWorkSheetMap.ContainsKey(GROUPSHEET.ToLower())) return;

            // All three group maps are rebuilt together; clearing the school map also drops the
            // empty lists HashSchools added, so a school without groups gives null from
            // GetGroupsBySchool until HashSchools runs again.
            nameToGroupDescriptor.Clear();
            teacherIdToGroupsMap.Clear();
            schoolNameToGroupsDescriptor.Clear();

            WorksheetEntry worksheet = nameToWorkSheetMap[GROUPSHEET.ToLower()];

            AtomLink link = worksheet.Links.FindService(
                GDataSpreadsheetsNameTable.ListRel,
                "application/atom+xml");

            ListQuery query = new ListQuery(link.AbsoluteUri);
            
            ListFeed feed = ssService.Query(query);

            Int32 n;

            foreach (ListEntry row in feed.Entries)
            {
                GroupDescriptor listGroup = new GroupDescriptor();
                // The row is kept on the descriptor so later writes can go through the same list
                // entry.
                listGroup.ListEntry = row;
                if (!string.IsNullOrEmpty(row.Elements[0].Value))
                { 
                    listGroup.TeacherId = row.Elements[0].Value.ToLower().Trim();
                    listGroup.SchoolCode = row.Elements[1].Value.Trim().ToLower();
                    if (Int32.TryParse(row.Elements[2].Value, out n))
                    {
                        listGroup.TestSetId = n;
                        listGroup.Name = row.Elements[3].Value;

                        if (!teacherIdToGroupsMap.ContainsKey(listGroup.TeacherId))
                            teacherIdToGroupsMap.Add(listGroup.TeacherId, new List<GroupDescriptor>());

                        teacherIdToGroupsMap[listGroup.TeacherId].Add(listGroup);

                        nameToGroupDescriptor[GetGroupId(listGroup)] = listGroup;

                        if (!schoolNameToGroupsDescriptor.ContainsKey(listGroup.SchoolCode))
                            schoolNameToGroupsDescriptor.Add(listGroup.SchoolCode, new List<GroupDescriptor>());

                        schoolNameToGroupsDescriptor[listGroup.SchoolCode].Add(listGroup);
                    }
                }
            }

            // Set only after a full read; an early return on a missing root or sheet leaves the
            // flag unchanged.
            GroupsCached = true;
        }

        /// <summary>
        /// Reads the student sheet: column 0 is the student id, 1 the school code, 2 the group name
        /// and 3 a name passed to the descriptor. Each row's group is resolved through
        /// GetGroupByName, so HashGroups must have run first; rows whose group is not cached are
        /// dropped.
        /// </summary>
        private void HashStudents()
        {
            
            if (rootDocument == null) return;
            if (!nameToWorkSheetMap.ContainsKey(STUDENTSHEET.ToLower())) return;

            idToStudentsMap.Clear();
            groupIdToStudentsMap.Clear();

            WorksheetEntry worksheet = nameToWorkSheetMap[STUDENTSHEET.ToLower()];

            // Define the URL to request the list feed of the specified worksheet.
            AtomLink link = worksheet.Links.FindService(
                GDataSpreadsheetsNameTable.ListRel,
                "application/atom+xml");

            ListQuery query = new ListQuery(link.AbsoluteUri);

            ListFeed feed = ssService.Query(query);

            Guid Id = Guid.Empty;

            foreach (ListEntry row in feed.Entries)
            {
                // try convert ans check myust data
                if ((Id = GTestHelper.TryParseGuid(row.Elements[0].Value)) == Guid.Empty) continue;
                // Rows with fewer than four cells are skipped too, since the name comes from the
                // fourth cell.
                if (row.Elements.Count < 4) continue;

                // bind student with group
                GroupDescriptor group = GetGroupByName(row.Elements[1].Value, row.Elements[2].Value);
                    
                if (group == null) continue;

                StudentDescriptor student = new StudentDescriptor(group, Id, row.Elements[3].Value);
                student.ListEntry = row;

                // A repeated id replaces the earlier student in this map, while both rows are
                // still appended to their group's list.
                idToStudentsMap[student.StudentId] = student;

                if (!groupIdToStudentsMap.ContainsKey(group.GetGroupId()))
                    groupIdToStudentsMap.Add(group.GetGroupId(), new List<StudentDescriptor>());
                groupIdToStudentsMap[group.GetGroupId()].Add(student);
            }
        }

        private string GetGroupId(GroupDescriptor descriptor)
        {
            return GetGroupId(descriptor.SchoolCode, descriptor.Name);
        }

        /// <summary>
        /// Builds the key of nameToGroupDescriptor from both parts trimmed and lowercased. Example:
        /// school " S1 " and group "Class A" give "s1.class a".
        /// </summary>
        private string GetGroupId(string schoolName, string groupName)
        {
            return string.Format("{0}.{1}", schoolName.Trim().ToLower(), groupName.Trim().ToLower());
        }

        /// <summary>
        /// Works in two passes. The test set sheet gives set id (column 0) and name (column 1); the
        /// test sheet gives test id, set id and name, and each test is attached to its set when
        /// that set was read. A test whose trimmed lowercased name equals a spreadsheet title from
        /// HashDocuments also gets that spreadsheet.
        /// </summary>
        private void HashTests()
        {
            if (rootDocument == null) return;
            if (!nameToWorkSheetMap.ContainsKey(TESTSETSHEET.ToLower())) return;

            WorksheetEntry worksheet = nameToWorkSheetMap[TESTSETSHEET.ToLower()];

            idToTestSetMap.Clear();
            nameToTestDescriptorMap.Clear();

            // Define the URL to request the list feed of the specified worksheet.
            AtomLink link = worksheet.Links.FindService(
                GDataSpreadsheetsNameTable.ListRel,
                "application/atom+xml");

            ListQuery query = new ListQuery(link.AbsoluteUri);

            ListFeed feed = ssService.Query(query);

            int nInt32;

            foreach (ListEntry row in feed.Entries)
            {
                TestSetDescriptor descriptor = new TestSetDescriptor();

                if (Int32.TryParse(row.Elements[0].Value, out nInt32))
                {
                    descriptor.SetId = nInt32;
                    descriptor.Name = row.Elements[1].Value;
                    // Dictionary.Add throws on a repeated set id; HashRepeater then reruns the
                    // whole method and rethrows after its last attempt.
                    idToTestSetMap.Add(descriptor.SetId, descriptor);
                }
            }


            // find subsets
            if (!nameToWorkSheetMap.ContainsKey(TESTSHEET.ToLower())) return;
            // Without the test sheet the sets stay loaded but have no tests.
            worksheet = nameToWorkSheetMap[TESTSHEET.ToLower()];
            // Define the URL to request the list feed of the specified worksheet.
            link = worksheet.Links.FindService(
                GDataSpreadsheetsNameTable.ListRel,
                "application/atom+xml");

            query = new ListQuery(link.AbsoluteUri);

            feed = ssService.Query(query);

            foreach (ListEntry row in feed.Entries)
            {
                TestDescriptor descriptor = new TestDescriptor(this);

                if (Int32.TryParse(row.Elements[0].Value, out nInt32))
                {
                    descriptor.TestId = nInt32;
                    if (Int32.TryParse(row.Elements[1].Value, out nInt32))
                    {
                        descriptor.TestSetId = nInt32;
                        // A test whose set is unknown is still cached by name, just not attached
                        // to any set.
                        if (idToTestSetMap.ContainsKey(descriptor.TestSetId))
                            idToTestSetMap[descriptor.TestSetId].Tests.Add(descriptor);
                        descriptor.Name = row.Elements[2].Value;
                        string tDescriptorName = descriptor.Name.Trim().ToLower();
                        if (nameToSpreadSheetMap.ContainsKey(tDescriptorName))
                        {
                            descriptor.Spreadsheet = nameToSpreadSheetMap[tDescriptorName];
                        }
                        nameToTestDescriptorMap[tDescriptorName] = descriptor;
                    }
                }
            }
                        
            
        }

        /// <summary>
        /// Reads the teacher sheet: columns 0 to 4 hold id, login, password, name and e-mail, and
        /// from column 5 on the cells come in pairs of a test set id and a number handed to
        /// RegisterTestSet. Rows with an empty id are skipped.
        /// </summary>
        private void HashTeachers()
        {
            if (rootDocument == null) return;
            if (!nameToWorkSheetMap.ContainsKey(TEACHERSHEET.ToLower())) return;

            WorksheetEntry worksheet = nameToWorkSheetMap[TEACHERSHEET.ToLower()];

            idToTeacherMap.Clear();

            // Define the URL to request the list feed of the specified worksheet.
            AtomLink link = worksheet.Links.FindService(
                GDataSpreadsheetsNameTable.ListRel,
                "application/atom+xml");

            ListQuery query = new ListQuery(link.AbsoluteUri);

            ListFeed feed = ssService.Query(query);

            int n;
            
            foreach (ListEntry row in feed.Entries)
            {
                TeacherDescriptor teacher = new TeacherDescriptor();
                teacher.ListEntry = row;
                if (!string.IsNullOrEmpty(row.Elements[0].Value))
                {
                    teacher.Id = row.Elements[0].Value.Trim().ToLower();
                    teacher.Login = row.Elements[1].Value;
                    teacher.Password = row.Elements[2].Value;
                    teacher.Name = row.Elements[3].Value;
                    teacher.EMail = row.Elements[4].Value;

                    int testSetId = 0;

                    // Odd indexes hold a set id and the following even index holds its number.
                    // Example: cells 5 to 8 = 2, 30, 4, 15 give RegisterTestSet(2, 30) and
                    // RegisterTestSet(4, 15). The first non-integer cell ends the scan, so a
                    // trailing id without its number is never registered.
                    for (int k = 5; k < row.Elements.Count; k++)
                    {
                        if (!Int32.TryParse(row.Elements[k].Value, out n))
                        {
                            break;
                        }

                        if (k % 2 == 1)
                        {
                            testSetId  = n;
                        }
                        else
                        {
                            teacher.RegisterTestSet(testSetId, n);
                        }
                    }

                    // Add throws on a repeated teacher id, which fails this step once
                    // HashRepeater's attempts are used up.
                    idToTeacherMap.Add(teacher.Id, teacher);
                }
            }
        }

        /// <summary>
        /// Reads the school sheet: code, name and region in columns 0 to 2; rows with fewer than
        /// three cells or an empty code are skipped.
        /// </summary>
        private void HashSchools()
        {
            if (rootDocument == null) return;
            if (!nameToWorkSheetMap.ContainsKey(SCHOOLSHEET.ToLower())) return;

            WorksheetEntry worksheet = nameToWorkSheetMap[SCHOOLSHEET.ToLower()];

            schoolNameToSchoolDescriptorMap.Clear();

            // Define the URL to request the list feed of the specified worksheet.
            AtomLink link = worksheet.Links.FindService(
                GDataSpreadsheetsNameTable.ListRel,
                "application/atom+xml");

            ListQuery query = new ListQuery(link.AbsoluteUri);

            ListFeed feed = ssService.Query(query);

            foreach (ListEntry row in feed.Entries)
            {
                if (row.Elements.Count < 3) continue;

                SchoolDescriptor school = new SchoolDescriptor(this);

                if (!string.IsNullOrEmpty(row.Elements[0].Value))
                {
                    school.SchoolCode = row.Elements[0].Value;
                    school.SchoolName = row.Elements[1].Value;
                    school.SchoolRegion = row.Elements[2].Value;

                    // Keyed by the lowercased code. Every school also gets a group list, so
                    // GetGroupsBySchool returns an empty list rather than null for a school with
                    // no groups, as long as HashGroups has not cleared the map since.
                    schoolNameToSchoolDescriptorMap[school.SchoolCode.ToLower()] = school;

                    // List for groups
                    if (!schoolNameToGroupsDescriptor.ContainsKey(school.SchoolCode.ToLower()))
                        schoolNameToGroupsDescriptor.Add(school.SchoolCode.ToLower(), new List<GroupDescriptor>());
                }

            }
        }

        /// <summary>
        /// Copies the trimmed first cell of each region row into a new array in sheet order; if the
        /// root or the sheet is missing, regions and RegionsCached keep their earlier values.
        /// </summary>
        private void HashRegions()
        {
            if (rootDocument == null) return;
            if (!nameToWorkSheetMap.ContainsKey(REGIONSHEET.ToLower())) return;

            WorksheetEntry worksheet = nameToWorkSheetMap[REGIONSHEET.ToLower()];

            AtomLink link = worksheet.Links.FindService(
                GDataSpreadsheetsNameTable.ListRel,
                "application/atom+xml");

            ListQuery query = new ListQuery(link.AbsoluteUri);

            ListFeed feed = ssService.Query(query);

            regions = new string[feed.Entries.Count];

            for (int k = 0; k < feed.Entries.Count; k++)
            {
                regions[k] = ((feed.Entries[k] as ListEntry).Elements[0].Value.Trim());
            }
            RegionsCached = true;
        }

        /// <summary>
        /// Returns one more than the largest cached test id, or 1 when no tests are cached.
        /// Example: ids 3 and 7 give 8.
        /// </summary>
        int GetNextTestId()
        {
            int maxId = 0;
            foreach (TestDescriptor item in nameToTestDescriptorMap.Values)
            {
                if (item.TestId > maxId) maxId = item.TestId;
            }
            return maxId + 1;
        }

        #endregion // init methods

        #region Services
        /// <summary>
        /// Changes the static credentials for every later parameterless construction; instances
        /// already built keep their own service.
        /// </summary>
        public static void SetCredentials(string login, string password)
        {
            TestService.login = login;
            TestService.password = password;
        }

        /// <summary>
        /// Aborts a running background load, whose handler then reports the abort, and empties the
        /// caches. The service connection, regions and the cached flags are left as they are.
        /// </summary>
        public void Dispose()
        {
            if (ThreadIsRunning)
                thread.Abort();
            
            thread = null;

            //clear collections
            nameToWorkSheetMap.Clear();
            nameToSpreadSheetMap.Clear();
            nameToGroupDescriptor.Clear();
            idToTestSetMap.Clear();
            idToTeacherMap.Clear();
            schoolNameToGroupsDescriptor.Clear();
            teacherIdToGroupsMap.Clear();
            schoolNameToSchoolDescriptorMap.Clear();
            idToStudentsMap.Clear();
            groupIdToStudentsMap.Clear();

            rootDocument = null;
        }

        /// <summary>
        /// Runs the full load on the calling thread: the handler has no thread and goes straight to
        /// the private worker, so this returns only when loading has ended.
        /// </summary>
        public bool Initialize()
        {
            TaskHandler handler = new TaskHandler(null);
            InitializeAsync(handler);
            return (handler.TaskStatus == TaskStatus.Succeed);
        }

        /// <summary>
        /// Starts the full load on a new thread and returns at once; the caller follows the
        /// handler's TaskStatus and PercentDone. Both async starters share the thread field, so
        /// while one load is alive a second call gets an already failed handler instead of a new
        /// thread.
        /// </summary>
        public TaskHandler InitializeAsync()
        {
            TaskHandler handler = null;
            if (ThreadIsRunning)
            {
                handler = new TaskHandler(null);
                handler.TaskStatus = TaskStatus.Failed;
                handler.Error = "Failed to start process.";
                return handler;
            }

            thread = new Thread(new ParameterizedThreadStart(InitializeAsync));
            handler = new TaskHandler(thread);
            handler.TaskStatus = TaskStatus.InProgress;
            handler.Error = "";
            thread.Start(handler);

            return handler;
        }

        /// <summary>
        /// Loads documents, worksheets and tests synchronously with retries; an exception left
        /// after the last attempt reaches the caller.
        /// </summary>
        public void InitializeTests()
        {
            HashRepeater(HashDocuments);
            HashRepeater(HashRootWorksheets);
            HashRepeater(HashTests);
        }

        /// <summary>
        /// Same start rule as InitializeAsync, but runs the teacher-oriented sequence, which skips
        /// schools.
        /// </summary>
        public TaskHandler InitializeTeachersAsync()
        {
            TaskHandler handler = null;
            if (ThreadIsRunning)
            {
                handler = new TaskHandler(null);
                handler.TaskStatus = TaskStatus.Failed;
                handler.Error = "Failed to start process.";
                return handler;
            }

            thread = new Thread(new ParameterizedThreadStart(InitializeTeacherAsync));
            handler = new TaskHandler(thread);
            handler.TaskStatus = TaskStatus.InProgress;
            handler.Error = "";
            thread.Start(handler);

            return handler;
        }

        /// <summary>
        /// This and RefreshSchools both reread the school sheet once without HashRepeater, so a
        /// service error reaches the caller.
        /// </summary>
        public void InitializeSchools()
        {
            HashSchools();
        }

        public void RefreshSchools()
        {
            HashSchools();
        }

        /// <summary>
        /// Rereads the group sheet once without retries; see HashGroups for what gets cleared.
        /// </summary>
        public void RefreshGroups()
        {
            HashGroups();
        }

        public void RefreshStudents()
        {
            HashStudents();
        }
        #endregion // Services

        #region Gets
       

        /// <summary>
        /// Returns a new list, so changing it leaves the cache untouched; GetTestSets does the
        /// same.
        /// </summary>
        public List<SchoolDescriptor> GetSchools()
        {
            return new List<SchoolDescriptor>(schoolNameToSchoolDescriptorMap.Values);
        }

        public SchoolDescriptor GetSchoolBySchoolCode(string code)
        {
            string cd = code.Trim().ToLower();
            if (schoolNameToSchoolDescriptorMap.ContainsKey(cd))
            {
                return schoolNameToSchoolDescriptorMap[cd];
            }
            return null;
        }

        /// <summary>
        /// Returns the cached list itself, not a copy, or null when the code is not a key.
        /// </summary>
        public List<GroupDescriptor> GetGroupsBySchool(string schoolCode)
        {
            string cd = schoolCode.Trim().ToLower();
            if (!schoolNameToGroupsDescriptor.ContainsKey(cd)) return null;
            return schoolNameToGroupsDescriptor[cd];

        }

        public TestSetDescriptor GetTestSetById(int testSetId)
        {
            if (idToTestSetMap.ContainsKey(testSetId))
            {
                return idToTestSetMap[testSetId];
            }
            return null;
        }

        /// <summary>
        /// Returns the set's own Tests list, or null for an unknown set.
        /// </summary>
        public List<TestDescriptor> GetTestsBySetId(int testSetId)
        {
            if (!idToTestSetMap.ContainsKey(testSetId)) return null;
            return idToTestSetMap[testSetId].Tests;
        }

        /// <summary>
        /// Both arguments are trimmed and lowercased by GetGroupId, so lookups ignore case and
        /// surrounding spaces.
        /// </summary>
        public GroupDescriptor GetGroupByName(string schoolName, string groupName)
        {
            string groupId = GetGroupId(schoolName, groupName);
            if (!nameToGroupDescriptor.ContainsKey(groupId)) return null;
            return nameToGroupDescriptor[groupId];
        }

        public TestDescriptor GetTestDescriptorByName(string name)
        {
            string tname = name.Trim().ToLower();
            if (!nameToTestDescriptorMap.ContainsKey(tname)) return null;
            return nameToTestDescriptorMap[tname];
        }

        internal List<TestSetDescriptor> GetTestSets()
        {
            return new List<TestSetDescriptor>(idToTestSetMap.Values);
        }

        /// <summary>
        /// Trims and lowercases the code to match how HashTeachers stores ids.
        /// </summary>
        public TeacherDescriptor GetTeacherById(string teacherCode)
        {
            if (idToTeacherMap.ContainsKey(teacherCode.Trim().ToLower()))
                return idToTeacherMap[teacherCode.Trim().ToLower()];
            return null;
        }

        /// <summary>
        /// Only lowercases, without trimming, so a code with surrounding spaces finds nothing; the
        /// cached list itself is returned.
        /// </summary>
        public List<GroupDescriptor> GetGroupsByTeacherId(string teacherCode)
        {
            if (teacherIdToGroupsMap.ContainsKey(teacherCode.ToLower()))
                return teacherIdToGroupsMap[teacherCode.ToLower()];
            return null;
        }

        public List<StudentDescriptor> GetStudentsByGroup(GroupDescriptor group)
        {
            if (!groupIdToStudentsMap.ContainsKey(group.GetGroupId()))
                return null;

            return groupIdToStudentsMap[group.GetGroupId()];
        }

        /// <summary>
        /// Concatenates the students of all the teacher's groups; the result is never null and is
        /// empty when the teacher has no groups or no students.
        /// </summary>
        public List<StudentDescriptor> GetStudentsByTeacherId(string teacherCode)
        {
            List<StudentDescriptor> studs = new List<StudentDescriptor>();
            List<GroupDescriptor> groups = GetGroupsByTeacherId(teacherCode);
            if (groups == null || groups.Count == 0) return studs;
            List<StudentDescriptor> tempStuds;
            foreach (var g in groups)
            {
                tempStuds = GetStudentsByGroup(g);
                if (tempStuds != null)
                    studs.AddRange(tempStuds);
            }

            return studs;
        }

        /// <summary>
        /// Like GetStudentsByTeacherId, but only groups bound to the given test set count;
        /// CanRegisterStudent uses the size of the result as the quota already used.
        /// </summary>
        public List<StudentDescriptor> GetStudentsByTeacherIdAndTestSetCode(string teacherCode, int testSetId)
        {
            List<StudentDescriptor> studs = new List<StudentDescriptor>();
            List<GroupDescriptor> groups = GetGroupsByTeacherId(teacherCode);
            if (groups == null || groups.Count == 0) return studs;
            

            List<StudentDescriptor> tempStuds;
            foreach (var g in groups)
            {
                if (g.TestSetId == testSetId)
                {
                    tempStuds = GetStudentsByGroup(g);
                    if (tempStuds != null)
                        studs.AddRange(tempStuds);
                }
            }

            return studs;
        }

        public StudentDescriptor GetStudentById(Guid studentId)
        {
            if (idToStudentsMap.ContainsKey(studentId))
            {
                return idToStudentsMap[studentId];
            }
            return null;
        }

        /// <summary>
        /// Maps a descriptor type to its worksheet for row writes; any other type gives null. The
        /// map is indexed with the constant as written, and a missing key makes the indexer throw
        /// KeyNotFoundException.
        /// </summary>
        internal WorksheetEntry GetWorksheetByType(Type storedType)
        {

            if (storedType.Equals(typeof(StudentDescriptor)))
            {
                return nameToWorkSheetMap[STUDENTSHEET];
            }
            if (storedType.Equals(typeof(GroupDescriptor)))
            {
                return nameToWorkSheetMap[GROUPSHEET];
            }
            if (storedType.Equals(typeof(TeacherDescriptor)))
            {
                return nameToWorkSheetMap[TEACHERSHEET];
            }
            if (storedType.Equals(typeof(SchoolDescriptor)))
            {
                return nameToWorkSheetMap[SCHOOLSHEET];
            }

            return null;
        }

        /// <summary>
        /// A student may be added only when the group's teacher exists, has a nonzero allowance for
        /// the group's test set, and has fewer students in that set's groups than the allowance.
        /// Example: an allowance of 30 with 29 students passes, with 30 it fails.
        /// </summary>
        private bool CanRegisterStudent(StudentDescriptor student)
        {
            TeacherDescriptor teacher = GetTeacherById(student.Group.TeacherId);
            if (teacher == null) return false;
            int testSetId = student.Group.TestSetId;

            int maxCount = teacher.GetAllowedStudentsCount(testSetId);
            if (maxCount == 0) return false;

            int studentsCount = GetStudentsByTeacherIdAndTestSetCode(teacher.Id, testSetId).Count;
            if (studentsCount >= maxCount) return false;

            return true;
        }
        #endregion //Gets

        #region Registration
        /// <summary>
        /// Loads the region sheet on first use; until a load succeeds, each call tries again and
        /// may return null.
        /// </summary>
        public string[] GetRegions()
        {
            if (!RegionsCached) HashRegions();
            return regions;
        }

        /// <summary>
        /// Adds a test row with the next free id, the set id and the lowercased title, unless a
        /// test with that name is cached already. The new descriptor goes into the name cache but
        /// not into the set's Tests list.
        /// </summary>
        public void RegisterTest(TestSetDescriptor testSet, SpreadsheetEntry test)
        {
            string testName = test.Title.Text.Trim().ToLower();
            if (nameToTestDescriptorMap.ContainsKey(testName)) return;

            int maxTestId = GetNextTestId();

            // register test
            WorksheetEntry worksheet = nameToWorkSheetMap[TESTSHEET.ToLower()];
            if (worksheet == null) return;

            GTestHelper.InsertLine(ssService, worksheet, 
                maxTestId.ToString(), testSet.SetId.ToString(), testName);
            // The cached map gets the new test too, so the next one takes the following id.
            nameToTestDescriptorMap[testName] = new TestDescriptor(this) { TestId = maxTestId, TestSetId = testSet.SetId, Name = testName, Spreadsheet = test };
        }

        /// <summary>
        /// Updates an existing teacher's row in place from the descriptor and never adds a row.
        /// Returns false when the id is not cached or the descriptor carries no row.
        /// </summary>
        public bool RegisterTeacher(TeacherDescriptor teacher)
        {
            if (GetTeacherById(teacher.Id) == null) return false;
            //update
            ListEntry row = teacher.ListEntry;
            if (row == null) return false;

            row.Elements[1].Value = teacher.Login;
            row.Elements[2].Value = teacher.Password;
            row.Elements[3].Value = teacher.Name;
            row.Elements[4].Value = teacher.EMail;
            ssService.Update(row);

            return true;
        }

        /// <summary>
        /// Appends a group row with the trimmed lowercased teacher id and school code, then rereads
        /// the group sheet so the caches include it. Any exception, including one from the insert,
        /// gives false.
        /// </summary>
        public bool RegisterGroup(string teacherId, string schoolCode, int testSet, string groupName)
        {
            try
            {
                string tid = teacherId.Trim().ToLower();
                string sid = schoolCode.Trim().ToLower();

                // register group
                if (!nameToWorkSheetMap.ContainsKey(GROUPSHEET)) return false;
                WorksheetEntry worksheet = nameToWorkSheetMap[GROUPSHEET];

                GTestHelper.InsertLine(ssService, worksheet, tid, sid, testSet.ToString(), groupName);

                RefreshGroups();
                return true;

            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Appends a school row, rereads the school sheet and returns the cached descriptor for the
        /// code, or null if the sheet is missing or any step throws.
        /// </summary>
        public SchoolDescriptor RegisterSchool(string schoolCode, string schoolName, string schoolRegion)
        {
            try
            {
                if (!nameToWorkSheetMap.ContainsKey(SCHOOLSHEET.ToLower())) return null;
                WorksheetEntry worksheet = nameToWorkSheetMap[SCHOOLSHEET.ToLower()];

                GTestHelper.InsertLine(ssService, worksheet, 
                    schoolCode, schoolName, schoolRegion);

                HashSchools();

                return GetSchoolBySchoolCode(schoolCode);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// The quota check runs before the descriptor saves its own row through this service.
        /// </summary>
        public bool RegisterStudent(StudentDescriptor student)
        {
            if (!CanRegisterStudent(student)) return false;
            return student.SaveChanges(this);
        }

        /// <summary>
        /// The descriptor removes its own row; this method itself does not touch the caches.
        /// </summary>
        public void RemoveStudent(StudentDescriptor student)
        {
            student.RemoveEntry();
        }
        #endregion // registration

        #region Helper methods

        private delegate void HashMethod();

        // at this repeater gdata exception can be ocured once or 2 times
        private void HashRepeater(HashMethod method)
        {
            // Calls the method until one call completes, at most REPEAT_COUNTER + 1 times, and
            // rethrows the last exception when every attempt fails. Each attempt reruns the whole
            // method, which clears its maps first, so a retry starts from empty maps.
            Exception lastException = null;
            for (int k = 0; k <= REPEAT_COUNTER; k++)
            {
                try
                {
                    method();
                }
                catch (Exception ex) {  lastException = ex; continue; }
                return;
            }

            throw lastException;
        }

        /// <summary>
        /// Worker for both Initialize and InitializeAsync. It runs seven retried steps in
        /// dependency order and sets PercentDone to i * 100 / 7 after each, e.g. about 14.3 after
        /// documents and 28.6 after worksheets, then 100 on success. A missing root document stops
        /// it with a failed status; any exception, including an abort from Dispose, becomes Error
        /// and a failed status.
        /// </summary>
        void InitializeAsync(object objHandler)
        {
            TaskHandler handler = objHandler as TaskHandler;
            try
            {

                // Without a handler there is nowhere to report, so nothing is loaded.
                if (handler == null) return;

                int steps = 7;
                double i = 0;
                handler.PercentDone = i * 100 / steps;

                HashRepeater(HashDocuments);

                if (rootDocument == null)
                {
                    handler.Error = "Root document was not found.";
                    handler.TaskStatus = TaskStatus.Failed;
                    return;
                }
                i++;
                handler.PercentDone = i * 100 / steps;

                HashRepeater(HashRootWorksheets);
                i++;
                handler.PercentDone = i * 100 / steps;

                HashRepeater(HashGroups);
                i++;
                handler.PercentDone = i * 100 / steps;

                HashRepeater(HashStudents);
                i++;
                handler.PercentDone = i * 100 / steps;
                
                // Schools load after groups so the empty per-school lists HashSchools adds are not
                // cleared again by HashGroups.
                HashRepeater(HashSchools);
                i++;
                handler.PercentDone = i * 100 / steps;

                HashRepeater(HashTeachers);
                i++;
                handler.PercentDone = i * 100 / steps;

                HashRepeater(HashTests);
                i++;
                handler.PercentDone = i * 100 / steps;

                handler.TaskStatus = TaskStatus.Succeed;
                handler.PercentDone = 100;
            }
            catch (ThreadAbortException)
            {
                handler.Error = "Thread was aborted.";
                handler.TaskStatus = TaskStatus.Failed;
            }
            catch (Exception ex)
            {
                handler.Error = "Exception occured:" + ex.Message;
                handler.TaskStatus = TaskStatus.Failed;
            }

        }

        /// <summary>
        /// Same pattern with six steps, so each adds 100/6 percent: teachers, groups, tests and
        /// students, but no schools, so GetSchools stays empty and GetGroupsBySchool knows only
        /// schools that have groups.
        /// </summary>
        void InitializeTeacherAsync(object tHandler)
        {
            TaskHandler handler = tHandler as TaskHandler;
            try
            {

                if (handler == null) return;
                
                int steps = 6;
                double i = 0;
                handler.PercentDone = i * 100 / steps;

                HashRepeater(HashDocuments);

                if (rootDocument == null)
                {
                    handler.Error = "Root document was not found.";
                    handler.TaskStatus = TaskStatus.Failed;
                    return;
                }
                i++;
                handler.PercentDone = i * 100 / steps;

                HashRepeater(HashRootWorksheets);
                i++;
                handler.PercentDone = i * 100 / steps;
                
                HashRepeater(HashTeachers);
                i++;
                handler.PercentDone = i * 100 / steps;

                HashRepeater(HashGroups);
                i++;
                handler.PercentDone = i * 100 / steps;

                HashRepeater(HashTests);
                i++;
                handler.PercentDone = i * 100 / steps;

                HashRepeater(HashStudents);
                i++;
                handler.PercentDone = i * 100 / steps;
                
                handler.TaskStatus = TaskStatus.Succeed;
                handler.PercentDone = 100;
            }
            catch (ThreadAbortException)
            {
                handler.Error = "Thread was aborted.";
                handler.TaskStatus = TaskStatus.Failed;
            }
            catch (Exception ex)
            {
                handler.Error = "Exception occured:" + ex.Message;
                handler.TaskStatus = TaskStatus.Failed;
            }
        }

        #endregion // Helper methods

        #region Properties

        /// <summary>
        /// True while a background load started by either async method is alive; both starters and
        /// Dispose check it.
        /// </summary>
        private bool ThreadIsRunning
        {
            get
            {
                return thread != null && thread.IsAlive;
            }
        }

        /// <summary>
        /// Gives other code in the assembly the same service connection this instance uses.
        /// </summary>
        internal SpreadsheetsService SpreadsheetsService
        {
            get
            {
                return ssService;
            }
        }

        /// <summary>
        /// Set by HashGroups after a full read and never reset, not even by Dispose.
        /// </summary>
        public bool GroupsCached
        {
            get;
            private set;
        }

        public bool SchoolsCached
        {
            get;
            private set;
        }

        public bool RegionsCached
        {
            get;
            private set;
        }

        /// <summary>
        /// True once HashDocuments has found the root workbook and until Dispose clears it.
        /// </summary>
        public bool RootDocumentFound
        {
            get
            {
                return rootDocument != null;
            }
        }

        #endregion // Properties


        #region Constants and Static fields

        /// <summary>
        /// Static credentials used by the parameterless constructor; SetCredentials replaces them.
        /// </summary>
        static string login = "<login>" ;
        static string password = "<password>";
        /// <summary>
        /// Shared invariant culture that the rest of the assembly can read.
        /// </summary>
        internal static System.Globalization.CultureInfo DefaultCultureInfo = System.Globalization.CultureInfo.InvariantCulture;
        #endregion // constants (static fields)

    }
}
