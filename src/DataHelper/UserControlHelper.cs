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
                    grid.Name = table.TableName;
                    grid.Dock = DockStyle.Fill;
                    grid.AllowUserToAddRows = true;
                    grid.DataSource = table;
                    grid.CellEndEdit += delegate { grid.BindingContext[table].EndCurrentEdit(); };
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
                        ((DataGridView)page.Controls[0]).EndEdit();
                    Directory.CreateDirectory(ReportHelper.ReportFolder);
                    Compresser.CompressDataSetToFile(Path.Combine(ReportHelper.ReportFolder, guid + ".fr"), guid + ".xml", ds);
                    editor.DialogResult = DialogResult.OK;
                };
                editor.Controls.Add(tables);
                editor.Controls.Add(save);
                editor.ShowDialog();
            }
        }
    }
}
