/*
 * Exercises the report screen's Excel, zipped and Word exports from start to finish. Each test
 * adds reports through the screen's own add dialog with ReportScreenTests.Add and selects which
 * saved report to export. It then queues Ui.Save to answer the save dialog, invokes the private
 * click handler, and reads the written workbook back with NPOI. Cell turns an A1-style address
 * into the cell's text for comparison. PrintToWord captures the path the printer writes to the
 * console, so the generated document can be read. Every test runs inside Ui.Run, so saved reports
 * and output files stay in that test's own folder.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using ETaxStarTaxGold3Client.Config;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using Xunit;

namespace ETaxStarTaxGold3Client.Tests
{
    public class PrinterTests
    {
        /// <summary>
        /// Adds a 33G3 report with a detail row for each income.
        /// </summary>
        private static void Add33G3(Ui ui, FinancialReport screen, params decimal[] incomes)
        {
            // The lambda runs inside the 33G3 editor before its save button is pressed, so
            // whatever it puts in the grids is what gets saved.
            ReportScreenTests.Add(ui, screen, "33G3", "2024", grids =>
            {
                // The first export test checks column D of the first detail row against this
                // header flag.
                grids.Single(g => g.Name == "JS_SB_GS_KJGRSDSBGB_NEW").Rows[0].Cells["YBHYBZ"].Value = "Y";
                DataGridView detail = grids.Single(g => g.Name == "JS_SB_GS_KJGRSDSBGB_NEW_MX");
                // Removes any rows the editor starts with, so the saved report holds exactly one
                // detail row per income.
                detail.Rows.Clear();
                // Row i gets a name and an ID string both ending in i, and the code "0200" for the
                // first row and "0101" for the rest; the Excel test reads these back as two
                // different income kinds in column B.
                for (int i = 0; i < incomes.Length; i++)
                    detail.Rows.Add("张" + i, "13010019800101000" + i, i == 0 ? "0200" : "0101", incomes[i]);
            });
        }

        /// <summary>
        /// The address must lie in a row the sheet defines; a row that exists without that cell
        /// gives null rather than text.
        /// </summary>
        private static string Cell(ISheet sheet, string address)
        {
            // CellReference parses an address such as "C10" into zero-based row 9 and column 2.
            NPOI.SS.Util.CellReference reference = new NPOI.SS.Util.CellReference(address);
            ICell cell = sheet.GetRow(reference.Row).GetCell(reference.Col);
            return cell == null ? null : cell.ToString();
        }

        [Fact]
        public void ExportExcelFillsTheFormFromTheChosen33G3Report()
        {
            Ui.Run(ui =>
            {
                FinancialReport screen = ReportScreenTests.Screen();
                // A second report type is added first, so the modify combo holds two entries and
                // the chosen one decides what is exported.
                ReportScreenTests.Add(ui, screen, "2761", "2024");
                Add33G3(ui, screen, 1000.5m, 2000m);
                Control btnPrint = Ui.Get<Control>(screen, "btnPrint");
                HATL.TaxStar.Control.UIControls.ComboBoxNotInput cobModify = Ui.Get<HATL.TaxStar.Control.UIControls.ComboBoxNotInput>(screen, "cobModify");
                // Print visibility follows the selected saved report: it is hidden for the
                // financial report and shown for the 33G3 one.
                cobModify.SelectedIndex = ReportScreenTests.Items(screen, "cobModify").ToList().IndexOf("小企业会计准则财务报表（年报）");
                Assert.False(btnPrint.Visible);
                cobModify.SelectedIndex = ReportScreenTests.Items(screen, "cobModify").ToList().IndexOf("扣缴个人所得税报告表");
                Assert.True(btnPrint.Visible);

                string file = Path.Combine(ui.Folder, "out.xls");
                // Queued before the click because the handler opens a modal save dialog, which
                // Ui's timer answers with this step.
                ui.Then(Ui.Save(file));
                Ui.Click(screen, "btnPrint_Click");

                Assert.Equal(new[] { "导出Excel成功" }, ui.Messages);
                ISheet form = new HSSFWorkbook(File.OpenRead(file)).GetSheetAt(0);
                Assert.Equal("石家庄示例商贸有限公司", Cell(form, "B2"));
                Assert.Equal("一般行业", Cell(form, "B3"));
                // The first detail lands on row 5. Incomes 1000.5 and 2000 then total 3000.5,
                // which is checked in C10 below.
                Assert.Equal(new[] { "张0", "劳务报酬所得", "1000.5", "是" }, new[] { "A5", "B5", "C5", "D5" }.Select(a => Cell(form, a)));
                Assert.Equal(new[] { "张1", "工资、薪金所得" }, new[] { "A6", "B6" }.Select(a => Cell(form, a)));
                // With only two details the third template line stays an empty cell rather than a
                // missing one.
                Assert.Equal("", Cell(form, "A7"));
                Assert.Equal("合计", Cell(form, "A10"));
                Assert.Equal("3000.5", Cell(form, "C10"));
            });
        }

        [Fact]
        public void ExportExcelInsertsRowsForMoreDetailsAndMovesTheTotalDown()
        {
            Ui.Run(ui =>
            {
                FinancialReport screen = ReportScreenTests.Screen();
                // Seven incomes 1 to 7, which sum to 28.
                Add33G3(ui, screen, 1, 2, 3, 4, 5, 6, 7);
                // Only one report is saved, so index 0 selects it.
                Ui.Get<HATL.TaxStar.Control.UIControls.ComboBoxNotInput>(screen, "cobModify").SelectedIndex = 0;
                string file = Path.Combine(ui.Folder, "out.xls");
                ui.Then(Ui.Save(file));
                Ui.Click(screen, "btnPrint_Click");

                ISheet form = new HSSFWorkbook(File.OpenRead(file)).GetSheetAt(0);
                // The template has five detail lines (rows 5 to 9) before the total on row 10.
                // Seven details need two more lines, so the total moves from row 10 to row 12.
                Assert.Equal(Enumerable.Range(0, 7).Select(i => "张" + i), Enumerable.Range(5, 7).Select(r => Cell(form, "A" + r)));
                Assert.Equal("合计", Cell(form, "A12"));
                Assert.Equal("28", Cell(form, "C12"));
            });
        }

        [Fact]
        public void CompressedExportZipsTheFilledFormOf33G3AndRefusesOtherTypes()
        {
            Ui.Run(ui =>
            {
                FinancialReport screen = ReportScreenTests.Screen();
                ReportScreenTests.Add(ui, screen, "2761", "2024");
                Add33G3(ui, screen, 100);
                // Only the financial report is checked, so the zip export must refuse it with a
                // single message.
                ExportTests.Check(screen, "小企业会计准则财务报表（年报）");
                Ui.Click(screen, "button2_Click");
                Assert.Equal(new[] { "目前只支持扣缴个人所得税报告表的压缩文件导出！" }, ui.Messages);

                // Clears the refusal so the next assertion sees only the success message.
                ui.Messages.Clear();
                ExportTests.Check(screen, "扣缴个人所得税报告表");
                ui.Then(Ui.Save(Path.Combine(ui.Folder, "out.Zip")));
                Ui.Click(screen, "button2_Click");
                Assert.Equal(new[] { "导出成功" }, ui.Messages);
                // The filled workbook exists only as the archive's first entry; no loose copy is
                // left beside it.
                Assert.False(File.Exists(Path.Combine(ui.Folder, "out.xls")));
                using (ICSharpCode.SharpZipLib.Zip.ZipFile zip = new ICSharpCode.SharpZipLib.Zip.ZipFile(Path.Combine(ui.Folder, "out.zip")))
                {
                    Assert.EndsWith("out.xls", zip[0].Name);
                    ISheet form = new HSSFWorkbook(zip.GetInputStream(zip[0])).GetSheetAt(0);
                    Assert.Equal("张0", Cell(form, "A5"));
                    // With a single income of 100, the total in C10 equals that income.
                    Assert.Equal("100", Cell(form, "C10"));
                }
            });
        }

        /// <summary>
        /// Printer.PrintToWord reports its output file on the console. This helper swaps
        /// Console.Out for a StringWriter, restores the original in finally even when printing
        /// throws, and reads the file named by the trimmed captured text.
        /// </summary>
        private static string PrintToWord(string code, DataSet ds)
        {
            TextWriter console = Console.Out;
            StringWriter printed = new StringWriter();
            Console.SetOut(printed);
            try
            {
                Printer.PrintToWord(code, ds);
            }
            finally
            {
                Console.SetOut(console);
            }
            return File.ReadAllText(printed.ToString().Trim());
        }

        private static DataSet NewReport(string code)
        {
            // Builds a fresh report data set for the code through the configured report helper,
            // with fixed taxpayer values that the printed headers are checked against.
            return new ReportTypeConfiguration().GetReportHelper().GetData(code, code, "13010000001", "石家庄示例商贸有限公司", "1", "130100000000001");
        }

        [Fact]
        public void PrintToWordFillsTheFinancialReportsHtmlTemplate()
        {
            Ui.Run(ui =>
            {
                DataSet ds = NewReport("2761");
                // 1234.5 is expected back as "1234.50", so amounts print with two decimals.
                ds.Tables["ZCFZB"].Rows[0]["HBZJ"] = 1234.5m;
                ds.Tables["ZCFZB"].Rows[0]["TBRQ"] = new DateTime(2025, 1, 31);
                string doc = PrintToWord("2761", ds);
                Assert.Contains("纳税人名称：石家庄示例商贸有限公司", doc);
                Assert.Contains("<td>1234.50</td>", doc);
                // At least one unset field prints as an empty cell.
                Assert.Contains("<td></td>", doc);
                Assert.Contains("填表日期：2025年01月31日", doc);
                // The test treats any '[' left in the output as a template field that was not
                // filled.
                Assert.DoesNotContain("[", doc);

                // The 2781 report has no print template configured, and the call is expected to
                // throw ApplicationException with the configuration-error message.
                ApplicationException missing = Assert.Throws<ApplicationException>(() => Printer.PrintToWord("2781", NewReport("2781")));
                Assert.Equal("配置信息错误", missing.Message);
            });
        }

        [Fact]
        public void PrintToWordPadsThe33G3DetailsToTheMinimumRowsOnly()
        {
            Ui.Run(ui =>
            {
                DataSet ds = NewReport("33G3");
                ds.Tables["JS_SB_GS_KJGRSDSBGB_NEW_MX"].Rows[0]["XM"] = "张三";
                string doc = PrintToWord("33G3", ds);
                Assert.Contains("<td>张三</td>", doc);
                // One filled detail row still yields 11 table rows, which the test reads as one
                // header row plus detail rows padded to ten.
                Assert.Equal(1 + 10, Regex.Matches(doc, "<tr>").Count);

                // Eleven more rows raise the count by exactly eleven, to 22, so rows beyond the
                // minimum are printed without extra padding.
                for (int i = 0; i < 11; i++)
                    ds.Tables["JS_SB_GS_KJGRSDSBGB_NEW_MX"].Rows.Add(ds.Tables["JS_SB_GS_KJGRSDSBGB_NEW_MX"].NewRow());
                Assert.Equal(1 + 21, Regex.Matches(PrintToWord("33G3", ds), "<tr>").Count);
            });
        }
    }
}
