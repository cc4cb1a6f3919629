/*
 * Drives the FinancialReport screen as frmMain hosts it, and supplies helpers that the other test
 * classes reuse. Screen opens a new main window and pulls out its report control. Items reads a
 * combo's displayed texts. Edit builds a Ui step that fills an editor's grids and presses its save
 * button. Add ties these together: it selects a type, queues the step and invokes the add handler.
 * The tests check which types can be added, which saved reports can be modified or exported, and
 * what lands in the compressed .fr files under Report. Calling Screen a second time shows what the
 * screen loads back from disk.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using HATL.TaxStar.Control.UIControls;
using Xunit;

namespace ETaxStarTaxGold3Client.Tests
{
    public class ReportScreenTests
    {
        /// <summary>
        /// The report screen as the main window hosts it.
        /// </summary>
        internal static FinancialReport Screen()
        {
            // Showing the window and pumping messages lets its load handling fill the report
            // screen before the tests read its controls.
            frmMain main = new frmMain();
            main.Show();
            Application.DoEvents();
            return Ui.Get<FinancialReport>(main, "financialReport1");
        }

        internal static string[] Items(FinancialReport screen, string combo)
        {
            ComboBoxNotInput box = Ui.Get<ComboBoxNotInput>(screen, combo);
            // GetItemText gives each item as the combo displays it, so the tests compare report
            // titles rather than the objects behind them.
            return box.Items.Cast<object>().Select(box.GetItemText).ToArray();
        }

        /// <summary>
        /// The editor titled title: change sets its grids' cells, then 保存.
        /// </summary>
        internal static Func<Form, bool> Edit(string title, Action<DataGridView[]> change)
        {
            return form =>
            {
                // Returning false leaves the step queued, so Ui offers it to the next open form
                // instead.
                if (form.Text != title)
                    return false;
                // Ui.All walks nested controls, so grids inside tab pages are found as well.
                change(Ui.All<DataGridView>(form).ToArray());
                // Single throws unless the editor has exactly one save button, and Ui records that
                // as the test's failure.
                Ui.All<System.Windows.Forms.Button>(form).Single(b => b.Text == "保存").PerformClick();
                return true;
            };
        }

        /// <summary>
        /// Adds a report of the type through 添加, setting ND and the given grids' cells.
        /// </summary>
        internal static void Add(Ui ui, FinancialReport screen, string code, string nd, Action<DataGridView[]> change = null)
        {
            ComboBoxNotInput cobAdd = Ui.Get<ComboBoxNotInput>(screen, "cobAdd");
            // Selects by code; the title that Edit waits for is then read from the combo.
            cobAdd.SelectedValue = code;
            ui.Then(Edit(cobAdd.SelectedText, grids =>
            {
                grids.Single(g => g.Name == "COMMON").Rows[0].Cells["ND"].Value = nd;
                if (change != null)
                    change(grids);
            }));
            Ui.Click(screen, "btnAdd_Click");
            // Zero pending steps proves that the editor opened and was answered during the click.
            // A title mismatch would have left the step queued.
            Assert.Equal(0, ui.Pending);
        }

        [Fact]
        public void LoadListsTheTypesToAddAndTheSavedReports()
        {
            Ui.Run(ui =>
            {
                FinancialReport screen = Screen();
                // The configuration offers nine types to add on an empty folder.
                Assert.Equal(9, Items(screen, "cobAdd").Length);
                Assert.Contains("扣缴个人所得税报告表", Items(screen, "cobAdd"));
                Assert.Empty(Items(screen, "cobModify"));
                Assert.False(Ui.Get<Control>(screen, "btnModify").Enabled);
                Assert.False(Ui.Get<Control>(screen, "button1").Enabled);
                Add(ui, screen, "33G3", "2024");

                // A new main window reloads from the Report folder, so these checks see the saved
                // file rather than in-memory state.
                screen = Screen();
                Assert.Equal(new[] { "扣缴个人所得税报告表" }, Items(screen, "cobModify"));
                Assert.Single(Ui.Get<ListView>(screen, "listView1").Items);
                Assert.True(Ui.Get<Control>(screen, "button1").Enabled);
                Assert.True(Ui.Get<Control>(screen, "btnPrint").Visible);
                Assert.Empty(ui.Messages);
            });
        }

        [Fact]
        public void AddSavesTheNewReportAndMovesItToTheModifyAndExportLists()
        {
            Ui.Run(ui =>
            {
                FinancialReport screen = Screen();
                ComboBoxNotInput cobAdd = Ui.Get<ComboBoxNotInput>(screen, "cobAdd");
                cobAdd.SelectedValue = "33G3";
                ui.Then(form =>
                {
                    // Types a name into the first row, then starts the new row with each next one;
                    // abc in SR is refused.
                    DataGridView grid = Ui.All<DataGridView>(form).SingleOrDefault(g => g.Name == "JS_SB_GS_KJGRSDSBGB_NEW_MX");
                    if (grid == null)
                        return false;
                    ((TabControl)grid.Parent.Parent).SelectedTab = (TabPage)grid.Parent;
                    foreach (string name in new[] { "Wang", "Li", "Zhao" })
                    {
                        // The first name overwrites row 0. Each later name is typed into the
                        // new-row placeholder, which commits another row, giving three rows in
                        // total.
                        grid.CurrentCell = grid.Rows[name == "Wang" ? 0 : grid.NewRowIndex].Cells["XM"];
                        grid.BeginEdit(true);
                        grid.EditingControl.Text = name;
                        grid.EndEdit();
                    }
                    grid.CurrentCell = grid.Rows[0].Cells["SR"];
                    grid.BeginEdit(true);
                    grid.EditingControl.Text = "abc";
                    // EndEdit returning false means the SR cell rejected "abc"; the saved XML is
                    // later checked to show the value never reached the file.
                    Assert.False(grid.EndEdit());
                    // Hands the same form to an Edit step, so ND is set and the report is saved.
                    // The step counts as handled only if the title matches.
                    return Edit("扣缴个人所得税报告表", grids => grids.Single(g => g.Name == "COMMON").Rows[0].Cells["ND"].Value = "2024")(form);
                });
                Ui.Click(screen, "btnAdd_Click");

                // The test folder starts with no .fr files, so exactly one must exist after the
                // save.
                string file = Directory.GetFiles("Report", "*.fr").Single();
                DataSet saved = HATL.Common.DataTransformer.Compresser.DecompressFileToDataSet(file);
                DataRow common = saved.Tables["COMMON"].Rows[0];
                Assert.Equal("2024", common["ND"]);
                // The taxpayer name and ID were never typed, so they come from configuration.
                Assert.Equal("石家庄示例商贸有限公司", common["NSRMC"]);
                Assert.Equal("130100000000001", common["NSRSBH"]);
                Assert.Equal(new[] { "Wang", "Li", "Zhao" }, saved.Tables["JS_SB_GS_KJGRSDSBGB_NEW_MX"].Rows.Cast<DataRow>().Select(r => r["XM"] as string));
                Assert.DoesNotContain("abc", saved.GetXml());
                // Once a type is saved it leaves the add list. The AllowExist test below shows
                // that flipping the flag keeps it addable.
                Assert.DoesNotContain("扣缴个人所得税报告表", Items(screen, "cobAdd"));
                Assert.Equal(new[] { "扣缴个人所得税报告表" }, Items(screen, "cobModify"));
                Assert.Equal("扣缴个人所得税报告表", Ui.Get<ListView>(screen, "listView1").Items.Cast<ListViewItem>().Single().Text);
                Assert.True(Ui.Get<Control>(screen, "btnModify").Enabled);
                Assert.Empty(ui.Messages);
            });
        }

        [Fact]
        public void ModifySavesTheChangeUnderTheSameFile()
        {
            Ui.Run(ui =>
            {
                FinancialReport screen = Screen();
                Add(ui, screen, "2761", "2024");
                ComboBoxNotInput cobModify = Ui.Get<ComboBoxNotInput>(screen, "cobModify");
                // Index 0 is the only saved report.
                cobModify.SelectedIndex = 0;
                string shownNd = null;
                ui.Then(Edit("小企业会计准则财务报表（年报）", grids =>
                {
                    DataGridViewCell nd = grids.Single(g => g.Name == "COMMON").Rows[0].Cells["ND"];
                    // Captures the value the editor opened with, proving it loaded the saved year
                    // before the change.
                    shownNd = (string)nd.Value;
                    nd.Value = "2023";
                }));
                Ui.Click(screen, "btnModify_Click");
                Assert.Equal("2024", shownNd);

                // The second edit only reads ND, but Edit still presses save.
                ui.Then(Edit("小企业会计准则财务报表（年报）", grids => shownNd = (string)grids.Single(g => g.Name == "COMMON").Rows[0].Cells["ND"].Value));
                Ui.Click(screen, "btnModify_Click");
                Assert.Equal("2023", shownNd);
                // Still exactly one file, so modifying wrote back over the same file.
                Assert.Single(Directory.GetFiles("Report", "*.fr"));
                Assert.Empty(ui.Messages);
            });
        }
    
        [Fact]
        public void BindKeeps23ZCodesOutAndLetsSavedTypesBeAddedAgainWhenAllowExist()
        {
            Ui.Run(ui =>
            {
                // string.Replace changes every AllowExist="false" in the copied config to true and
                // appends a 23Z1 entry before the closing tag.
                File.WriteAllText(@"config/ReportType.config", File.ReadAllText(@"config/ReportType.config")
                    .Replace("AllowExist=\"false\"", "AllowExist=\"true\"")
                    .Replace("</ReportType>", "<Report code=\"23Z1\" id=\"CWBB_ND\" /></ReportType>"));
                // Adds a name row for 23Z1 to the copied dictionary, so the code has a title to
                // show.
                File.WriteAllText(@"config/ZD_ZLZJZL.xml", File.ReadAllText(@"config/ZD_ZLZJZL.xml")
                    .Replace("</DATA>", "<ZD_ZLZJZL><ZLZJZL_DM>23Z1</ZLZJZL_DM><ZLZJZL_MC>23Z1报表</ZLZJZL_MC></ZD_ZLZJZL></DATA>"));
                // The helper's lookup maps any code to CWBB_ND, giving a 23Z1 data set without
                // going through the screen.
                DataSet saved = new HATL.TaxStar.SBZS.Report.ReportHelper(code => "CWBB_ND").GetData("23Z1", "23Z1报表", "", "", "", "");
                Directory.CreateDirectory("Report");
                // Writes the saved 23Z1 report straight into Report, as if an earlier run had
                // saved it.
                HATL.Common.DataTransformer.Compresser.CompressDataSetToFile("Report/23z1.fr", "23z1.xml", saved);

                FinancialReport screen = Screen();
                // 23Z1 appears neither among the types to add nor, despite its saved file, among
                // the reports to modify.
                Assert.DoesNotContain("23Z1报表", Items(screen, "cobAdd"));
                Assert.Empty(Items(screen, "cobModify"));
                Add(ui, screen, "2761", "2024");
                // With AllowExist true, a type stays addable after it has been saved.
                Assert.Contains("小企业会计准则财务报表（年报）", Items(screen, "cobAdd"));
                Assert.Equal(new[] { "小企业会计准则财务报表（年报）" }, Items(screen, "cobModify"));
            });
        }
    }
}
