/*
 * Fills tax report templates with values from a DataSet and hands the result to Word, to an Excel
 * workbook the user saves, or to a zip that holds that workbook. PrintToWord picks one of two Word
 * routes by report code: it either replaces placeholders in an HTML template using a decompressed
 * mapping table, or it pads a detail table with blank rows and combines XML and XSL configs.
 * PrintToExcel and PrintToZip share the same steps: they open config\<code>.xls in a hidden Excel,
 * read a row range from sheet 7, field mappings from sheet 6 and optional row filters from sheet 8
 * into an ExcelConfig, then write header cells and detail rows on sheet 1 and save a copy.
 * PrintToZip then passes the saved .xls to CompressFileToZip, which packs it into a .zip of the
 * same name and deletes the .xls.
 */
using System;
using System.Collections.Generic;
using System.Text;
using HATL.TaxStar.ZG.Common.Utils;
using HATL.Common.DataTransformer;
using HATL.Common.OfficeHelper;
using System.Reflection;
using System.IO;
using System.Data;
using System.Windows.Forms;
using HATL.TaxStar.Control.Common;
using System.Runtime.InteropServices;
using ETaxStarTaxGold3Client.DataHelper;
using ETaxStarTaxGold3Client.Config;
using System.Security.Cryptography;
using Excel = Microsoft.Office.Interop.Excel;

namespace ETaxStarTaxGold3Client
{
    /// <summary>
    /// Only the members declared static do any work; an instance carries no state.
    /// </summary>
    public class Printer
    {
        public Printer()
        {}

        /// <summary>
        /// Codes whose first character is "3", plus 2356 and 2357, take the XML/XSL route; every
        /// other code fills the HTML template, writes it to a temp file and opens that file through
        /// ConvertToWord. zldm must be non-empty, because Substring(0, 1) throws on an empty
        /// string.
        /// </summary>
        public static void PrintToWord(string zldm, DataSet ds)
        {
            if (zldm.Substring(0, 1) == "3" || zldm == "2356" || zldm == "2357")
            {
                PrintToWordFromXsl(zldm, ds);
            }
            else
            {
                DataTable dt;
                // Maps the report code to the control id that names every config file read below.
                string id = new UserControlHelper().GetUserControlIDFromCode(zldm);


                try
                {
                    // Each mapping row gives a TNAME (table in ds), a COLUMNNAME, and an SJXMC
                    // text that is searched for in the HTML. Any failure while reading it is
                    // turned into the same generic configuration error, and the original exception
                    // is dropped.
                    DataSet dsConfig = Compresser.DecompressFileToDataSet(@"config\" + id + ".Data2Word.cfg.fr");
                    dt = dsConfig.Tables[0];
                }
                catch
                {
                    throw new ApplicationException("配置信息错误");
                }

                StreamReader sr = null;
                StreamWriter sw = null;
                // The name joins a second-resolution timestamp (yyyyMMddHHmmss) with the tick
                // count, so two exports within the same second still get different temp files.
                string path = Path.GetTempPath() + "~" +
                    DateTime.Now.ToString("yyyyMMddHHmmss") + Environment.TickCount.ToString() + ".html";
                try
                {
                    // Template and output both use the system default code page, so the text is
                    // written back in the encoding it was read in.
                    sr = new StreamReader(@"config\" + id + ".Word.html", System.Text.Encoding.Default);
                    sw = new StreamWriter(path, false, System.Text.Encoding.Default);
                    string html = sr.ReadToEnd();
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        // Only the first row of the named table is used; a missing table, column
                        // or row throws and surfaces as the generic configuration error.
                        object value = ds.Tables[dt.Rows[i]["TNAME"].ToString()].Rows[0][dt.Rows[i]["COLUMNNAME"].ToString()];
                        // Decimals become text with two decimals, e.g. 1234.5 gives "1234.50"; the
                        // round trip through double.Parse uses the current culture.
                        if (value.ToString() != "" && value is decimal)
                        {
                            value = double.Parse(value.ToString()).ToString("0.00");
                        }
                        if (value.ToString() != "" && value is DateTime)
                        {
                            // Dates are rewritten as year, month and day, each followed by its
                            // Chinese unit character.
                            value = DateTime.Parse(value.ToString()).ToString("yyyy年MM月dd日");
                        }
                        if (value.ToString() != "" && value is string)
                        {
                            value = value.ToString();
                        }
                        // String.Replace swaps every occurrence of the search text, not only the
                        // first, and the rows are applied in table order.
                        html = html.Replace(dt.Rows[i]["SJXMC"].ToString(), value.ToString());
                    }
                    sw.Write(html);
                    sw.Flush();
                }
                catch
                {
                    throw new ApplicationException("配置信息错误");
                }
                finally
                {
                    // Closing in finally releases both file handles whether or not substitution
                    // succeeded; the writer has to be closed before the path is handed to
                    // ConvertToWord.
                    if (sr != null)
                        sr.Close();
                    if (sw != null)
                        sw.Close();
                }
                // Runs only after the temp file is fully written and closed; a failure above never
                // reaches this call.
                new ConvertToWord().ShowDataWithWord(path);
            }
        }
		
        /// <summary>
        /// Loads the compressed XML and XSL configs for the report's control id, pads the detail
        /// table through AddNullRow, and lets ConvertToWord combine all three. Any failure while
        /// loading or padding becomes the generic configuration error.
        /// </summary>
        private static void PrintToWordFromXsl(string zldm, DataSet ds)
        {
            string id = new UserControlHelper().GetUserControlIDFromCode(zldm);
            byte[] xml = null;
            byte[] xsl = null;
            try
            {
                xml = Compresser.DeCompressFileToByte("config\\" + id + ".xml.cfg.fr");
                xsl = Compresser.DeCompressFileToByte("config\\" + id + ".xsl.cfg.fr");
                ds = AddNullRow(zldm, ds);
            }
            catch
            {
                throw new ApplicationException("配置信息错误");
            }

            new ConvertToWord().CombineXmlAndXsl(xml, xsl, ds);
        }
        //对于通用打印模板的表，如果行数不够最小行数，加上空行保证打印输出完好
        private static DataSet AddNullRow(string zldm, DataSet ds)
        {
            // An empty table name means the report has no table to pad, and ds comes back
            // unchanged. Otherwise blank rows are appended until the count reaches the minimum,
            // e.g. 3 rows with a minimum of 10 get 7 new rows; a table already at or above the
            // minimum is left alone.
            string tableName = new DeclaredReportHelper().GetTableNameForAddNullRow(zldm);
            int minRowCount = ReportMinRowCountConfiguration.GetInstance().GetMinRowCount(zldm);//最小行数
            if (tableName != "")
            {
                while (ds.Tables[tableName].Rows.Count < minRowCount)
                {
                    ds.Tables[tableName].Rows.Add(ds.Tables[tableName].NewRow());
                }
            }
            // Returns the same DataSet instance it was given, now changed in place.
            return ds;
        }

        /// <summary>
        /// Adds derived columns that some templates read, asks for a target .xls, then fills the
        /// template and saves a copy; it returns silently if the dialog is cancelled.
        /// DataColumnCollection.Add throws when the column name already exists, so passing the same
        /// DataSet through here twice fails at the first added column.
        /// </summary>
        public static void PrintToExcel(string zldm, DataSet ds)
        {
            if (ds.Tables.Contains("JS_SB_GS_KJGRSDSBGB_NEW_MX"))
            {
                // Gives every detail row the same fixed flag text in a new SFMXSB column.
                ds.Tables["JS_SB_GS_KJGRSDSBGB_NEW_MX"].Columns.Add("SFMXSB");
                for (int i = 0; i < ds.Tables["JS_SB_GS_KJGRSDSBGB_NEW_MX"].Rows.Count; i++)
                {
                    ds.Tables["JS_SB_GS_KJGRSDSBGB_NEW_MX"].Rows[i]["SFMXSB"] = "是";
                }
            }

            if(ds.Tables.Contains("JS_SB_GS_KJGRSDSBGB_NEW"))
            {
                ds.Tables["JS_SB_GS_KJGRSDSBGB_NEW"].Columns.Add("HY");
                // HY is filled only when the table has at least one row.
                if(ds.Tables["JS_SB_GS_KJGRSDSBGB_NEW"].Rows.Count>0)
                {
                    // Only the exact value "Y" in YBHYBZ selects the first label; any other value,
                    // including empty or DBNull, selects the second.
                    if (ds.Tables["JS_SB_GS_KJGRSDSBGB_NEW"].Rows[0]["YBHYBZ"].ToString() == "Y")
                    {
                        ds.Tables["JS_SB_GS_KJGRSDSBGB_NEW"].Rows[0]["HY"] = "一般行业";
                    }
                    else
                    {
                        ds.Tables["JS_SB_GS_KJGRSDSBGB_NEW"].Rows[0]["HY"] = "特定行业月份申报";
                    }
                }
                // A JBR column that already exists is left as it is; a new one gets "-" in the
                // first row.
                if(!ds.Tables["JS_SB_GS_KJGRSDSBGB_NEW"].Columns.Contains("JBR"))
                {
                    ds.Tables["JS_SB_GS_KJGRSDSBGB_NEW"].Columns.Add("JBR");
                    ds.Tables["JS_SB_GS_KJGRSDSBGB_NEW"].Rows[0]["JBR"] = "-";
                }
            }

            if (ds.Tables.Contains("JS_SB_CCSDSDJBGB_MX"))
            {
                // Every row gets the fixed code 10114 in a new ZSXM_DM column.
                ds.Tables["JS_SB_CCSDSDJBGB_MX"].Columns.Add("ZSXM_DM");
                for (int i = 0; i < ds.Tables["JS_SB_CCSDSDJBGB_MX"].Rows.Count; i++)
                {
                    ds.Tables["JS_SB_CCSDSDJBGB_MX"].Rows[i]["ZSXM_DM"] = "10114";
                }
            }


            // Captured before the dialog because SaveFileDialog can change the current directory.
            // The template is opened from this path, and the directory is restored in finally.
            string path = Environment.CurrentDirectory;
            SaveFileDialog sd = new SaveFileDialog();
            sd.Filter = "excel文件(*.xls)|*.xls";
            string fileName = "";
            // Only code 33G3 gets a suggested file name; for other codes the dialog starts with an
            // empty name.
            if (zldm == "33G3")//扣缴个税
            {
                sd.FileName = "扣缴个人所得税报告表.xls";
            }
            if (sd.ShowDialog() == DialogResult.OK)
            {
                fileName = sd.FileName;
            }
            else
                return;

            Excel.Application app = null;
            Excel.Workbooks wbs = null;
            Excel.Workbook wb = null;
            Excel.Sheets sheets = null;
            Excel.Worksheet sheet = null;
            Excel.Range range = null;
            try
            {
                app = new Excel.Application();
                app.Visible = false;

                wbs = app.Workbooks;
                // The third argument opens the template read-only, so the template file itself is
                // never overwritten; the result leaves through SaveCopyAs.
                wbs.Open(path + @"\config\" + zldm + ".xls", Missing.Value, true, Missing.Value, Missing.Value,
                    Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value);
                // Excel collections are 1-based, so index 1 is the first workbook in this fresh
                // instance.
                wb = wbs[1];
                sheets = wb.Worksheets;

                // Sheet 7 holds the From/To rows of the detail block, sheet 6 the field mappings,
                // and sheet 8, when present, the row filters; sheet 1 is the form that gets
                // filled.
                sheet = sheets[7] as Excel.Worksheet;
                //excel页范围配置
                ExcelConfig cfg = GetExcelConfig(sheet);


                sheet = sheets[6] as Excel.Worksheet;
                //excel页配置
                BuildExcelConfigItem(sheet, cfg);
                
                // Row filters are optional: only a workbook with more than seven sheets has them.
                if (sheets.Count > 7)
                {
                    sheet = sheets[8] as Excel.Worksheet;
                    BuildExcelRowFilterConfigItem(sheet, cfg);
                }

                sheet = sheets[1] as Excel.Worksheet;
                //处理头部数据
                for (int i = 0; i < cfg.Items.Count; i++)
                {
                    // Header items write the first row of their table into a fixed cell address
                    // such as "B3".
                    range = sheet.get_Range(cfg.Items[i].Range, Missing.Value);
                    range.Value2 = ds.Tables[cfg.Items[i].TableName].Rows[0][cfg.Items[i].ColumnName].ToString();
                }

                //处理一行或多行的数据
                if (cfg.MultiRowItems.Count > 0)
                {
                    DataView dv;
                    // With row filters, each filter picks rows from the first multi-row item's
                    // table and writes them into its own fixed band of rows. Without filters, all
                    // rows go into one block starting at cfg.From, and the sheet grows when the
                    // data does not fit.
                    if (cfg.RowFilterItems.Count > 0)
                    {
                        // The filters are applied to the table's shared DefaultView, which is why
                        // the filter is reset to empty after each band.
                        dv = ds.Tables[cfg.MultiRowItems[0].TableName].DefaultView;
                        for (int k = 0; k < cfg.RowFilterItems.Count; k++)
                        {
                            dv.RowFilter = cfg.RowFilterItems[k].RowFilter;
                            if (dv.Count > 0)
                            {
                                // A band holds To - From + 1 rows, e.g. From 10 and To 14 gives 5.
                                // Matching rows beyond that are dropped, and fewer rows fill only
                                // the top of the band.
                                int rowCount = cfg.RowFilterItems[k].To - cfg.RowFilterItems[k].From + 1;
                                if (dv.Count < rowCount)
                                    rowCount = dv.Count;
                                for (int i = 0; i < rowCount; i++)
                                {
                                    for (int j = 0; j < cfg.MultiRowItems.Count; j++)
                                    {
                                        // For multi-row items Range is just a column letter and
                                        // the row number is appended, e.g. "C" with From 10 and i
                                        // = 2 gives C12.
                                        range = sheet.get_Range(cfg.MultiRowItems[j].Range + (i + cfg.RowFilterItems[k].From).ToString());
                                        range.Value = dv[i][cfg.MultiRowItems[j].ColumnName].ToString();
                                    }
                                }
                            }
                            dv.RowFilter = "";
                        }
                    }
                    else
                    {
                        int addRowNumber = 0;
                        // When the data has more rows than the template block, whole row From
                        // ("10:10" for From 10) is copied and inserted that many times, pushing
                        // everything below it down; e.g. block 10..14 (5 rows) with 8 data rows
                        // gets 3 inserted rows.
                        if (ds.Tables[cfg.MultiRowItems[0].TableName].Rows.Count > cfg.TotalRowCount)
                        {
                            for (int i = 0; i < (ds.Tables[cfg.MultiRowItems[0].TableName].Rows.Count - cfg.TotalRowCount); i++)
                            {
                                app.CutCopyMode = Excel.XlCutCopyMode.xlCopy;
                                range = sheet.get_Range(cfg.From.ToString() + ":" + cfg.From.ToString());
                                range.Copy();
                                // Inserting while a copy is pending pastes the copied row, so the
                                // new rows carry the block row's layout.
                                range.Insert(Excel.XlInsertShiftDirection.xlShiftDown);
                            }
                            // Kept so that sum cells placed below the block can be moved down by
                            // the same count.
                            addRowNumber = ds.Tables[cfg.MultiRowItems[0].TableName].Rows.Count - cfg.TotalRowCount;
                        }
                        for (int k = 0; k < cfg.MultiRowItems.Count; k++)
                        {
                            var sum = 0.00;
                            // The row count comes from the first multi-row item's table, so every
                            // other multi-row item's table needs at least that many rows.
                            for (int i = 0; i < ds.Tables[cfg.MultiRowItems[0].TableName].Rows.Count; i++)
                            {
                                range = sheet.get_Range(cfg.MultiRowItems[k].Range + (i + cfg.From).ToString());
                                range.Value = ds.Tables[cfg.MultiRowItems[k].TableName].Rows[i][cfg.MultiRowItems[k].ColumnName].ToString();
                                if (cfg.MultiRowItems[k].IsSum)
                                {
                                    // ValueConverter turns each cell into a double before it is
                                    // added to the total.
                                    sum += ValueConverter.ConvertToDouble(ds.Tables[cfg.MultiRowItems[k].TableName].Rows[i][cfg.MultiRowItems[k].ColumnName]);
                                }
                            }
                            if (cfg.MultiRowItems[k].IsSum)
                            {
                                // Sum cells below the original block end moved down with the
                                // inserted rows, so their row number is raised by addRowNumber;
                                // e.g. row 16 with To 14 and 3 inserted rows becomes 19. Cells at
                                // or above To stay where they are.
                                if (cfg.MultiRowItems[k].SumResultRowNumber > cfg.To)
                                {
                                    cfg.MultiRowItems[k].SumResultRowNumber = cfg.MultiRowItems[k].SumResultRowNumber + addRowNumber;
                                }
                                range = sheet.get_Range(cfg.MultiRowItems[k].SumResultColumn + cfg.MultiRowItems[k].SumResultRowNumber.ToString());
                                range.Value = sum.ToString();
                            }
                        }
                    }
                }

                // Marking the workbook as saved keeps Quit from prompting about unsaved changes,
                // and SaveCopyAs writes the chosen file while the opened template stays as it was.
                wb.Saved = true;
                wb.SaveCopyAs(fileName);
                new DefaultShowMessage().Show("导出Excel成功");

            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                // Errors during cleanup are swallowed so they do not replace the export's own
                // outcome. Quit runs first, then each COM wrapper is released so the hidden Excel
                // process can exit.
                try
                {
                    app.Quit();
                    Marshal.ReleaseComObject(range);
                    Marshal.ReleaseComObject(sheet);
                    Marshal.ReleaseComObject(sheets);
                    Marshal.ReleaseComObject(wb);
                    Marshal.ReleaseComObject(wbs);
                    Marshal.ReleaseComObject(app);
                    GC.Collect();
                }
                catch (Exception)
                {
                    ;
                }
                // Restores the directory captured before the dialog so later relative paths such
                // as config\ still resolve.
                Environment.CurrentDirectory = path;
            }

        }

        /// <summary>
        /// Same data preparation and Excel filling as PrintToExcel, except that no ZSXM_DM column
        /// is added and the suggested name is the zip name for every code. The chosen .zip name
        /// becomes an .xls path in the same folder; the workbook is saved there, and
        /// CompressFileToZip replaces that file with the zip.
        /// </summary>
        public static void PrintToZip(string zldm, DataSet ds)
        {
            if (ds.Tables.Contains("JS_SB_GS_KJGRSDSBGB_NEW_MX"))
            {
                ds.Tables["JS_SB_GS_KJGRSDSBGB_NEW_MX"].Columns.Add("SFMXSB");
                for (int i = 0; i < ds.Tables["JS_SB_GS_KJGRSDSBGB_NEW_MX"].Rows.Count; i++)
                {
                    ds.Tables["JS_SB_GS_KJGRSDSBGB_NEW_MX"].Rows[i]["SFMXSB"] = "是";
                }
            }

            if (ds.Tables.Contains("JS_SB_GS_KJGRSDSBGB_NEW"))
            {
                ds.Tables["JS_SB_GS_KJGRSDSBGB_NEW"].Columns.Add("HY");
                if (ds.Tables["JS_SB_GS_KJGRSDSBGB_NEW"].Rows.Count > 0)
                {
                    if (ds.Tables["JS_SB_GS_KJGRSDSBGB_NEW"].Rows[0]["YBHYBZ"].ToString() == "Y")
                    {
                        ds.Tables["JS_SB_GS_KJGRSDSBGB_NEW"].Rows[0]["HY"] = "一般行业";
                    }
                    else
                    {
                        ds.Tables["JS_SB_GS_KJGRSDSBGB_NEW"].Rows[0]["HY"] = "特定行业月份申报";
                    }
                }
                if (!ds.Tables["JS_SB_GS_KJGRSDSBGB_NEW"].Columns.Contains("JBR"))
                {
                    ds.Tables["JS_SB_GS_KJGRSDSBGB_NEW"].Columns.Add("JBR");
                    ds.Tables["JS_SB_GS_KJGRSDSBGB_NEW"].Rows[0]["JBR"] = "-";
                }
            }

            string path = Environment.CurrentDirectory;
            SaveFileDialog sd = new SaveFileDialog();

            sd.Filter = "Zip文件(*.Zip)|*.Zip";

            string fileName = "";
            sd.FileName = "扣缴个人所得税报告表.Zip";
            if (sd.ShowDialog() == DialogResult.OK)
            {
                fileName = sd.FileName;

                string dirPath = Path.GetDirectoryName(fileName);//获取文件所在路径
                string name = Path.GetFileNameWithoutExtension(fileName);//获取不带扩展名的文件名
                // E.g. choosing folder\report.Zip gives folder\report.xls, from which
                // CompressFileToZip later derives folder\report.zip.
                fileName = dirPath + "\\" + name + ".xls";
            }
            else
                return;

            Excel.Application app = null;
            Excel.Workbooks wbs = null;
            Excel.Workbook wb = null;
            Excel.Sheets sheets = null;
            Excel.Worksheet sheet = null;
            Excel.Range range = null;

            try
            {
                app = new Excel.Application();
                app.Visible = false;

                wbs = app.Workbooks;
                wbs.Open(path + @"\config\" + zldm + ".xls", Missing.Value, true, Missing.Value, Missing.Value,
                    Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value);
                wb = wbs[1];
                sheets = wb.Worksheets;

                // The config sheets are read in the same order and from the same positions as in
                // PrintToExcel.
                sheet = sheets[7] as Excel.Worksheet;
                //excel页范围配置
                ExcelConfig cfg = GetExcelConfig(sheet);

                sheet = sheets[6] as Excel.Worksheet;
                //excel页配置
                BuildExcelConfigItem(sheet, cfg);

                if (sheets.Count>7)
                {
                    sheet = sheets[8] as Excel.Worksheet;
                    BuildExcelRowFilterConfigItem(sheet, cfg);
                }

                sheet = sheets[1] as Excel.Worksheet;
                //处理头部数据
                for (int i = 0; i < cfg.Items.Count; i++)
                {
                    range = sheet.get_Range(cfg.Items[i].Range, Missing.Value);
                    range.Value2 = ds.Tables[cfg.Items[i].TableName].Rows[0][cfg.Items[i].ColumnName].ToString();
                }

                //处理一行或多行的数据
                if (cfg.MultiRowItems.Count > 0)
                {
                    DataView dv;
                    if (cfg.RowFilterItems.Count > 0)
                    {
                        dv = ds.Tables[cfg.MultiRowItems[0].TableName].DefaultView;
                        for (int k = 0; k < cfg.RowFilterItems.Count; k++)
                        {
                            dv.RowFilter = cfg.RowFilterItems[k].RowFilter;
                            if (dv.Count > 0)
                            {
                                int rowCount = cfg.RowFilterItems[k].To - cfg.RowFilterItems[k].From + 1;
                                if (dv.Count < rowCount)
                                    rowCount = dv.Count;
                                for (int i = 0; i < rowCount; i++)
                                {
                                    for (int j = 0; j < cfg.MultiRowItems.Count; j++)
                                    {
                                        range = sheet.get_Range(cfg.MultiRowItems[j].Range + (i + cfg.RowFilterItems[k].From).ToString());
                                        range.Value = dv[i][cfg.MultiRowItems[j].ColumnName].ToString();
                                    }
                                }
                            }
                            dv.RowFilter = "";
                        }
                    }
                    else
                    {
                        int addRowNumber = 0;
                        if (ds.Tables[cfg.MultiRowItems[0].TableName].Rows.Count > cfg.TotalRowCount)
                        {
                            for (int i = 0; i < (ds.Tables[cfg.MultiRowItems[0].TableName].Rows.Count - cfg.TotalRowCount); i++)
                            {
                                app.CutCopyMode = Excel.XlCutCopyMode.xlCopy;
                                range = sheet.get_Range(cfg.From.ToString() + ":" + cfg.From.ToString());
                                range.Copy();
                                range.Insert(Excel.XlInsertShiftDirection.xlShiftDown);
                            }
                            addRowNumber = ds.Tables[cfg.MultiRowItems[0].TableName].Rows.Count - cfg.TotalRowCount;
                        }
                        for (int k = 0; k < cfg.MultiRowItems.Count; k++)
                        {
                            var sum = 0.00;
                            for (int i = 0; i < ds.Tables[cfg.MultiRowItems[0].TableName].Rows.Count; i++)
                            {
                                range = sheet.get_Range(cfg.MultiRowItems[k].Range + (i + cfg.From).ToString());
                                range.Value = ds.Tables[cfg.MultiRowItems[k].TableName].Rows[i][cfg.MultiRowItems[k].ColumnName].ToString();
                                if (cfg.MultiRowItems[k].IsSum)
                                {
                                    sum += ValueConverter.ConvertToDouble(ds.Tables[cfg.MultiRowItems[k].TableName].Rows[i][cfg.MultiRowItems[k].ColumnName]);
                                }
                            }
                            if (cfg.MultiRowItems[k].IsSum)
                            {
                                if (cfg.MultiRowItems[k].SumResultRowNumber > cfg.To)
                                {
                                    cfg.MultiRowItems[k].SumResultRowNumber = cfg.MultiRowItems[k].SumResultRowNumber + addRowNumber;
                                }
                                range = sheet.get_Range(cfg.MultiRowItems[k].SumResultColumn + cfg.MultiRowItems[k].SumResultRowNumber.ToString());
                                range.Value = sum.ToString();
                            }
                        }
                    }
                }

                wb.Saved = true;
                wb.SaveCopyAs(fileName);
                // Must follow SaveCopyAs, because the zip is built from the saved .xls, which is
                // then deleted.
                CompressFileToZip(fileName);
                new DefaultShowMessage().Show("导出成功");
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                try
                {
                    app.Quit();
                    Marshal.ReleaseComObject(range);
                    Marshal.ReleaseComObject(sheet);
                    Marshal.ReleaseComObject(sheets);
                    Marshal.ReleaseComObject(wb);
                    Marshal.ReleaseComObject(wbs);
                    Marshal.ReleaseComObject(app);
                    GC.Collect();
                }
                catch (Exception)
                {
                    ;
                }
                Environment.CurrentDirectory = path;
            }
        }


        #region 压缩文件
        /// <summary>
        /// Writes &lt;folder&gt;\&lt;name&gt;.zip next to fileName, holding one entry named after
        /// the file, then deletes fileName. File.Create overwrites an existing zip of that name.
        /// Any error is rethrown as an ApplicationException that carries only the message.
        /// </summary>
        public static void CompressFileToZip(string fileName)
        {
           

            ICSharpCode.SharpZipLib.Checksum.Crc32 crc32 = new ICSharpCode.SharpZipLib.Checksum.Crc32();
            ICSharpCode.SharpZipLib.Zip.ZipOutputStream s = null;
           

            string dirPath = Path.GetDirectoryName(fileName);//获取文件所在路径
            string name = Path.GetFileNameWithoutExtension(fileName);//获取不带扩展名的文件名
            string zipFile = dirPath + "\\" + name + ".zip";

            try
            {
                //如果文件为只读的把只读去了
                if (File.Exists(fileName))
                {
                    // File.Delete and the ReadWrite open in getFileByte both fail on a read-only
                    // file, so the read-only flag is cleared first.
                    if ((File.GetAttributes(fileName) & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                    {
                        File.SetAttributes(fileName, FileAttributes.Normal);
                    }
                }

                s = new ICSharpCode.SharpZipLib.Zip.ZipOutputStream(File.Create(zipFile));
                // Compression level on the library's 0 to 9 scale.
                s.SetLevel(6);
                // getFileByte appends ".xls" itself, so this reads fileName only when its
                // extension is .xls, as PrintToZip ensures.
                byte[] buffer = getFileByte(dirPath + "\\" + name);

                ICSharpCode.SharpZipLib.Zip.ZipEntry entry = new ICSharpCode.SharpZipLib.Zip.ZipEntry(Path.GetFileName(fileName));
                entry.DateTime = DateTime.Now;
                // Size and CRC are set on the entry before PutNextEntry, both computed from the
                // whole file already held in memory.
                entry.Size = buffer.Length;

                crc32.Reset();
                crc32.Update(buffer);

                entry.Crc = crc32.Value;
                s.PutNextEntry(entry);

                s.Write(buffer, 0, buffer.Length);
                // Finish writes the zip's central directory; Close then also closes the underlying
                // file stream.
                s.Finish();
                s.Close();

                //删除原文件
                File.Delete(fileName);
            }
            catch (Exception ex)
            {
                throw new ApplicationException(ex.Message);
            }

        }

        /// <summary>
        /// 将文件转换成二进制数组
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        public static byte[] getFileByte(string filename)
        {
            try
            {
                // The caller passes the path without extension. The whole file is read by one Read
                // call into a buffer sized to the file's length.
                filename = filename + ".xls";
                FileStream fileStream = new FileStream(filename, FileMode.Open, FileAccess.ReadWrite);
                byte[] bFile = new byte[fileStream.Length];
                fileStream.Read(bFile, 0, bFile.Length);
                fileStream.Close();

                return bFile;
            }
            catch (Exception ex)
            {
                throw new ApplicationException(ex.Message);
            }
        }
        #endregion

        /// <summary>
        /// Per-export settings read from the template. From and To are the first and last sheet
        /// rows of the detail block, and TotalRowCount is their inclusive count. Items are single
        /// cells, MultiRowItems are columns repeated once per data row, and RowFilterItems are
        /// optional bands.
        /// </summary>
        class ExcelConfig
        {
            public int From;
            public int To;
            public int TotalRowCount;
            public List<ExcelConfigItem> Items;
            public List<ExcelConfigItem> MultiRowItems;
            public List<RowFilterConfigItem> RowFilterItems;
        }

        /// <summary>
        /// One mapping row from sheet 6. Range is a full cell address for single items and a column
        /// letter for multi-row items.
        /// </summary>
        class ExcelConfigItem
        {
            public string Range;
            public bool MultiRow;
            public string Format;

            public string TableName;
            public string ColumnName;

            /// <summary>
            /// When IsSum is set, the column total goes to the cell formed by SumResultColumn and
            /// SumResultRowNumber.
            /// </summary>
            public bool IsSum;
            public string SumResultColumn;
            public int SumResultRowNumber;
        }
        /// <summary>
        /// A DataView filter expression plus the inclusive sheet rows its matches fill.
        /// </summary>
        class RowFilterConfigItem
        {
            public int From;
            public int To;
            public string RowFilter;
        }

        /// <summary>
        /// Reads From from A2 and To from B2. If either is missing or is not an integer, the error
        /// is swallowed and the fields not yet set stay 0 (TotalRowCount then 0). The three lists
        /// are created in every case, so callers can add to them.
        /// </summary>
        private static ExcelConfig GetExcelConfig(Excel.Worksheet sheet)
        {
            ExcelConfig cfg = new ExcelConfig();
            try
            {
                Excel.Range range = sheet.get_Range("A2", Missing.Value);
                cfg.From = int.Parse(range.Value2.ToString());
                range = sheet.get_Range("B2", Missing.Value);
                cfg.To = int.Parse(range.Value2.ToString());
                cfg.TotalRowCount = cfg.To - cfg.From + 1;
            }
            catch (Exception)
            {
            }
            cfg.Items = new List<ExcelConfigItem>();
            cfg.MultiRowItems = new List<ExcelConfigItem>();
            cfg.RowFilterItems = new List<RowFilterConfigItem>();
            return cfg;
        }

        private static void BuildExcelConfigItem(Excel.Worksheet sheet, ExcelConfig config)
        {
            Excel.Range range;
            // Scans rows 2 through 289 and stops at the first row whose column A is empty. Column
            // A holds the table, B the column, C the cell or column letter, D "Y" for multi-row, E
            // a format, and F "Y" for a summed column, with G/H giving the sum cell's column and
            // row. B, C and D are read without a null check, so they must be filled on every used
            // row.
            for (int i = 2; i < 290; i++)
            {
                ExcelConfigItem item = new ExcelConfigItem();
                range = sheet.get_Range("A" + i.ToString(), Missing.Value);
                if (range.Value2 == null || string.IsNullOrEmpty(range.Value2.ToString()))
                    return;
                item.TableName = range.Value2.ToString().Trim();


                range = sheet.get_Range("B" + i.ToString(), Missing.Value);
                item.ColumnName = range.Value2.ToString().Trim();

                range = sheet.get_Range("C" + i.ToString(), Missing.Value);
                item.Range = range.Value2.ToString();

                range = sheet.get_Range("D" + i.ToString(), Missing.Value);
                item.MultiRow = (range.Value2.ToString() == "Y");

                range = sheet.get_Range("E" + i.ToString(), Missing.Value);
                if (range.Value2 != null && !string.IsNullOrEmpty(range.Value2.ToString()))
                {
                    item.Format = range.Value2.ToString();
                }
                range = sheet.get_Range("F" + i.ToString(), Missing.Value);
                if (range.Value2 != null && !string.IsNullOrEmpty(range.Value2.ToString()))
                {
                    if (range.Value2.ToString() == "Y")
                    {
                        item.IsSum = true;
                        range = sheet.get_Range("G" + i.ToString(), Missing.Value);
                        item.SumResultColumn = range.Value2.ToString();
                        range = sheet.get_Range("H" + i.ToString(), Missing.Value);
                        item.SumResultRowNumber = int.Parse(range.Value2.ToString());
                    }
                }


                // Each row goes into exactly one of the two lists.
                if (item.MultiRow)
                {
                    config.MultiRowItems.Add(item);
                }
                else
                {
                    config.Items.Add(item);
                }
            }
        }

        private static void BuildExcelRowFilterConfigItem(Excel.Worksheet sheet, ExcelConfig config)
        {
            Excel.Range range;
            // Same scan as BuildExcelConfigItem, rows 2 to 289 until column A is empty. A and B
            // hold integer From/To and C the filter text, and all three are required.
            for (int i = 2; i < 290; i++)
            {
                RowFilterConfigItem item = new RowFilterConfigItem();
                range = sheet.get_Range("A" + i.ToString(), Missing.Value);
                if (range.Value2 == null || string.IsNullOrEmpty(range.Value2.ToString()))
                    return;
                item.From = int.Parse(range.Value2.ToString());

                range = sheet.get_Range("B" + i.ToString(), Missing.Value);
                item.To = int.Parse(range.Value2.ToString());


                range = sheet.get_Range("C" + i.ToString(), Missing.Value);
                item.RowFilter = range.Value2.ToString();

                config.RowFilterItems.Add(item);
            }
        }
    }
}
