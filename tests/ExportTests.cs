/*
 * Tests the export button (button1_Click) of the FinancialReport screen, which writes the checked
 * reports into one .fr file. Reports are added through the ReportScreenTests helpers, and Check
 * ticks list items by their text, clearing all others. A successful export is read back with
 * Compresser into one DataSet. Each refusal must show exactly one message, leave no file and leave
 * no queued handler.
 */
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using HATL.Common.DataTransformer;
using Xunit;

namespace ETaxStarTaxGold3Client.Tests
{
    public class ExportTests
    {
        /// <summary>
        /// Items are matched by text, so two listed reports with the same name are both ticked.
        /// </summary>
        internal static void Check(FinancialReport screen, params string[] names)
        {
            foreach (ListViewItem item in Ui.Get<ListView>(screen, "listView1").Items)
                item.Checked = names.Contains(item.Text);
        }

        [Fact]
        public void ExportFrWritesEveryCheckedReportMergedWithItsOwnTempId()
        {
            Ui.Run(ui =>
            {
                FinancialReport screen = ReportScreenTests.Screen();
                ReportScreenTests.Add(ui, screen, "2761", "2024");
                ReportScreenTests.Add(ui, screen, "2781", "2024");
                Check(screen, "小企业会计准则财务报表（年报）", "小企业会计准则财务报表（季报）");
                string file = Path.Combine(ui.Folder, "out.fr");
                ui.Then(Ui.Save(file));
                Ui.Click(screen, "button1_Click");

                Assert.Equal(new[] { "导出成功" }, ui.Messages);
                // The .fr file is a zip archive whose first entry is emport.xml.
                using (ICSharpCode.SharpZipLib.Zip.ZipFile zip = new ICSharpCode.SharpZipLib.Zip.ZipFile(file))
                    Assert.Equal("emport.xml", zip[0].Name);
                DataSet ds = Compresser.DecompressFileToDataSet(file);
                // The merged export holds the reports' COMMON rows and data tables, but no SB_SBZL
                // table.
                Assert.False(ds.Tables.Contains("SB_SBZL"));
                Assert.Equal(new[] { "2761", "2781" }, ds.Tables["COMMON"].Rows.Cast<DataRow>().Select(r => (string)r["ZLZJZL_DM"]).OrderBy(c => c));
                // Each report keeps its own TEMPID, and its data tables (ZCFZB for 2761, LRB for
                // 2781) carry that same TEMPID, which keeps the merged reports apart.
                var tempIds = ds.Tables["COMMON"].Rows.Cast<DataRow>().ToDictionary(r => (string)r["ZLZJZL_DM"], r => (string)r["TEMPID"]);
                Assert.NotEqual(tempIds["2761"], tempIds["2781"]);
                Assert.Equal(tempIds["2761"], ds.Tables["ZCFZB"].Rows[0]["TEMPID"]);
                Assert.Equal(tempIds["2781"], ds.Tables["LRB"].Rows[0]["TEMPID"]);
            });
        }

        [Fact]
        public void ExportFrRefusesAndWritesNothing()
        {
            Ui.Run(ui =>
            {
                // With 33Q2 taken out of this config, exporting it is refused with
                // 导出失败报表33Q2不允许申报.
                File.WriteAllText("config/FilingReportType.config", File.ReadAllText("config/FilingReportType.config").Replace("<Report code=\"33Q2\" />", ""));
                FinancialReport screen = ReportScreenTests.Screen();
                ReportScreenTests.Add(ui, screen, "2713", "2013");
                ReportScreenTests.Add(ui, screen, "2740", "2014");
                // Each of these four years lies just outside the year range named in the matching
                // refusal below.
                ReportScreenTests.Add(ui, screen, "2761", "2012");
                ReportScreenTests.Add(ui, screen, "2781", "2013");
                ReportScreenTests.Add(ui, screen, "33Q2", "2024");
                ReportScreenTests.Add(ui, screen, "33G3", "2024");
                string saved = Directory.GetFiles("Report").Single(f => Compresser.DecompressFileToDataSet(f).Tables["COMMON"].Rows[0]["ZLZJZL_DM"].ToString() == "33G3");
                // A second copy of the saved 33G3 report lists two reports of the same name, and
                // Bind reloads the list so it shows both. This sets up 相同报表每次只能导出一个.
                File.Copy(saved, "Report/second-33G3.fr");
                screen.Bind();

                string file = Path.Combine(ui.Folder, "out.fr");
                foreach (var refusal in new[]
                {
                    new { Checked = new string[0], Dialog = false, Message = "请先选择要导出的报表" },
                    new { Checked = new[] { "企业会计制度财务报表（年报）" }, Dialog = false, Message = "旧版年度财务报表只能申报2012及以前年度，填写2013年度及以后的请使用新版的财务报表" },
                    new { Checked = new[] { "企业会计制度财务报表（季报）" }, Dialog = false, Message = "旧版季度财务报表只能申报2013及以前年度，填写2014年度及以后的请使用新版的财务报表" },
                    new { Checked = new[] { "小企业会计准则财务报表（年报）" }, Dialog = false, Message = "新版财务报表只能申报大于等于2013年度，填写以前年度财务报表的请使用旧版的财务报表" },
                    new { Checked = new[] { "小企业会计准则财务报表（季报）" }, Dialog = false, Message = "新版财务报表季报只能申报大于等于2014年度，填写以前季度财务报表的请使用旧版的财务报表" },
                    new { Checked = new[] { "扣缴个人所得税报告表" }, Dialog = true, Message = "导出失败相同报表每次只能导出一个" },
                    new { Checked = new[] { "企业所得税年度纳税申报表填报表单" }, Dialog = true, Message = "导出失败报表33Q2不允许申报" },
                })
                {
                    ui.Messages.Clear();
                    Check(screen, refusal.Checked);
                    // The first five refusals come before the save dialog opens, so no answer is
                    // queued for them. The last two come after a file is chosen, and still no file
                    // is written.
                    if (refusal.Dialog)
                        ui.Then(Ui.Save(file));
                    Ui.Click(screen, "button1_Click");
                    Assert.Equal(new[] { refusal.Message }, ui.Messages);
                    Assert.Equal(0, ui.Pending);
                    Assert.False(File.Exists(file));
                }
            });
        }
    }
}
