/*
 * Reads test definitions from a Google spreadsheet's questions worksheet, builds and refreshes the
 * answers and registration worksheets, and appends each user's scored answers as a new
 * answers-sheet row. DecodeTestItems parses question blocks into typed test items and keeps clones
 * in the static Etalon list. GenerateResultWorksheet, SubmitResult and SerializeTestItems later
 * index that list as the reference. Sheet-filling work runs on a background thread stored in the
 * shared fillAnswerWSSheet field and reports percentages through the ProgressReport event.
 * SubmitResult waits for that thread, then finds the etalon row through the list feed and uses its
 * column names to lay out the user's row. The answers of one item share one cell, joined with
 * TestCellsSeparator and split again when deserializing.
 */
using System;
using System.Collections.Generic;
using Google.GData.Spreadsheets;
using Google.GData.Client;
using GTester.Service;
using System.Threading;
using System.Globalization;

namespace GTester.Testing
{
    public static class GTestHelper
    {
        #region Page-Title-strings constants
        /// <summary>
        /// Worksheet titles are lower-cased before they are compared with these values, so they
        /// must stay lower-case for a sheet to be found. CreateResultWorksheet and
        /// GenerateRegistrationWorksheet also use them as the titles of the sheets they create.
        /// </summary>
        internal static string QuestionsSheetTitle = "запитання";
        internal static string AnswersSheetTitle   = "відповіді";
        internal static string RegistrationSheetTitle = "реєстраційний";
        #endregion Page-Title-strings constants

        #region String constants for generating etalon score RowSheet
        /// <summary>
        /// Header texts that UpdateResultWorksheet writes into columns 1 to 5 of rows 1 and 2 of
        /// the answers sheet.
        /// </summary>
        private static string EtalonSchoolId    = "Код Школи";
        private static string EtalonGroupId     = "Назва Групи";
        /// <summary>
        /// Besides being the column-3 header, this text is the value SubmitResult searches for to
        /// find the etalon row. The query uses its lower-cased form as the column name.
        /// </summary>
        private static string EtalonName        = "Еталон";
        private static string EtalonStartTime   = "Початок Тестування";
        private static string EtalonFinishTime  = "Кінець Тестування";
        /// <summary>
        /// Written into the middle column (10 + 3i + 1) of each item's three-column group in the
        /// etalon row.
        /// </summary>
        private static string EtalonTeacherComment = "Примітка";
        #endregion String constants for generating etalon score RowSheet

        #region Test-Item type descriptor string constants
        /// <summary>
        /// Type names read from column 3 of a question block. TestItemFactory compares them
        /// case-insensitively and TestItemName maps item types back to them, so both methods must
        /// list the same pairs.
        /// </summary>
        private static string ORDERTypeDescriptor           = "order";
        private static string INPUTTypeDescriptor           = "input";
        private static string INSERTTypeDescriptor          = "insert";
        private static string SELECTTypeDescriptor          = "select";
        private static string MULTISELECTTypeDescriptor     = "multiselect";
        private static string CATEGORIZETypeDescriptor      = "categorize";
        private static string PICCATEGORIZETypeDescriptor   = "piccategorize";
        #endregion Test-Item type descriptor string constants

        #region Serialized test-cells separator
        /// <summary>
        /// Joins the serialized cells of one item into one spreadsheet cell, and
        /// DeserializeTestItem splits on it. Cell text that contains this sequence would therefore
        /// split into extra tokens.
        /// </summary>
        private static string TestCellsSeparator            = "@$#";
        #endregion Serialized test-cells separator

        #region Registration-worksheet columns descriptions
        /// <summary>
        /// Seven headers of the registration sheet, in column order. Their count sets the sheet's
        /// column count and the number of progress steps in both registration methods.
        /// </summary>
        private static string[] RegisterWorksheetColumns =
            new string[]
            {
                EtalonSchoolId,
                EtalonGroupId,
                "Час Початку",
                "Час Закінчення",
                "Час на виконання",
                "Кінець перегляду результатів учнями",
                "Робота в режимі тестування"
            };
        #endregion Registration-worksheet columns descriptions

        #region event to report background progress

        /// <summary>
        /// Occurs when progress is changed.
        /// </summary>
        public static event EventHandler<ProgressReportEventArgs> ProgressReport;

        /// <summary>
        /// Shorthand for a progress report with no error attached.
        /// </summary>
        static void OnResultPageGenerationProgress(double progress)
        {
            OnResultPageGenerationProgress(progress, null);
        }

        /// <summary>
        /// Raises ProgressReport with a null sender on the thread that calls it. For the sheet
        /// builders that is the background thread, so handlers run there. Nothing happens when no
        /// handler is attached.
        /// </summary>
        static void OnResultPageGenerationProgress(double progress, Exception error)
        {
            if (ProgressReport != null)
                ProgressReport(null, new ProgressReportEventArgs(progress) { Error = error });
        }
        #endregion event to report background progress

        /// <summary>
        /// Returns the first worksheet whose lower-cased title equals QuestionsSheetTitle, or null
        /// if none matches. The two lookups that follow work the same way for the answers and
        /// registration titles.
        /// </summary>
        public static WorksheetEntry GetQuestionWorksheet(WorksheetFeed wsFeed)
        {
            foreach (WorksheetEntry wsEntry in wsFeed.Entries)
            {
                if (wsEntry.Title.Text.ToLower().Equals(QuestionsSheetTitle))
                {
                    return wsEntry;
                }
            }

            return null;
        }

        public static WorksheetEntry GetResultWorksheet(WorksheetFeed wsFeed)
        {
            foreach (WorksheetEntry wsEntry in wsFeed.Entries)
            {
                if (wsEntry.Title.Text.ToLower().Equals(AnswersSheetTitle))
                {
                    return wsEntry;
                }
            }

            return null;
        }

        public static WorksheetEntry GetRegistrationWorksheet(WorksheetFeed wsFeed)
        {
            foreach (WorksheetEntry wsEntry in wsFeed.Entries)
            {
                if (wsEntry.Title.Text.ToLower().Equals(RegistrationSheetTitle))
                {
                    return wsEntry;
                }
            }

            return null;
        }

        /// <summary>
        /// Parses the questions sheet in blocks of ten rows. In row 10k+1, column 1 holds the
        /// question, column 2 the points and column 3 the item type. Every other cell is passed to
        /// the current item's AquireString with its row within the block and its column. On success
        /// the items are also cloned into Etalon; on any exception the result is null.
        /// </summary>
        public static List<TestItemBase> DecodeTestItems(SpreadsheetsService ssService, WorksheetEntry testWorksheet)
        {
            List<TestItemBase> testList = new List<TestItemBase>();
            string	currentQuestion = "";
            double	currentPoints	= 0;
            TestItemBase currentItem = null;
            // Number of the group whose remaining cells are skipped because its points failed to
            // parse or its type is unknown. The value -1 means no group is skipped, and only the
            // latest bad group is remembered.
            int invalidGroup = -1;
            try
            {
                CellQuery wsCellQuery = new CellQuery(testWorksheet.CellFeedLink);
                CellFeed wsCellfeed = ssService.Query(wsCellQuery);
                foreach (CellEntry entry in wsCellfeed.Entries)
                {
                    int column = (int)entry.Column;
                    // Example: row 23 gives group 2 and rowInBlock 3, and row 21 is the header row
                    // of group 2. The header cells must come before the block's other cells in the
                    // feed, because they set currentQuestion, currentPoints and currentItem.
                    int rowInBlock = (int)entry.Row % 10;
                    int group  = (int)entry.Row / 10;
                    if (group != invalidGroup)
                    {
                        if (entry.Column == 1 && 1 == rowInBlock)
                        {
                            currentQuestion = entry.Value;
                            continue;
                        }
                        if (entry.Column == 2 && 1 == rowInBlock)
                        {
                            // An unparsable points value marks the whole group invalid. Its type
                            // cell in column 3 is then skipped, so no item is created for it.
                            if (!double.TryParse(entry.Value, out currentPoints))
                            {
                                invalidGroup = group;
                            }
                            continue;
                        }
                        if (entry.Column == 3 && 1 == rowInBlock)
                        {
                            // An empty or unknown type yields null. That both marks the group
                            // invalid and clears currentItem, so the previous item does not
                            // receive this group's cells.
                            currentItem = TestItemFactory(entry.Value);
                            if (currentItem != null)
                            {
                                currentItem.Queston = currentQuestion;
                                currentItem.Points = currentPoints;
                                currentItem.MaxPoints = currentPoints;
                                testList.Add(currentItem);
                                continue;
                            }
                            else
                            {
                                invalidGroup = group;
                                continue;
                            }
                        }

                        // Cells that come before the first valid header, or after an unknown type,
                        // find currentItem null and are dropped.
                        if (currentItem != null)
                        {
                            currentItem.AquireString(rowInBlock, column, entry.Value);
                        }
                    }
                }
                // Etalon is replaced only after the whole feed has been read. It holds the Clone
                // results of the items, not the objects returned to the caller.
                Etalon = new List<TestItemBase>();
                foreach (TestItemBase item in testList)
                {
                    Etalon.Add(item.Clone());
                }
            }
            catch
            {
                // Any failure, including a query error, yields null instead of a partial list.
                testList = null;
            }
            return testList;
        }

        /// <summary>
        /// Creates the answers sheet only when Etalon has been decoded and no sheet titled
        /// AnswersSheetTitle exists yet. Every exception is swallowed, so callers cannot tell
        /// whether a sheet was made.
        /// </summary>
        public static void EnsureResultWorksheetExists(SpreadsheetsService ssService, WorksheetFeed wsFeed, SpreadsheetEntry document)
        {
            try
            {
                if (GTestHelper.Etalon == null)
                    return;
                WorksheetEntry worksheet = GetResultWorksheet(wsFeed);
                if (worksheet != null)
                    return;
                GenerateResultWorksheet(ssService, wsFeed, document);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Fetches the document's worksheet feed through its worksheets link, then delegates to the
        /// overload below.
        /// </summary>
        public static void GenerateResultWorksheet(SpreadsheetsService ssService, SpreadsheetEntry document)
        {
            AtomLink link = document.Links.FindService(GDataSpreadsheetsNameTable.WorksheetRel, "application/atom+xml");
            WorksheetQuery wsQuery = new WorksheetQuery(link.HRef.Content);
            WorksheetFeed wsFeed = ssService.Query(wsQuery);
            GenerateResultWorksheet(ssService, wsFeed, document);
        }

        /// <summary>
        /// Returns without doing anything when Etalon is null. The sheet is created synchronously,
        /// but its cells are filled by UpdateResultWorksheet on a new thread, so the call returns
        /// before the cells are written.
        /// </summary>
        public static void GenerateResultWorksheet(SpreadsheetsService ssService, WorksheetFeed wsFeed, SpreadsheetEntry document)
        {
            if (GTestHelper.Etalon == null)
                return;

            // The thread later changes the column count to 9 + 3n. For example, with 2 items the
            // sheet is created with 30 columns and resized to 15.
            WorksheetEntry resultsWS = CreateResultWorksheet(ssService, document, RowsCountInNewAnswerSheet, (Etalon.Count + 1) * 10);
            fillAnswerWSSheet = new Thread(UpdateResultWorksheet);
            fillAnswerWSSheet.Start(new object[] { ssService, resultsWS, GTestHelper.Etalon });
        }

        /// <summary>
        /// The most recently started background thread of any kind. Every starter overwrites it, so
        /// AbortBackgroundProcess, IsResultWSGenerated and SubmitResult only see the latest thread.
        /// </summary>
        private static Thread fillAnswerWSSheet = null;
        /// <summary>
        /// Аварийно завершает процесс обновления цепочки страниц результатов тестирования
        /// </summary>
        public static void AbortBackgroundProcess()
        {
            // Nothing to abort when no background work has been started yet.
            if (fillAnswerWSSheet != null)
                fillAnswerWSSheet.Abort();
        }

        /// <summary>
        /// Inserts a new worksheet into the document and returns the inserted entry. The fill
        /// thread then queries that entry's CellFeedLink.
        /// </summary>
        static WorksheetEntry CreateResultWorksheet(SpreadsheetsService ssService, SpreadsheetEntry document, int rowsCount, int columnsCount)
        {
            WorksheetEntry worksheet = new WorksheetEntry((uint)rowsCount, (uint)columnsCount, GTestHelper.AnswersSheetTitle);
            WorksheetEntry testResultsWorksheet = document.Worksheets.Insert(worksheet);
            return testResultsWorksheet;
        }

        /// <summary>
        /// Thread body that writes the etalon row; it expects an object array of service, answers
        /// worksheet and item list. Columns 1 to 5 get the header texts and column 6 the total
        /// formula. Item i gets the group starting at column 10 + 3i, holding points, comment label
        /// and joined answer, each written to rows 1 and 2.
        /// </summary>
        static void UpdateResultWorksheet(Object paramlist)
        {
            Exception error = null;
            try
            {
                // Returning here still runs the finally block, so listeners get a final 100 report
                // without an error.
                if (!(paramlist is Object[]))
                    return;
                Object[] list = paramlist as Object[];
                SpreadsheetsService ssService = list[0] as SpreadsheetsService;
                WorksheetEntry answerWS = list[1] as WorksheetEntry;
                List<TestItemBase> etalon = list[2] as List<TestItemBase>;


                // Existing cells of rows 1 and 2 are keyed as "row,column". This lets UpdateCell
                // update cells in place and skip unchanged values instead of inserting duplicates.
                Dictionary<string, CellEntry> cellMap = new Dictionary<string, CellEntry>();
                CellQuery query = new CellQuery(answerWS.CellFeedLink);
                CellFeed feed = ssService.Query(query);
                // Base address of the cell feed, used as the insert target for cells that do not
                // exist yet.
                Uri feedUri = new Uri(query.BaseAddress);

                foreach (AtomEntry i in feed.Entries)
                {
                    CellEntry entry = (CellEntry)i;
                    if (entry.Row <= 2)
                        cellMap.Add(GenerateCellKey(entry), entry);
                }

                // Six header columns, then three columns left unwritten, then three per item. With
                // 2 items this is 15, and the last item's answer lands in column 15.
                int nCols = 9 + etalon.Count * 3;
                // The column count is changed only when it differs, which saves an update request.
                // The entry returned by the service replaces the local one.
                if(answerWS.Cols != nCols)
                {
                    answerWS.ColCount.Count = (uint)nCols;
                    answerWS = ssService.Update(answerWS);
                }

                // Progress advances one step per written column, with nCols as the total.
                double totalProgressCount = nCols;
                double progress = 0.0;
                OnResultPageGenerationProgress(progress * 100.0 / totalProgressCount);
                UpdateCell(ssService, feedUri, cellMap, 1, EtalonSchoolId);
                OnResultPageGenerationProgress((++progress) * 100.0 / totalProgressCount);
                UpdateCell(ssService, feedUri, cellMap, 2, EtalonGroupId);
                OnResultPageGenerationProgress((++progress) * 100.0 / totalProgressCount);
                UpdateCell(ssService, feedUri, cellMap, 3, EtalonName);
                OnResultPageGenerationProgress((++progress) * 100.0 / totalProgressCount);
                UpdateCell(ssService, feedUri, cellMap, 4, EtalonStartTime);
                OnResultPageGenerationProgress((++progress) * 100.0 / totalProgressCount);
                UpdateCell(ssService, feedUri, cellMap, 5, EtalonFinishTime);
                OnResultPageGenerationProgress((++progress) * 100.0 / totalProgressCount);
                // The formula in column 6 sums the points columns by relative reference. RC[4]
                // counted from column 6 is column 10, the first item's points.
                string totalScore = GenerateTotalScoreFormula(etalon.Count);
                UpdateCell(ssService, feedUri, cellMap, 6, totalScore);
                OnResultPageGenerationProgress((++progress) * 100.0 / totalProgressCount);
                progress = 10;
                OnResultPageGenerationProgress(progress * 100.0 / totalProgressCount);

                // The same culture formats points here and parses them in UpdateCell and
                // DeserializeTestItems, so numeric cells round-trip.
                CultureInfo invariantCI = GTester.Service.TestService.DefaultCultureInfo;
                for (int i = 0; i < etalon.Count; i++)
                {
                    int column = 10 + i * 3;
                    // The etalon item is serialized against itself, which gives the reference
                    // points and answer for the etalon row. When an item serializes to null, its
                    // three columns stay empty.
                    TestItemSerialized item = etalon[i].SerializeTest(etalon[i]);
                    if (item != null)
                    {
                        UpdateCell(ssService, feedUri, cellMap, column, item.Points.ToString(invariantCI));
                        OnResultPageGenerationProgress((++progress) * 100.0 / totalProgressCount);

                        UpdateCell(ssService, feedUri, cellMap, column + 1, EtalonTeacherComment);
                        OnResultPageGenerationProgress((++progress) * 100.0 / totalProgressCount);

                        string answer = SerializeTestAnswer(item);
                        UpdateCell(ssService, feedUri, cellMap, column + 2, answer);
                        OnResultPageGenerationProgress((++progress) * 100.0 / totalProgressCount);
                    }
                }
            }
            catch (Exception ex)
            {
                error = ex;
            }
            finally
            {
                // Listeners always receive 100 when the thread ends, so the UI never waits on a
                // stalled bar; after an exception the report carries it as Error.
                OnResultPageGenerationProgress(100.0, error);
            }
        }

        /// <summary>
        /// Joins the item's serialized cells with TestCellsSeparator. ["x", "y"] gives "x@$#y", a
        /// single cell is returned unchanged, and no cells give an empty string.
        /// </summary>
        private static string SerializeTestAnswer(TestItemSerialized serialized)
        {
            string result = "";
            bool first = true;
            foreach (string s in serialized.SerializedCells)
            {
                if (!first)
                {
                    result += TestCellsSeparator;
                }
                first = false;
                result += s;
            }
            return result;
        }

        #region Registration worksheet general support
        /// <summary>
        /// Row count used for both new answers sheets and new registration sheets. It is public and
        /// mutable, so a change affects every later sheet creation.
        /// </summary>
        public static int RowsCountInNewAnswerSheet = 5;

        /// <summary>
        /// Thread body that expects an object array of service and document. It inserts a new
        /// registration sheet and writes each header into rows 1 and 2 by direct inserts, at two
        /// progress steps per column (14 for seven headers). A non-array argument returns with no
        /// progress report; an exception ends with a 100 report that carries it.
        /// </summary>
        private static void GenerateRegistrationWorksheet(Object obj)
        {
            try
            {
                if (!(obj is Object[]))
                    return;
                Object[] list = obj as Object[];
                SpreadsheetsService ssService = list[0] as SpreadsheetsService;
                SpreadsheetEntry document = list[1] as SpreadsheetEntry;

                WorksheetEntry worksheet = new WorksheetEntry((uint)RowsCountInNewAnswerSheet, (uint)GTestHelper.RegisterWorksheetColumns.Length, GTestHelper.RegistrationSheetTitle);
                worksheet = document.Worksheets.Insert(worksheet);
                OnResultPageGenerationProgress(0);
                CellQuery query = new CellQuery(worksheet.CellFeedLink);
                Uri feedUri = new Uri(query.BaseAddress);
                double totalCountOfProgress = GTestHelper.RegisterWorksheetColumns.Length * 2;
                double currentProgress = 0;

                CellEntry cellEntry = null;
                for (int i = 0; i < GTestHelper.RegisterWorksheetColumns.Length; i++)
                {
                    {
                        cellEntry = new CellEntry(1, (uint)(i + 1), GTestHelper.RegisterWorksheetColumns[i]);
                        ssService.Insert(feedUri, cellEntry);
                        OnResultPageGenerationProgress((++currentProgress) * 100.0 / totalCountOfProgress);
                    }
                    {
                        cellEntry = new CellEntry(2, (uint)(i + 1), GTestHelper.RegisterWorksheetColumns[i]);
                        ssService.Insert(feedUri, cellEntry);
                        OnResultPageGenerationProgress((++currentProgress) * 100.0 / totalCountOfProgress);
                    }
                }

                OnResultPageGenerationProgress(100.0);
            }
            catch (Exception ex)
            {
                OnResultPageGenerationProgress(100.0, ex);
            }
        }

        /// <summary>
        /// Thread body that expects the service and an existing registration sheet. It reads rows 1
        /// and 2, sets the column count to the header count and the row count to at least three,
        /// then rewrites the headers through UpdateCell so only differing cells are sent. Progress
        /// has headers + 2 steps, nine for seven headers.
        /// </summary>
        private static void UpdateRegistrationWorksheet(Object obj)
        {
            try
            {
                if (!(obj is Object[]))
                    return;
                Object[] list = obj as Object[];
                SpreadsheetsService ssService = list[0] as SpreadsheetsService;
                WorksheetEntry registrationWorksheet = list[1] as WorksheetEntry;

                double totalCountOfProgressStapes = GTestHelper.RegisterWorksheetColumns.Length + 2;
                double currentProgress = 0;
                OnResultPageGenerationProgress(currentProgress*100.0/totalCountOfProgressStapes);

                #region Отримання існуючих ключів
                Dictionary<string, CellEntry> cellMap = new Dictionary<string, CellEntry>();
                CellQuery query = new CellQuery(registrationWorksheet.CellFeedLink);
                CellFeed feed = ssService.Query(query);
                Uri feedUri = new Uri(query.BaseAddress);

                foreach (AtomEntry i in feed.Entries)
                {
                    CellEntry entry = (CellEntry)i;
                    if (entry.Row <= 2)
                        cellMap.Add(GenerateCellKey(entry), entry);
                }
                #endregion Отримання існуючих ключів

                OnResultPageGenerationProgress((++currentProgress) * 100.0 / totalCountOfProgressStapes);
                // Both ColCount and Cols are set before the update, and the returned entry
                // replaces the local one.
                if (registrationWorksheet.Cols != GTestHelper.RegisterWorksheetColumns.Length)
                {
                    registrationWorksheet.ColCount.Count = (uint)GTestHelper.RegisterWorksheetColumns.Length;
                    registrationWorksheet.Cols = (uint)GTestHelper.RegisterWorksheetColumns.Length;
                    registrationWorksheet = ssService.Update(registrationWorksheet);
                }
                // At least three rows leave a row below the two header rows.
                if (registrationWorksheet.Rows < 3)
                {
                    registrationWorksheet.Rows = 3;
                    registrationWorksheet = ssService.Update(registrationWorksheet);
                }
                OnResultPageGenerationProgress((++currentProgress) * 100.0 / totalCountOfProgressStapes);
                for (int i = 0; i < GTestHelper.RegisterWorksheetColumns.Length; i++)
                {
                    UpdateCell(ssService, feedUri, cellMap, i + 1, GTestHelper.RegisterWorksheetColumns[i]);
                    OnResultPageGenerationProgress((++currentProgress) * 100.0 / totalCountOfProgressStapes);
                }
                OnResultPageGenerationProgress(100.0);
            }
            catch (Exception ex)
            {
                OnResultPageGenerationProgress(100.0, ex);
            }
        }

        private static void UpdateCell(SpreadsheetsService ssService, Uri cellInsertUri, Dictionary<string, CellEntry> keyToCellMap, int column, string value)
        {
            // Every header value is written to both row 1 and row 2. In the answer sheet, row 2
            // then becomes the row whose etalon-name column equals EtalonName, which SubmitResult
            // looks up.
            UpdateCell(ssService, cellInsertUri, keyToCellMap, 1, column, value);
            UpdateCell(ssService, cellInsertUri, keyToCellMap, 2, column, value);
        }

        /// <summary>
        /// Updates the cell at row and column when it is in the map and its InputValue differs, and
        /// inserts a new cell when it is not in the map. Values that parse as floating-point
        /// numbers in DefaultCultureInfo also get NumericValue. A formula such as "=RC[4]" does not
        /// parse, so it is sent as input only.
        /// </summary>
        private static void UpdateCell(SpreadsheetsService ssService, Uri cellInsertUri, Dictionary<string, CellEntry> keyToCellMap, int row, int column, string value)
        {
            CellEntry entry = null;
            string key = GenerateCellKey(row, column);
            double numericValue;
            bool isNumeric = double.TryParse(value, NumberStyles.Float, GTester.Service.TestService.DefaultCultureInfo, out numericValue);
            if (keyToCellMap.ContainsKey(key))
            {
                entry = keyToCellMap[key];
                // Equal values send nothing, so rerunning a fill only touches changed cells.
                if (!value.Equals(entry.InputValue))
                {
                    entry.InputValue = value;
                    if (isNumeric)
                        entry.NumericValue = value;
                    entry = ssService.Update(entry);
                }
            }
            else
            {
                entry = new CellEntry((uint)row, (uint)column, value);
                if (isNumeric)
                {
                    entry.NumericValue = value;
                    entry.Value = value;
                }
                entry = ssService.Insert(cellInsertUri, entry);
            }
        }

        private static string GenerateCellKey(CellEntry cell)
        {
            return GenerateCellKey((int)cell.Row, (int)cell.Column);
        }

        /// <summary>
        /// Key format is "row,column"; for example, row 2 and column 10 give "2,10". Both overloads
        /// must produce the same form for map lookups to match.
        /// </summary>
        private static string GenerateCellKey(int row, int column)
        {
            return string.Format("{0},{1}", row, column);
        }

        /// <summary>
        /// True when the column has no stored value or the stored value differs from value.
        /// </summary>
        private static bool HaveToOverwrite(Dictionary<uint, string> cellMap, uint column, string value)
        {
            return !cellMap.ContainsKey(column) || !cellMap[column].Equals(value);
        }
        #endregion Registration worksheet general support

        /// <summary>
        /// Повертає формулу розрахунку рядка загального підсумку за кількістю очікуваних тестів 
        /// (значень тестів для підставляння у формулу)
        /// </summary>
        /// <param name="count">Очікувана кількість тестових комірок 
        /// (у кожного комірку треба внести значення для підставляння у формулу)</param>
        /// <returns>Формула для внесення в комірку загальної кількості одержаних (одерживаних) балів</returns>
        internal static string GenerateTotalScoreFormula(int count)
        {
            // The formula sits in column 6, so RC[4] is column 10 and each further item adds 3.
            // For example, count 3 gives "=RC[4]+RC[7]+RC[10]", and a count of 0 or 1 gives just
            // "=RC[4]".
            string result = "=RC[4]";
            for (int i = 1; i < count; i++ )
            {
                result += "+RC[" + (4 + i * 3).ToString() + "]";
            }
            return result;
        }


        /// <summary>
        /// Scores position by position: each matching answer text earns the etalon points divided
        /// by the etalon answer count. For example, 6 points over 3 answers gives 2 each, so 2
        /// matching positions score 4. A different question text scores 0, and with no etalon
        /// answers the loop does not run, so the result is 0.
        /// </summary>
        private static double CalculateTestScore(TestItemBase userTest, TestItemBase etalonTest)
        {
            if (!userTest.Queston.Equals(etalonTest.Queston))
                return 0;
            double result = 0;
            double pointsForValidAnswer = etalonTest.Points / etalonTest.Answers.Count;
            for (int i = 0; i < userTest.Answers.Count && i < etalonTest.Answers.Count; i++)
            {
                if (userTest.Answers[i].Text.Equals(etalonTest.Answers[i].Text))
                    result += pointsForValidAnswer;
            }
            return result;
        }

        /// <summary>
        /// Reference items set by DecodeTestItems; null until a decode succeeds.
        /// GenerateResultWorksheet, SubmitResult and SerializeTestItems index it in parallel with
        /// the user's items. It is read by the background threads without locking.
        /// </summary>
        private static List<TestItemBase> Etalon = null;

        #region Update Result WS methods
        public static bool IsResultWSGenerated
        {
            get
            {
                // This is true once a started thread has ended. It is false while the thread runs or
                // waits, and before any thread has been started.
                return (fillAnswerWSSheet != null) && !fillAnswerWSSheet.IsAlive;
            }
        }

        /// <summary>
        /// Queries the worksheet feed again and reports whether an answers sheet exists. Any
        /// failure, such as a query error, gives false.
        /// </summary>
        public static bool ResultWSExists(SpreadsheetsService ssService, SpreadsheetEntry document)
        {
            try
            {
                AtomLink link = document.Links.FindService(GDataSpreadsheetsNameTable.WorksheetRel, "application/atom+xml");
                WorksheetQuery wsQuery = new WorksheetQuery(link.HRef.Content);
                WorksheetFeed wsFeed = ssService.Query(wsQuery);
                WorksheetEntry worksheet = GetResultWorksheet(wsFeed);
                return worksheet != null;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Starts GenerateRegistrationWorksheet on a new thread and returns at once. Completion and
        /// errors arrive through ProgressReport.
        /// </summary>
        public static void GenerateRegistrationWorksheet(SpreadsheetsService ssService, SpreadsheetEntry document)
        {
            fillAnswerWSSheet = new Thread(GenerateRegistrationWorksheet);
            fillAnswerWSSheet.Start(new object[] { ssService, document });
        }

        /// <summary>
        /// Starts the registration rewrite on a new thread. Like the other starters, it replaces
        /// fillAnswerWSSheet.
        /// </summary>
        public static void UpdateRegistrationWorksheet(SpreadsheetsService ssService, WorksheetEntry wsRegistration)
        {
            fillAnswerWSSheet = new Thread(UpdateRegistrationWorksheet);
            fillAnswerWSSheet.Start(new object[] { ssService, wsRegistration });
        }

        /// <summary>
        /// Decodes the questions sheet first, which also refreshes Etalon, then fills the given
        /// answers sheet on a background thread with the decoded list. If decoding fails, the list
        /// is null and the thread ends with the resulting exception in its last report.
        /// </summary>
        public static void UpdateResultsWorksheet(SpreadsheetsService ssService, SpreadsheetEntry document, 
                                                  WorksheetEntry wsQuestions, WorksheetEntry wsResults)
        {
            List<TestItemBase> etalon = DecodeTestItems(ssService, wsQuestions);
            fillAnswerWSSheet = new Thread(UpdateResultWorksheet);
            fillAnswerWSSheet.Start(new object[] { ssService, wsResults, etalon });
        }
        #endregion Update Results WS methods

        /// <summary>
        /// Waits for the background thread, then finds the answers sheet and its etalon row. It
        /// appends one row holding the user name, the total formula and each item's points and
        /// joined answer, and returns the summed points. Item i is serialized against Etalon[i], so
        /// Etalon needs at least as many items as testResults.
        /// </summary>
        public static double SubmitResult(SpreadsheetsService ssService, SpreadsheetEntry document, List<TestItemBase> testResults, string Username)
        {
            // The wait allows up to 101 half-second sleeps, about 50 seconds, before it throws. It
            // ends as soon as no thread was started or the last started thread has ended.
            int waitCount = 100;
            while (fillAnswerWSSheet != null && !IsResultWSGenerated)
            {
                System.Threading.Thread.Sleep(500);
                if (waitCount-- <= 0)
                    throw new Exception("Не вдалося дочекатися до завершення створення сторінки результатів!");
            }

            AtomLink link = document.Links.FindService(GDataSpreadsheetsNameTable.WorksheetRel, "application/atom+xml");
            WorksheetQuery wsQuery = new WorksheetQuery(link.HRef.Content);
            WorksheetFeed wsFeed = ssService.Query(wsQuery);
            WorksheetEntry worksheet = GetResultWorksheet(wsFeed);
            if (worksheet == null)
                throw new Exception("Не вдалося отримати сторінки відповідей");

            double gainedTotalScore = 0;

            AtomLink listFeedLink = worksheet.Links.FindService(GDataSpreadsheetsNameTable.ListRel, "application/atom+xml");
            Uri listFeedUri = new Uri(listFeedLink.AbsoluteUri);
            ListQuery lquery = new ListQuery(listFeedLink.AbsoluteUri);
            // Selects the rows whose column, named by the lower-cased EtalonName header, holds the
            // EtalonName text. That matches the etalon row written in row 2.
            lquery.SpreadsheetQuery = string.Format("{0}={1}", GTestHelper.EtalonName.ToLower(), GTestHelper.EtalonName);
            ListFeed feed = ssService.Query(lquery);
            // The etalon row serves only as a template for column names. When no row matches,
            // indexing the empty entry list throws.
            ListEntry schoolEntry = feed.Entries[0] as ListEntry;
            
            ListEntry tuple = new ListEntry();
            ListEntry.Custom column = new ListEntry.Custom();
            // Row cells are laid out as in the answers sheet: element 2 (the etalon name column)
            // gets the user name, element 5 the total formula, and item i its points in element
            // 6 + 3*i and its joined answer two elements further on.
            column.LocalName = schoolEntry.Elements[2].LocalName;
            column.Value = Username;
            tuple.Elements.Add(column);

            column = new ListEntry.Custom();
            column.LocalName = schoolEntry.Elements[5].LocalName;
            column.Value = GenerateTotalScoreFormula(testResults.Count);
            tuple.Elements.Add(column);

            CultureInfo invariantCI = GTester.Service.TestService.DefaultCultureInfo;
            // For item i, points go to element 6 + 3i and the answer to element 8 + 3i; for
            // example, item 1 uses elements 9 and 11. The comment element in between is left out
            // of the new row.
            int idx = 6;
            for (int i = 0; i < testResults.Count; i++, idx += 3)
            {
                TestItemSerialized item = testResults[i].SerializeTest(GTestHelper.Etalon[i]);
                if (item != null)
                {
                    column = new ListEntry.Custom();
                    column.LocalName = schoolEntry.Elements[idx].LocalName;
                    column.Value = item.Points.ToString(invariantCI);
                    // Only items that serialize to non-null add points. The total is summed here
                    // rather than read back from the sheet's formula.
                    gainedTotalScore += item.Points;

                    tuple.Elements.Add(column);
                    column = new ListEntry.Custom();
                    column.LocalName = schoolEntry.Elements[idx + 2].LocalName;
                    column.Value = SerializeTestAnswer(item);
                    tuple.Elements.Add(column);
                }
            }
            // Appends the row through the list feed. The sheet computes column 6 from the formula,
            // while the caller gets gainedTotalScore.
            ssService.Insert(listFeedUri, tuple);
            return gainedTotalScore;
        }

        public static void DeletePage(SpreadsheetsService ssService, WorksheetEntry page)
        {
            ssService.Delete(page);
        }

        /// <summary>
        /// Appends a row whose values are matched by position to the column names of the first data
        /// row, and returns the inserted entry. It returns null when the sheet has no data row to
        /// take names from, or when more values are given than that row has elements.
        /// </summary>
        public static ListEntry InsertLine(SpreadsheetsService service, WorksheetEntry worksheet, params string[] line)
        {
            AtomLink listFeedLink = worksheet.Links.FindService(GDataSpreadsheetsNameTable.ListRel, "application/atom+xml");
            Uri listFeedUri = new Uri(listFeedLink.AbsoluteUri);

            ListQuery query = new ListQuery(listFeedLink.AbsoluteUri);
            ListFeed feed = service.Query(query);

            if (feed.Entries.Count == 0)
                return null;

            ListEntry line0 = feed.Entries[0] as ListEntry;
            if (line0 == null)
                return null;

            if (line0.Elements.Count < line.Length)
                return null;

            #region Convert string[] to List<ListEntry.Custom>
            ListEntry newLine = new ListEntry();
            for (int i = 0; i < line0.Elements.Count && i < line.Length; i++)
            {
                ListEntry.Custom obj = new ListEntry.Custom();
                obj.Value = line[i];
                obj.LocalName = line0.Elements[i].LocalName;
                newLine.Elements.Add(obj);
            }
            #endregion Convert string[] to List<ListEntry.Custom>
            return service.Insert(feed, newLine);
        }

        #region Test Item Parsing methods
        /// <summary>
        /// Maps a type name from a question block to a new empty item, ignoring case. Null or empty
        /// text and unknown names give null, which DecodeTestItems treats as an invalid group.
        /// </summary>
        private static TestItemBase TestItemFactory(string typeSpecification)
        {
            if (string.IsNullOrEmpty(typeSpecification))
                return null;

            if (typeSpecification.ToLower().Equals(ORDERTypeDescriptor))
                return new TestItemOrder();

            if (typeSpecification.ToLower().Equals(INPUTTypeDescriptor))
                return new TestItemInput();

            if (typeSpecification.ToLower().Equals(INSERTTypeDescriptor))
                return new TestItemInsert();

            if (typeSpecification.ToLower().Equals(SELECTTypeDescriptor))
                return new TestItemSelect();

            if (typeSpecification.ToLower().Equals(MULTISELECTTypeDescriptor))
                return new TestItemMultiselect();

            if (typeSpecification.ToLower().Equals(CATEGORIZETypeDescriptor))
                return new TestItemCategorize();

            if (typeSpecification.ToLower().Equals(PICCATEGORIZETypeDescriptor))
                return new TestItemPicCategorize();

            return null;
        }

        /// <summary>
        /// Inverse of TestItemFactory. The checks run in order and the first match wins, so a class
        /// derived from an earlier-checked type would get that earlier name. A null or unrecognized
        /// item gives an empty string.
        /// </summary>
        internal static string TestItemName(TestItemBase testItem)
        {
            if (testItem == null)
                return "";

            if (testItem is TestItemOrder)
                return ORDERTypeDescriptor;

            if (testItem is TestItemInput)
                return INPUTTypeDescriptor;

            if (testItem is TestItemInsert)
                return INSERTTypeDescriptor;
            
            if (testItem is TestItemSelect)
                return SELECTTypeDescriptor; 
            
            if (testItem is TestItemMultiselect)
                return MULTISELECTTypeDescriptor; 
            
            if (testItem is TestItemCategorize)
                return CATEGORIZETypeDescriptor; 
            
            if (testItem is TestItemPicCategorize)
                return PICCATEGORIZETypeDescriptor;

            return "";
        }
        #endregion Test Item Parsing methods

        #region Test Item Serializing methods
        /// <summary>
        /// Builds three strings per item in answers-sheet column order: points at 3i, a null
        /// comment slot at 3i + 1 and the joined answer at 3i + 2. For example, 2 items give 6
        /// entries with slots 1 and 4 null. It returns null when Etalon is missing or its count
        /// differs, or when any item fails to serialize; totalScore may then already hold the
        /// points of the earlier items.
        /// </summary>
        internal static string[] SerializeTestItems(List<TestItemBase> tests, out double totalScore)
        {
            totalScore = 0;
            if (Etalon == null || Etalon.Count != tests.Count)
                return null;
            string[] answerLines = new string[tests.Count * 3];
            CultureInfo invariantCI = GTester.Service.TestService.DefaultCultureInfo;

            for (int i = 0; i < tests.Count; i++)
            {
                TestItemSerialized item = tests[i].SerializeTest(GTestHelper.Etalon[i]);
                if (item == null)
                    return null;
                answerLines[i * 3] = item.Points.ToString(invariantCI);
                answerLines[i * 3 + 2] = SerializeTestAnswer(item);
                totalScore += item.Points;
            }
            return answerLines;
        }

        /// <summary>
        /// Десериализует массив строк, внося результаты в оценку по эталонным тестам.
        /// </summary>
        internal static List<TestItemBase> DeserializeTestItems(List<TestItemBase> etalonTests, string[] tests)
        {
            // Reads the same three-per-item layout, so tests must hold at least 3 entries per
            // etalon item. An unparsable points string leaves Points at 0. Items that fail to
            // deserialize are dropped, so later items move to lower indices in the result.
            List<TestItemBase> userTests = new List<TestItemBase>();

            CultureInfo invariantCI = GTester.Service.TestService.DefaultCultureInfo;

            for (int i = 0; i < etalonTests.Count; i++)
            {
                TestItemBase userTest = DeserializeTestItem(etalonTests[i], tests[i * 3 + 2]);
                if (userTest != null)
                {
                    double userResult = 0;
                    double.TryParse(tests[i * 3], NumberStyles.Float, invariantCI, out userResult);
                    userTest.Points = userResult;
                    userTest.Comment = tests[i * 3 + 1];
                    userTests.Add(userTest);
                }
            }
            return userTests;
        }

        /// <summary>
        /// Splits with StringSplitOptions.None so empty tokens keep their positions; for example,
        /// "a@$#@$#b" gives "a", "" and "b".
        /// </summary>
        private static TestItemBase DeserializeTestItem(TestItemBase etalonTest, string line)
        {
            string[] lineTokens = line.Split(new string[] { TestCellsSeparator }, StringSplitOptions.None);
            return TestItemBase.DeserializeTest(etalonTest, lineTokens);
        }
        #endregion Test Item Serializing methods

        #region Utility methods
        /// <summary>
        /// Returns Guid.Empty for any text the Guid constructor rejects, including null.
        /// </summary>
        internal static Guid TryParseGuid(string value)
        {
            try
            {
                return new Guid( value);
            }
            catch
            {
                return Guid.Empty;
            }
        }
        #endregion Utility methods

        #region Helper-classes

        #region ProgressReportEventArgs
        /// <summary>
        /// Progress is a percentage: each reporter divides the completed steps by its step total
        /// and multiplies by 100, and the end of a run is reported as 100.
        /// </summary>
        public class ProgressReportEventArgs : EventArgs
        {
            public ProgressReportEventArgs(double progress)
            {
                Progress = progress;
            }

            public double Progress { get; set; }

            /// <summary>
            /// The exception that stopped the background work, on its last report; null otherwise.
            /// </summary>
            public Exception Error { get; set; }
        }
        #endregion ProgressReportEventArgs
        #endregion Helper-classes
   }
}
