// Stand-in for Microsoft Excel's automation interface (Microsoft.Office.Interop.Excel), which is
// not on this machine: only the members the program calls, reading and writing the .xls file
// through NPOI.
using System.IO;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.SS.Util;

namespace Microsoft.Office.Interop.Excel
{
    public enum XlCutCopyMode
    {
        xlCopy = 1,
        xlCut = 2
    }

    public enum XlInsertShiftDirection
    {
        xlShiftToRight = -4161,
        xlShiftDown = -4121
    }

    public class Application
    {
        private readonly Workbooks workbooks = new Workbooks();

        public bool Visible { get; set; }

        public XlCutCopyMode CutCopyMode { get; set; }

        public Workbooks Workbooks
        {
            get { return workbooks; }
        }

        /// <summary>
        /// Quit does nothing in this stub, whereas Excel's Quit closes the application.
        /// </summary>
        public void Quit()
        {
        }
    }

    public class Workbooks
    {
        private readonly System.Collections.Generic.List<Workbook> opened = new System.Collections.Generic.List<Workbook>();

        public Workbook this[int index]
        {
            get { return opened[index - 1]; }
        }

        /// <summary>
        /// Every argument but fileName is ignored here, unlike Excel, which applies the read-only,
        /// password and other open options.
        /// </summary>
        public Workbook Open(string fileName, object updateLinks, object readOnly, object format, object password,
            object writeResPassword, object ignoreReadOnlyRecommended, object origin, object delimiter, object editable,
            object notify, object converter, object addToMru)
        {
            using (FileStream file = File.OpenRead(fileName))
            {
                Workbook workbook = new Workbook(new HSSFWorkbook(file));
                opened.Add(workbook);
                return workbook;
            }
        }
    }

    public class Workbook
    {
        internal readonly IWorkbook Book;

        internal Workbook(IWorkbook book)
        {
            Book = book;
            Worksheets = new Sheets(this);
        }

        public Sheets Worksheets { get; private set; }

        public bool Saved { get; set; }

        /// <summary>
        /// The row that the last Range.Copy took, for the Insert that follows it.
        /// </summary>
        internal IRow CopiedRow;

        public void SaveCopyAs(string fileName)
        {
            using (FileStream file = File.Create(fileName))
                Book.Write(file, true);
        }
    }

    public class Sheets
    {
        private readonly Workbook workbook;

        internal Sheets(Workbook workbook)
        {
            this.workbook = workbook;
        }

        public object this[int index]
        {
            get { return new Worksheet(workbook, workbook.Book.GetSheetAt(index - 1)); }
        }

        public int Count
        {
            get { return workbook.Book.NumberOfSheets; }
        }
    }

    public class Worksheet
    {
        private readonly Workbook workbook;
        private readonly ISheet sheet;

        internal Worksheet(Workbook workbook, ISheet sheet)
        {
            this.workbook = workbook;
            this.sheet = sheet;
        }

        /// <summary>
        /// A cell such as "B7", or a whole row such as "7:7".
        /// </summary>
        public Range get_Range(object cell1, object cell2 = null)
        {
            // cell2 is ignored here, whereas in Excel it gives the other corner of the range.
            return new Range(workbook, sheet, cell1.ToString());
        }
    }

    public class Range
    {
        private readonly Workbook workbook;
        private readonly ISheet sheet;
        private readonly int row;
        private readonly int column = -1;

        internal Range(Workbook workbook, ISheet sheet, string address)
        {
            this.workbook = workbook;
            this.sheet = sheet;
            if (address.Contains(":"))
            {
                row = int.Parse(address.Split(':')[0]) - 1;
            }
            else
            {
                CellReference reference = new CellReference(address);
                row = reference.Row;
                column = reference.Col;
            }
        }

        public object Value2
        {
            get
            {
                ICell cell = sheet.GetRow(row) == null ? null : sheet.GetRow(row).GetCell(column);
                if (cell == null)
                    return null;
                CellType type = cell.CellType == CellType.Formula ? cell.CachedFormulaResultType : cell.CellType;
                if (type == CellType.Numeric)
                    return cell.NumericCellValue;
                if (type == CellType.Boolean)
                    return cell.BooleanCellValue;
                string text = cell.StringCellValue;
                return text == "" ? null : text;
            }
            set
            {
                IRow target = sheet.GetRow(row) ?? sheet.CreateRow(row);
                ICell cell = target.GetCell(column) ?? target.CreateCell(column);
                // Every value is stored as text here, so a number becomes a string cell, unlike
                // Excel, which keeps it numeric.
                cell.SetCellValue(value == null ? null : value.ToString());
            }
        }

        public object Value
        {
            get { return Value2; }
            set { Value2 = value; }
        }

        public void Copy()
        {
            workbook.CopiedRow = sheet.GetRow(row) ?? sheet.CreateRow(row);
        }

        /// <summary>
        /// Moves this row and those below it down one row, and fills the row that opens with the
        /// copied row.
        /// </summary>
        public void Insert(XlInsertShiftDirection shift)
        {
            IRow source = workbook.CopiedRow;
            int sourceIndex = source.RowNum;
            // The shift argument is ignored and rows always move down, even for xlShiftToRight.
            sheet.ShiftRows(row, sheet.LastRowNum, 1, true, false);
            if (sourceIndex >= row)
                sourceIndex++;
            source = sheet.GetRow(sourceIndex);
            IRow target = sheet.CreateRow(row);
            target.Height = source.Height;
            foreach (ICell cell in source.Cells)
            {
                ICell copy = target.CreateCell(cell.ColumnIndex, cell.CellType);
                copy.CellStyle = cell.CellStyle;
                if (cell.CellType == CellType.Numeric)
                    copy.SetCellValue(cell.NumericCellValue);
                else if (cell.CellType == CellType.String)
                    copy.SetCellValue(cell.StringCellValue);
            }
        }
    }
}
