// Stand-in for Google's GData spreadsheet client library and the spreadsheet service behind it:
// the spreadsheet entries, feeds and queries the project uses, served in process from the local
// store of SpreadsheetStore instead of the network (see README).
using System;
using System.Collections.Generic;
using System.Globalization;
using Google.GData.Client;

namespace Google.GData.Spreadsheets
{
    public static class GDataSpreadsheetsNameTable
    {
        public const string WorksheetRel = "http://schemas.google.com/spreadsheets/2006#worksheetsfeed";
        public const string ListRel = "http://schemas.google.com/spreadsheets/2006#listfeed";
        public const string CellRel = "http://schemas.google.com/spreadsheets/2006#cellsfeed";
    }

    public class SpreadsheetEntry : AtomEntry
    {
        internal string Key { get; set; }

        public WorksheetFeed Worksheets
        {
            get { return Service.Query(new WorksheetQuery(Links.FindService(GDataSpreadsheetsNameTable.WorksheetRel, null).HRef.Content)); }
        }
    }

    public class ColCountElement
    {
        public uint Count { get; set; }
    }

    public class WorksheetEntry : AtomEntry
    {
        public WorksheetEntry()
        {
            ColCount = new ColCountElement();
        }

        public WorksheetEntry(uint rows, uint cols, string title)
            : this()
        {
            Rows = rows;
            Cols = cols;
            Title.Text = title;
        }

        internal int Id { get; set; }

        public uint Rows { get; set; }
        public ColCountElement ColCount { get; private set; }
        public uint Cols { get { return ColCount.Count; } set { ColCount.Count = value; } }

        public string CellFeedLink
        {
            get { return Links.FindService(GDataSpreadsheetsNameTable.CellRel, null).HRef.Content; }
        }
    }

    public class ListEntry : AtomEntry
    {
        public ListEntry()
        {
            Elements = new List<Custom>();
        }

        public List<Custom> Elements { get; private set; }

        internal int Row { get; set; }

        public class Custom
        {
            public string LocalName { get; set; }
            public string Value { get; set; }
        }
    }

    public class CellEntry : AtomEntry
    {
        public CellEntry()
        {
        }

        public CellEntry(uint row, uint column, string inputValue)
        {
            Row = row;
            Column = column;
            InputValue = inputValue;
        }

        public uint Row { get; set; }
        public uint Column { get; set; }
        public string Value { get; set; }
        public string InputValue { get; set; }
        public string NumericValue { get; set; }
    }

    public class SpreadsheetFeed : AtomFeed { }
    public class WorksheetFeed : AtomFeed { }
    public class ListFeed : AtomFeed { }
    public class CellFeed : AtomFeed { }

    public class SpreadsheetQuery : FeedQuery
    {
        public SpreadsheetQuery() : base(SpreadsheetsService.Root) { }
    }

    public class WorksheetQuery : FeedQuery
    {
        public WorksheetQuery(string uri) : base(uri) { }
    }

    public class ListQuery : FeedQuery
    {
        public ListQuery(string uri) : base(uri) { }

        /// <summary>A filter of the form name=value: only rows whose column name holds value.</summary>
        public string SpreadsheetQuery { get; set; }
    }

    public class CellQuery : FeedQuery
    {
        public CellQuery(string uri) : base(uri) { }
    }

    /// <summary>
    /// The spreadsheet service, answered from the folder named by the environment variable
    /// GDATA_STORE. Feed addresses: gdata://store/{document}/worksheets,
    /// gdata://store/{document}/{worksheet id}/list and .../cells.
    /// </summary>
    public class SpreadsheetsService
    {
        internal const string Root = "gdata://store/";

        readonly SpreadsheetStore store;

        public SpreadsheetsService(string applicationName)
        {
            ApplicationName = applicationName;
            store = new SpreadsheetStore(Environment.GetEnvironmentVariable("GDATA_STORE"));
        }

        public string ApplicationName { get; private set; }

        /// <summary>Sign-in stand-in: the credentials are kept and nothing is checked.</summary>
        public void setUserCredentials(string username, string password)
        {
            UserName = username;
            Password = password;
        }

        internal string UserName { get; private set; }
        internal string Password { get; private set; }

        #region Queries

        public SpreadsheetFeed Query(SpreadsheetQuery query)
        {
            SpreadsheetFeed feed = NewFeed(new SpreadsheetFeed(), Root);
            lock (SpreadsheetStore.Sync)
            {
                foreach (string key in store.GetKeys())
                    feed.Entries.Add(MakeDocumentEntry(store.Load(key)));
            }
            return feed;
        }

        public WorksheetFeed Query(WorksheetQuery query)
        {
            string[] address = Parse(query.BaseAddress);
            WorksheetFeed feed = NewFeed(new WorksheetFeed(), query.BaseAddress);
            lock (SpreadsheetStore.Sync)
            {
                StoredDocument document = store.Load(address[0]);
                foreach (StoredSheet sheet in document.Sheets)
                    feed.Entries.Add(MakeWorksheetEntry(document, sheet));
            }
            return feed;
        }

        public ListFeed Query(ListQuery query)
        {
            string[] address = Parse(query.BaseAddress);
            ListFeed feed = NewFeed(new ListFeed(), query.BaseAddress);
            string filterName = null, filterValue = null;
            // Only one exact name=value test is understood here; the real list feed's structured
            // query also takes comparisons such as > and < and joins tests with and/or.
            if (!string.IsNullOrEmpty(query.SpreadsheetQuery))
            {
                int eq = query.SpreadsheetQuery.IndexOf('=');
                filterName = query.SpreadsheetQuery.Substring(0, eq).Trim();
                filterValue = query.SpreadsheetQuery.Substring(eq + 1).Trim();
            }
            lock (SpreadsheetStore.Sync)
            {
                StoredSheet sheet = store.Load(address[0]).FindSheet(int.Parse(address[1]));
                SortedDictionary<int, string> names = sheet.GetColumnNames();
                for (int row = 2; row <= sheet.Rows; row++)
                {
                    // Blank rows are skipped and reading goes on to the sheet's last row, whereas
                    // the real list feed ends at the first blank row.
                    if (sheet.IsBlankRow(row)) continue;
                    ListEntry entry = MakeListEntry(sheet, names, row, query.BaseAddress);
                    if (filterName == null || entry.Elements.Exists(e => e.LocalName == filterName && e.Value == filterValue))
                        feed.Entries.Add(entry);
                }
            }
            return feed;
        }

        public CellFeed Query(CellQuery query)
        {
            string[] address = Parse(query.BaseAddress);
            CellFeed feed = NewFeed(new CellFeed(), query.BaseAddress);
            lock (SpreadsheetStore.Sync)
            {
                StoredSheet sheet = store.Load(address[0]).FindSheet(int.Parse(address[1]));
                foreach (KeyValuePair<int, SortedDictionary<int, string>> row in sheet.Cells)
                    foreach (int column in row.Value.Keys)
                        feed.Entries.Add(MakeCellEntry(sheet, row.Key, column, query.BaseAddress));
            }
            return feed;
        }

        #endregion

        #region Changes

        public TEntry Insert<TEntry>(AtomFeed feed, TEntry entry) where TEntry : AtomEntry
        {
            return Insert(new Uri(feed.FeedUri), entry);
        }

        /// <summary>
        /// A worksheet goes into a spreadsheet's worksheets feed, a row after the last non-blank
        /// row of a list feed, a cell into its place of a cell feed; the stored entry comes back.
        /// </summary>
        public TEntry Insert<TEntry>(Uri feedUri, TEntry entry) where TEntry : AtomEntry
        {
            string uri = feedUri.AbsoluteUri;
            string[] address = Parse(uri);
            lock (SpreadsheetStore.Sync)
            {
                StoredDocument document = store.Load(address[0]);
                AtomEntry result;
                if (entry is WorksheetEntry)
                {
                    WorksheetEntry worksheet = entry as WorksheetEntry;
                    StoredSheet sheet = new StoredSheet();
                    foreach (StoredSheet other in document.Sheets)
                        sheet.Id = Math.Max(sheet.Id, other.Id);
                    sheet.Id++;
                    sheet.Title = worksheet.Title.Text;
                    sheet.Rows = worksheet.Rows;
                    sheet.Cols = worksheet.Cols;
                    document.Sheets.Add(sheet);
                    result = MakeWorksheetEntry(document, sheet);
                }
                else
                {
                    StoredSheet sheet = document.FindSheet(int.Parse(address[1]));
                    if (entry is ListEntry)
                    {
                        int row = (int)sheet.Rows;
                        while (row > 1 && sheet.IsBlankRow(row)) row--;
                        WriteRow(sheet, row + 1, entry as ListEntry);
                        result = MakeListEntry(sheet, sheet.GetColumnNames(), row + 1, uri);
                    }
                    else
                    {
                        CellEntry cell = entry as CellEntry;
                        sheet.SetInput((int)cell.Row, (int)cell.Column, cell.InputValue ?? cell.Value);
                        result = MakeCellEntry(sheet, (int)cell.Row, (int)cell.Column, uri);
                    }
                }
                store.Save(document);
                return (TEntry)result;
            }
        }

        /// <summary>
        /// Writes a worksheet's title and size, a list row's values by column name, or a cell's
        /// input; the stored entry comes back.
        /// </summary>
        public TEntry Update<TEntry>(TEntry entry) where TEntry : AtomEntry
        {
            string[] address = Parse(entry.FeedUri);
            lock (SpreadsheetStore.Sync)
            {
                StoredDocument document = store.Load(address[0]);
                AtomEntry result;
                if (entry is WorksheetEntry)
                {
                    WorksheetEntry worksheet = entry as WorksheetEntry;
                    StoredSheet sheet = document.FindSheet(worksheet.Id);
                    sheet.Title = worksheet.Title.Text;
                    Resize(sheet, worksheet.Rows, worksheet.Cols);
                    result = MakeWorksheetEntry(document, sheet);
                }
                else
                {
                    StoredSheet sheet = document.FindSheet(int.Parse(address[1]));
                    if (entry is ListEntry)
                    {
                        ListEntry row = entry as ListEntry;
                        WriteRow(sheet, row.Row, row);
                        result = MakeListEntry(sheet, sheet.GetColumnNames(), row.Row, entry.FeedUri);
                    }
                    else
                    {
                        CellEntry cell = entry as CellEntry;
                        sheet.SetInput((int)cell.Row, (int)cell.Column, cell.InputValue);
                        result = MakeCellEntry(sheet, (int)cell.Row, (int)cell.Column, entry.FeedUri);
                    }
                }
                store.Save(document);
                return (TEntry)result;
            }
        }

        /// <summary>
        /// Removes a worksheet; a list row is blanked, so the rows below keep their places.
        /// </summary>
        public void Delete(AtomEntry entry)
        {
            string[] address = Parse(entry.FeedUri);
            lock (SpreadsheetStore.Sync)
            {
                StoredDocument document = store.Load(address[0]);
                if (entry is WorksheetEntry)
                    document.Sheets.Remove(document.FindSheet((entry as WorksheetEntry).Id));
                else if (entry is ListEntry)
                    document.FindSheet(int.Parse(address[1])).Cells.Remove((entry as ListEntry).Row);
                else
                    throw new NotSupportedException("Only worksheets and list rows are deleted.");
                store.Save(document);
            }
        }

        #endregion

        #region Helpers

        static string[] Parse(string uri)
        {
            if (uri == null || !uri.StartsWith(Root))
                throw new ArgumentException("Not a feed of the spreadsheet store: " + uri);
            string[] parts = uri.Substring(Root.Length).Split('/');
            for (int i = 0; i < parts.Length; i++)
                parts[i] = Uri.UnescapeDataString(parts[i]);
            return parts;
        }

        static string DocumentUri(StoredDocument document)
        {
            return Root + Uri.EscapeDataString(document.Key) + "/";
        }

        TFeed NewFeed<TFeed>(TFeed feed, string uri) where TFeed : AtomFeed
        {
            feed.Service = this;
            feed.FeedUri = uri;
            return feed;
        }

        TEntry NewEntry<TEntry>(TEntry entry, string feedUri) where TEntry : AtomEntry
        {
            entry.Service = this;
            entry.FeedUri = feedUri;
            return entry;
        }

        SpreadsheetEntry MakeDocumentEntry(StoredDocument document)
        {
            SpreadsheetEntry entry = NewEntry(new SpreadsheetEntry(), Root);
            entry.Key = document.Key;
            entry.Title.Text = document.Title;
            entry.Links.Add(new AtomLink(GDataSpreadsheetsNameTable.WorksheetRel, "application/atom+xml", DocumentUri(document) + "worksheets"));
            return entry;
        }

        WorksheetEntry MakeWorksheetEntry(StoredDocument document, StoredSheet sheet)
        {
            string sheetUri = DocumentUri(document) + sheet.Id + "/";
            WorksheetEntry entry = NewEntry(new WorksheetEntry(sheet.Rows, sheet.Cols, sheet.Title), DocumentUri(document) + "worksheets");
            entry.Id = sheet.Id;
            entry.Links.Add(new AtomLink(GDataSpreadsheetsNameTable.ListRel, "application/atom+xml", sheetUri + "list"));
            entry.Links.Add(new AtomLink(GDataSpreadsheetsNameTable.CellRel, "application/atom+xml", sheetUri + "cells"));
            return entry;
        }

        ListEntry MakeListEntry(StoredSheet sheet, SortedDictionary<int, string> names, int row, string feedUri)
        {
            ListEntry entry = NewEntry(new ListEntry(), feedUri);
            entry.Row = row;
            foreach (KeyValuePair<int, string> column in names)
            {
                ListEntry.Custom element = new ListEntry.Custom();
                element.LocalName = column.Value;
                element.Value = sheet.GetValue(row, column.Key);
                entry.Elements.Add(element);
            }
            return entry;
        }

        CellEntry MakeCellEntry(StoredSheet sheet, int row, int column, string feedUri)
        {
            CellEntry entry = NewEntry(new CellEntry((uint)row, (uint)column, sheet.GetInput(row, column)), feedUri);
            entry.Value = sheet.GetValue(row, column);
            double number;
            if (double.TryParse(entry.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
                entry.NumericValue = entry.Value;
            return entry;
        }

        static void WriteRow(StoredSheet sheet, int row, ListEntry entry)
        {
            SortedDictionary<int, string> names = sheet.GetColumnNames();
            foreach (ListEntry.Custom element in entry.Elements)
                foreach (KeyValuePair<int, string> column in names)
                    if (column.Value == element.LocalName)
                        sheet.SetInput(row, column.Key, element.Value);
        }

        static void Resize(StoredSheet sheet, uint rows, uint cols)
        {
            foreach (int row in new List<int>(sheet.Cells.Keys))
            {
                if (row > rows)
                {
                    sheet.Cells.Remove(row);
                    continue;
                }
                foreach (int column in new List<int>(sheet.Cells[row].Keys))
                    if (column > cols) sheet.SetInput(row, column, "");
            }
            sheet.Rows = rows;
            sheet.Cols = cols;
        }

        #endregion
    }
}
