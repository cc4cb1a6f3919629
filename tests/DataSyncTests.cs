/*
 * Tests the 数据同步 dialog end to end against the tax service that config\EI.config points at. Each
 * test opens the dialog from a new frmMain, sets the user, password and report boxes, presses OK,
 * and then checks two things: the messages shown, and the tables written under config. Sync queues
 * a handler with ui.Then that works the dialog once it appears and closes it. It then checks that
 * no queued handler is left and that the main window is enabled again. Request sets every box by
 * name, so any box not listed is cleared. Written reads config\name.xml back and returns its table
 * of the same name.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace ETaxStarTaxGold3Client.Tests
{
    public class DataSyncTests
    {
        /// <summary>
        /// Opens 数据同步 from the main window, hands the dialog to sync and closes it with 关闭;
        /// the main window is usable again.
        /// </summary>
        private static void Sync(Ui ui, Action<frmRequest> sync)
        {
            frmMain main = new frmMain();
            main.Show();
            ui.Then(form =>
            {
                // Any other form is passed over with false; only frmRequest is handed to sync and
                // then closed.
                if (!(form is frmRequest))
                    return false;
                sync((frmRequest)form);
                Ui.Get<Button>(form, "btnCancel").PerformClick();
                return true;
            });
            Ui.Click(main, "mnuRequest_Click");
            Assert.Equal(0, ui.Pending);
            Assert.True(main.Enabled);
        }

        private static void Request(frmRequest form, string user, string password, params string[] boxes)
        {
            foreach (CheckBox box in Ui.All<CheckBox>(form))
                box.Checked = boxes.Contains(box.Name);
            Ui.Get<TextBox>(form, "txtusername").Text = user;
            Ui.Get<TextBox>(form, "txtpwd").Text = password;
            Ui.Get<Button>(form, "btnOK").PerformClick();
        }

        private static DataTable Written(string name)
        {
            DataSet ds = new DataSet();
            ds.ReadXml(Path.Combine("config", name + ".xml"));
            return ds.Tables[name];
        }

        [Fact]
        public void PasswordLoginWritesTheTickedTables()
        {
            Ui.Run(ui =>
            {
                Sync(ui, form => Request(form, "test", "123456", "chkcztd", "chkccs_cl", "chkjzy"));
                // The reports appear in the dialog's own order, one per line, not in the order
                // given to Request, and the list ends with 同步成功！.
                Assert.Equal(new[] { "建筑业纳税申报表\r\n车船税税源明细表（车辆）\r\n城镇土地使用税税源明细表\r\n同步成功！" }, ui.Messages);
                Assert.Equal(new[] { "TD2019001", "TD2019002" }, Written("CZTD").Rows.Cast<DataRow>().Select(r => r["MC"]));
                Assert.Equal(new[] { "冀A12345", "冀A67890" }, Written("CLQK").Rows.Cast<DataRow>().Select(r => r["MC"]));
                Assert.Equal("GC2021001", Written("JZY").Rows[0]["MC"]);
                // chkccs_cb was cleared by Request, so its table CBQK must not be written.
                Assert.False(File.Exists(Path.Combine("config", "CBQK.xml")));
            });
        }

        [Fact]
        public void LandVatTwoWritesBothOfItsDocuments()
        {
            Ui.Run(ui =>
            {
                // This single box fetches two grid documents joined by '|', so one request fills
                // both CJJZ and CZTD.
                Sync(ui, form => Request(form, "test", "123456", "chktdzzs2"));
                Assert.Equal(new[] { "土地增值税纳税申报表(二)\r\n同步成功！" }, ui.Messages);
                Assert.Equal("FY2019001", Written("CJJZ").Rows[0]["MC"]);
                Assert.Equal(2, Written("CZTD").Rows.Count);
            });
        }

        [Fact]
        public void PasswordLoginShowsEachRefusal()
        {
            Ui.Run(ui =>
            {
                Sync(ui, form =>
                {
                    // Each Request gives one message, in this order: nothing ticked, blank user,
                    // blank password, unknown user (300), wrong password (500), missing grid file,
                    // unreadable grid file, missing service folder. A single space counts as
                    // blank.
                    Request(form, "test", "123456");
                    Request(form, " ", "123456", "chkcztd");
                    Request(form, "test", " ", "chkcztd");
                    Request(form, "nobody", "123456", "chkcztd");
                    Request(form, "test", "wrong", "chkcztd");
                    // Without this grid file the service answers with return code 1, and its
                    // rtn_msg items, joined by '|', become the reason 1|查询失败|无此税源信息.
                    File.Delete(Path.Combine("EIService", "130100000000001", "jzyxxGridlb.xml"));
                    Request(form, "test", "123456", "chkjzy");
                    // An unparsable grid makes Fill fail with 600, which the dialog shows as 系统异常.
                    File.WriteAllText(Path.Combine("EIService", "130100000000001", "cztdsyssymxbGridlb.xml"), "<broken>");
                    Request(form, "test", "123456", "chkcztd");
                    // With the folder gone, the EIWebService constructor throws, which gives the
                    // different prefix 同步失败1.
                    Directory.Move("EIService", "EIService.off");
                    Request(form, "test", "123456", "chkcztd");
                });
                Assert.Equal(new[]
                {
                    "请选择一张申报表!", "请输入用户名！", "请输入密码！",
                    "同步失败2，原因为：用户不存在\r\n", "同步失败2，原因为：用户名或密码错误\r\n",
                    "同步失败2，原因为：1|查询失败|无此税源信息\r\n",
                    "同步失败2，原因为：系统异常\r\n", "同步失败1，原因为：无法连接服务EIService\r\n",
                }, ui.Messages);
                // None of the refused requests wrote CZTD, though chkcztd was ticked in most of
                // them.
                Assert.False(File.Exists(Path.Combine("config", "CZTD.xml")));
            });
        }

        [Fact]
        public void CertificateLoginsSignAndTheServiceChecksTheCertificate()
        {
            Ui.Run(ui =>
            {
                Sync(ui, form =>
                {
                    // Blank user and password are accepted here because a certificate box is
                    // ticked. The certificate, random text and signature come from the key files
                    // under CAKeys, and GetCcsWithCA verifies them.
                    Request(form, "", "", "chkHBCA", "chkccs_cb");
                    Request(form, "", "", "chkBJCA", "chkbdc");
                    string users = Path.Combine("EIService", "users.xml");
                    // Dropping the <type>1</type> lines leaves those cert rows without a type. The
                    // Select in GetCcsWithCA then no longer matches them, so the next Beijing
                    // request is refused with 证书未注册.
                    File.WriteAllText(users, string.Join("\n", File.ReadAllLines(users).Where(l => !l.Contains("<type>1</type>"))));
                    Request(form, "", "", "chkBJCA", "chkcjjz");
                });
                Assert.Equal(new[] { "同步成功！", "同步成功！", "同步失败2，原因为：证书未注册\r\n" }, ui.Messages);
                Assert.Equal("130012345", Written("CBQK").Rows[0]["MC"]);
                Assert.Equal("BDC2020001", Written("BDC").Rows[0]["MC"]);
                Assert.False(File.Exists(Path.Combine("config", "CJJZ.xml")));
            });
        }

        [Fact]
        public void TickingOneCertificateClearsTheOtherAndGreysThePassword()
        {
            Ui.Run(ui => Sync(ui, form =>
            {
                CheckBox hebei = Ui.Get<CheckBox>(form, "chkHBCA");
                CheckBox beijing = Ui.Get<CheckBox>(form, "chkBJCA");
                TextBox user = Ui.Get<TextBox>(form, "txtusername");
                TextBox password = Ui.Get<TextBox>(form, "txtpwd");
                hebei.Checked = true;
                Assert.False(user.Enabled || password.Enabled);
                beijing.Checked = true;
                Assert.False(hebei.Checked);
                Assert.False(user.Enabled || password.Enabled);
                // Unticking the only ticked certificate box enables the user and password fields
                // again.
                beijing.Checked = false;
                Assert.True(user.Enabled && password.Enabled);
            }));
        }
    }
}
