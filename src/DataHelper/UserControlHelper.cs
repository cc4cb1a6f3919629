/*
 * Maps report codes to their configured ids and edits a report DataSet in a modal window.
 * ShowReport copies each table into an unbound grid on its own tab. It checks each edited cell
 * against the column's type, and on 保存 it rebuilds every table from its grid and compresses the
 * whole set to Report\<guid>.fr.
 */
using System;
using System.Data;
using System.IO;
using System.Windows.Forms;
using ETaxStarTaxGold3Client.Config;
using HATL.Common.DataTransformer;
using HATL.TaxStar.SBZS.Report;

namespace ETaxStarTaxGold3Client.DataHelper
{
    public class UserControlHelper
    {
        /// <summary>
        /// The ID that config\ReportType.config gives the code: the name of its schema and
        /// templates.
        /// </summary>
        public string GetUserControlIDFromCode(string code)
        {
            // ReportType.config is read again on each call, and an unlisted code throws
            // ApplicationException.
            return new ReportTypeConfiguration().GetID(code);
        }

        /// <summary>
        /// Opens the report in a modal editor titled with its name, a grid per table. 保存 writes
        /// Report\&lt;guid&gt;.fr and closes the editor.
        /// </summary>
        public void ShowReport(string code, DataSet ds, string name, string guid, string taxPaymentFoundationMode, bool isModify)
        {
            using (Form editor = new Form())
            {
                editor.Text = name;
                editor.Size = new System.Drawing.Size(800, 600);
                editor.StartPosition = FormStartPosition.CenterParent;
                TabControl tables = new TabControl();
                tables.Dock = DockStyle.Fill;
                foreach (DataTable table in ds.Tables)
                {
                    TabPage page = new TabPage(table.TableName);
                    DataGridView grid = new DataGridView();
                    // The grid takes the table's name so the save handler can find its table with
                    // ds.Tables[grid.Name].
                    grid.Name = table.TableName;
                    grid.Dock = DockStyle.Fill;
                    // New rows can be typed in; the grid's placeholder new row is skipped when
                    // saving.
                    grid.AllowUserToAddRows = true;
                    // Filled from the table and written back at 保存: under Mono a grid bound to it
                    // adds an empty row for each row added through its new row.
                    foreach (DataColumn column in table.Columns)
                        grid.Columns.Add(column.ColumnName, column.ColumnName);
                    foreach (DataRow row in table.Rows)
                        grid.Rows.Add(row.ItemArray);
                    // A blank cell always passes. Any other text is assigned to a throwaway row of
                    // the same table that is never added. If the column type rejects it with
                    // ArgumentException, for example "abc" in an integer column, the edit is
                    // cancelled and the cell keeps focus.
                    grid.CellValidating += delegate(object sender, DataGridViewCellValidatingEventArgs e)
                    {
                        if ("".Equals(e.FormattedValue))
                            return;
                        try
                        {
                            table.NewRow()[e.ColumnIndex] = e.FormattedValue;
                        }
                        catch (ArgumentException)
                        {
                            e.Cancel = true;
                        }
                    };
                    page.Controls.Add(grid);
                    tables.TabPages.Add(page);
                }
                Button save = new Button();
                save.Text = "保存";
                save.Dock = DockStyle.Bottom;
                save.Height = 27;
                save.Click += delegate
                {
                    foreach (TabPage page in tables.TabPages)
                    {
                        DataGridView grid = (DataGridView)page.Controls[0];
                        // Commits a cell still being edited so its value is in the row before
                        // copying.
                        grid.EndEdit();
                        DataTable table = ds.Tables[grid.Name];
                        // Each table is replaced wholesale: its old rows are dropped and rebuilt
                        // in grid order.
                        table.Rows.Clear();
                        foreach (DataGridViewRow row in grid.Rows)
                        {
                            if (row.IsNewRow)
                                continue;
                            DataRow added = table.NewRow();
                            foreach (DataGridViewCell cell in row.Cells)
                                added[cell.ColumnIndex] = cell.Value == null || "".Equals(cell.Value) ? DBNull.Value : cell.Value;
                            table.Rows.Add(added);
                        }
                    }
                    // Does nothing when the folder already exists; File.Create then overwrites any
                    // earlier file for this guid.
                    Directory.CreateDirectory(ReportHelper.ReportFolder);
                    Compresser.CompressDataSetToFile(Path.Combine(ReportHelper.ReportFolder, guid + ".fr"), guid + ".xml", ds);
                    // Setting DialogResult closes the modal editor; closing it any other way
                    // leaves ds untouched.
                    editor.DialogResult = DialogResult.OK;
                };
                editor.Controls.Add(tables);
                editor.Controls.Add(save);
                editor.ShowDialog();
            }
        }
    }
}
