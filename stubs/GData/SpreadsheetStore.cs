// Stand-in for Google's GData spreadsheet client library and the spreadsheet service behind it:
// the service's storage. The folder named by GDATA_STORE holds one XML file per spreadsheet
// (its title, and its worksheets with their size and cells), read on every query and written on
// every change, under one lock.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Google.GData.Spreadsheets
{
    internal class StoredSheet
    {
        public int Id;
        public string Title;
        public uint Rows;
        public uint Cols;
        // row -> column -> what was entered; empty cells are not kept
        public SortedDictionary<int, SortedDictionary<int, string>> Cells = new SortedDictionary<int, SortedDictionary<int, string>>();

        public string GetInput(int row, int column)
        {
            SortedDictionary<int, string> cells;
            string value;
            if (Cells.TryGetValue(row, out cells) && cells.TryGetValue(column, out value))
                return value;
            return "";
        }

        public void SetInput(int row, int column, string value)
        {
            SortedDictionary<int, string> cells;
            if (!Cells.TryGetValue(row, out cells))
                Cells[row] = cells = new SortedDictionary<int, string>();
            if (string.IsNullOrEmpty(value))
                cells.Remove(column);
            else
                cells[column] = value;
            if (cells.Count == 0)
                Cells.Remove(row);
            if (row > Rows) Rows = (uint)row;
            if (column > Cols) Cols = (uint)column;
        }

        /// <summary>
        /// The shown value: a formula of the form =RC[4]+RC[7]+... is the sum of the cells it
        /// names in the same row (text and empty cells count 0).
        /// </summary>
        public string GetValue(int row, int column)
        {
            return Compute(row, column, 0);
        }

        /// <summary>
        /// Only numbers and same-row RC[n] references joined by + are worked out here, and anything
        /// else gives #ERROR!, whereas the real spreadsheet service evaluates full formulas; e.g.
        /// =RC[1]+2 in column 3 with 5 in column 4 gives 7.
        /// </summary>
        string Compute(int row, int column, int depth)
        {
            string input = GetInput(row, column);
            if (!input.StartsWith("=")) return input;
            double sum = 0;
            foreach (string term in input.Substring(1).Split('+'))
            {
                string t = term.Trim();
                double number;
                if (double.TryParse(t, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
                {
                    sum += number;
                    continue;
                }
                if (!t.StartsWith("RC[") || !t.EndsWith("]")) return "#ERROR!";
                int offset;
                if (!int.TryParse(t.Substring(3, t.Length - 4), out offset)) return "#ERROR!";
                // Past 20 nested references a reference counts as empty, so a circular formula
                // yields a sum here rather than the error the real service reports.
                string value = depth > 20 ? "" : Compute(row, column + offset, depth + 1);
                if (double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
                    sum += number;
            }
            return sum.ToString(CultureInfo.InvariantCulture);
        }

        public bool IsBlankRow(int row)
        {
            return !Cells.ContainsKey(row);
        }

        /// <summary>
        /// The list feed's column names: the header (row 1) lower-cased without spaces, by column,
        /// for the columns with a header; a repeated name gets _2, _3, ...
        /// </summary>
        public SortedDictionary<int, string> GetColumnNames()
        {
            SortedDictionary<int, string> names = new SortedDictionary<int, string>();
            Dictionary<string, int> used = new Dictionary<string, int>();
            for (int column = 1; column <= Cols; column++)
            {
                string name = GetValue(1, column).ToLower().Replace(" ", "");
                if (name.Length == 0) continue;
                int count;
                used.TryGetValue(name, out count);
                used[name] = ++count;
                names[column] = count == 1 ? name : name + "_" + count;
            }
            return names;
        }
    }

    internal class StoredDocument
    {
        public string Key;
        public string Title;
        public List<StoredSheet> Sheets = new List<StoredSheet>();

        public StoredSheet FindSheet(int id)
        {
            foreach (StoredSheet sheet in Sheets)
                if (sheet.Id == id) return sheet;
            throw new ArgumentException("No such worksheet: " + id);
        }
    }

    internal class SpreadsheetStore
    {
        internal static readonly object Sync = new object();

        readonly string folder;

        public SpreadsheetStore(string folder)
        {
            this.folder = folder;
        }

        public List<string> GetKeys()
        {
            if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder))
                throw new InvalidOperationException("GDATA_STORE does not name a spreadsheet store folder: " + folder);
            List<string> keys = new List<string>();
            foreach (string file in Directory.GetFiles(folder, "*.xml"))
                keys.Add(Path.GetFileNameWithoutExtension(file));
            keys.Sort(StringComparer.Ordinal);
            return keys;
        }

        public StoredDocument Load(string key)
        {
            XElement root = XDocument.Load(Path.Combine(folder, key + ".xml")).Root;
            StoredDocument document = new StoredDocument();
            document.Key = key;
            document.Title = (string)root.Attribute("title");
            foreach (XElement ws in root.Elements("worksheet"))
            {
                StoredSheet sheet = new StoredSheet();
                sheet.Id = (int)ws.Attribute("id");
                sheet.Title = (string)ws.Attribute("title");
                sheet.Rows = (uint)ws.Attribute("rows");
                sheet.Cols = (uint)ws.Attribute("cols");
                foreach (XElement row in ws.Elements("row"))
                    foreach (XElement cell in row.Elements("cell"))
                        sheet.SetInput((int)row.Attribute("n"), (int)cell.Attribute("n"), cell.Value);
                document.Sheets.Add(sheet);
            }
            return document;
        }

        public void Save(StoredDocument document)
        {
            XElement root = new XElement("spreadsheet", new XAttribute("title", document.Title));
            foreach (StoredSheet sheet in document.Sheets)
            {
                XElement ws = new XElement("worksheet", new XAttribute("id", sheet.Id), new XAttribute("title", sheet.Title),
                    new XAttribute("rows", sheet.Rows), new XAttribute("cols", sheet.Cols));
                foreach (KeyValuePair<int, SortedDictionary<int, string>> row in sheet.Cells)
                    ws.Add(new XElement("row", new XAttribute("n", row.Key),
                        row.Value.Select(c => new XElement("cell", new XAttribute("n", c.Key), c.Value))));
                root.Add(ws);
            }
            new XDocument(root).Save(Path.Combine(folder, document.Key + ".xml"));
        }
    }
}
