/*
 * Checks the upload path from the report screen to the local service folder. Reports are added and
 * checked for upload, and the send handler opens the frmLoginToEI login. LogIn fills that form,
 * submits it, and then runs an after callback on the same form. Received lists the files under
 * EIService/received in the test folder. The tests cover a two-report upload, login refusals, and
 * refusals raised before the login opens.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace ETaxStarTaxGold3Client.Tests
{
    public class UploadTests
    {
        private static Func<Form, bool> LogIn(string user, string password, Action<Form> after)
        {
            return form =>
            {
                if (!(form is frmLoginToEI))
                    return false;
                Ui.Get<TextBox>(form, "txtusername").Text = user;
                Ui.Get<TextBox>(form, "txtpwd").Text = password;
                Ui.Get<Button>(form, "btnOK").PerformClick();
                // Runs after OK has been pressed, so the callback sees the DialogResult that the
                // click left on the form.
                after(form);
                return true;
            };
        }

        private static string[] Received(Ui ui)
        {
            string folder = Path.Combine(ui.Folder, "EIService", "received");
            // Returns an empty array when nothing has been received yet and the folder does not
            // exist.
            return Directory.Exists(folder) ? Directory.GetFiles(folder) : new string[0];
        }

        [Fact]
        public void UploadSendsEveryCheckedReportToTheService()
        {
            Ui.Run(ui =>
            {
                FinancialReport screen = ReportScreenTests.Screen();
                Assert.True(Ui.Get<Control>(screen, "btnSend").Visible);
                ReportScreenTests.Add(ui, screen, "2761", "2024");
                ReportScreenTests.Add(ui, screen, "33G3", "2024");
                ExportTests.Check(screen, "小企业会计准则财务报表（年报）", "扣缴个人所得税报告表");
                bool closed = false;
                // closed becomes true only if the OK click set DialogResult to OK.
                ui.Then(LogIn("test", "123456", form => closed = form.DialogResult == DialogResult.OK));
                Ui.Click(screen, "btnSend_Click");

                Assert.True(closed);
                // Both reports' results arrive in one message.
                Assert.Single(ui.Messages);
                Assert.Contains("小企业会计准则财务报表（年报）：上传成功", ui.Messages[0]);
                Assert.Contains("扣缴个人所得税报告表：上传成功", ui.Messages[0]);
                // The first four characters of each received file name are the report code.
                // Sorting makes the check independent of upload order.
                Assert.Equal(new[] { "2761", "33G3" }, Received(ui).Select(f => Path.GetFileName(f).Substring(0, 4)).OrderBy(c => c));
                Assert.True(Ui.Get<frmLoginToEI>(screen, "loginToEI").upLoader.overFlag);

                // An empty Url in the EI config hides the send button on a freshly loaded screen.
                File.WriteAllText("config/EI.config", "<EI><Url></Url></EI>");
                Assert.False(Ui.Get<Control>(ReportScreenTests.Screen(), "btnSend").Visible);
            });
        }

        [Fact]
        public void UploadLoginRefusesEmptyFieldsAndAWrongPassword()
        {
            Ui.Run(ui =>
            {
                FinancialReport screen = ReportScreenTests.Screen();
                ReportScreenTests.Add(ui, screen, "2761", "2024");
                ExportTests.Check(screen, "小企业会计准则财务报表（年报）");
                bool stayedOpen = true;
                // &= keeps stayedOpen true only if every attempt left DialogResult at None.
                Action<Form> staysOpen = form => stayedOpen &= form.DialogResult == DialogResult.None;
                ui.Then(LogIn("", "123456", staysOpen), LogIn("test", "", staysOpen), LogIn("test", "wrong", form =>
                {
                    staysOpen(form);
                    // Cancel closes the login after the third refusal, so the send click can
                    // return.
                    Ui.Get<Button>(form, "btnCancel").PerformClick();
                }));
                Ui.Click(screen, "btnSend_Click");

                Assert.True(stayedOpen);
                Assert.Equal(new[] { "请输入用户名！", "请输入密码！", "用户名或密码错误" }, ui.Messages);
                Assert.Empty(Received(ui));
            });
        }

        [Fact]
        public void UploadIsRefusedBeforeTheLoginOpens()
        {
            Ui.Run(ui =>
            {
                // Removes 2781 from the filing config so it is refused, and allows saved types to
                // be added again so 33G3 can be saved twice.
                File.WriteAllText("config/FilingReportType.config", File.ReadAllText("config/FilingReportType.config").Replace("<Report code=\"2781\" />", ""));
                File.WriteAllText("config/ReportType.config", File.ReadAllText("config/ReportType.config").Replace("AllowExist=\"false\"", "AllowExist=\"true\""));
                FinancialReport screen = ReportScreenTests.Screen();
                foreach (string code in new[] { "2781", "33Q1", "33YH", "33YG", "33G3", "33G3" })
                    ReportScreenTests.Add(ui, screen, code, "2024");
                bool opened = false;
                // The step accepts a form only if it is the login, so it stays queued and opened
                // stays false unless a login appears.
                ui.Then(form => opened |= form is frmLoginToEI);
                // Four cases: nothing checked; the A-type return without all its companion forms;
                // the duplicated 33G3 title; and a type that may not be filed.
                foreach (var refusal in new[]
                {
                    new { Checked = new string[0], Message = "请先选择要上传的报表" },
                    new { Checked = new[] { "中华人民共和国企业所得税年度纳税申报表（A类）", "企业基础信息表", "企业所得税年度纳税申报表封面" }, Message = "中华人民共和国企业所得税年度纳税申报表（A类）必须同企业基础信息表，企业所得税年度纳税申报表封面，企业所得税年度纳税申报表填报表单一起上传" },
                    new { Checked = new[] { "扣缴个人所得税报告表" }, Message = "相同报表每次只能导出一个" },
                    new { Checked = new[] { "小企业会计准则财务报表（季报）" }, Message = "报表2781不允许申报" },
                })
                {
                    // Each case must produce exactly its own message.
                    ui.Messages.Clear();
                    ExportTests.Check(screen, refusal.Checked);
                    Ui.Click(screen, "btnSend_Click");
                    Assert.Equal(new[] { refusal.Message }, ui.Messages);
                }
                Assert.False(opened);
            });
        }
    }
}
