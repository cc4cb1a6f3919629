/*
 * Launches the program through its real entry point and answers the windows it opens with Ui
 * steps. LogIn fills the login form's password and presses OK. The tests cover refused passwords,
 * a registry that refuses writes, a start that fails, and arguments that lack the launch key. The
 * program runs on Ui's STA thread, so the timer keeps answering its forms while it runs.
 */
using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace ETaxStarTaxGold3Client.Tests
{
    public class StartTests
    {
        private static void Main(params string[] args)
        {
            // The entry point takes a string array, so args is wrapped as the single element of
            // the parameter array.
            typeof(frmMain).Assembly.EntryPoint.Invoke(null, new object[] { args });
        }

        private static System.Func<Form, bool> LogIn(string password)
        {
            return form =>
            {
                // Declines any form that is not the login, leaving the step queued.
                if (!(form is frmLogin))
                    return false;
                Ui.Get<TextBox>(form, "txtpwd").Text = password;
                Ui.Get<Button>(form, "btnOK").PerformClick();
                return true;
            };
        }

        [Fact]
        public void StartShowsLoginAndOnlyTheRightPasswordOpensTheMainWindow()
        {
            Ui.Run(ui =>
            {
                bool loginOpenAfterRefusals = false;
                string shownTaxpayer = null;
                // Steps run in order: an empty password, a wrong one, then a check that the login
                // is still open after exactly two messages before the right password, and last a
                // step that reads the main window.
                ui.Then(LogIn(""), LogIn("wrong"), form =>
                {
                    loginOpenAfterRefusals = form is frmLogin && ui.Messages.Count == 2;
                    return LogIn("123456")(form);
                }, form =>
                {
                    if (!(form is frmMain))
                        return false;
                    // Reads the taxpayer name from the single report control's configuration, then
                    // closes the main window.
                    shownTaxpayer = Ui.All<FinancialReport>(form).Single().ReportConfiguration.taxpayerName;
                    form.Close();
                    return true;
                });
                Main();
                Assert.Equal(new[] { "请输入密码！", "密码错误！" }, ui.Messages);
                Assert.True(loginOpenAfterRefusals);
                Assert.Equal("石家庄示例商贸有限公司", shownTaxpayer);
            });
        }

        [Fact]
        public void StartShowsLoginWhenTheRegistryRefusesTheProgramsPath()
        {
            // Mono keeps Registry.Users under its machine store; under /sys the store refuses the
            // write as Windows does for a user who is no administrator.
            Type keys = typeof(object).Assembly.GetType("Microsoft.Win32.KeyHandler");
            // Reflects into Mono's registry KeyHandler: the machine_store field, its current path
            // saved for restoring, and reopen, which clears the cached key handlers so the next
            // registry access uses the new store.
            FieldInfo store = keys.GetField("machine_store", BindingFlags.Static | BindingFlags.NonPublic);
            string saved = (string)keys.GetProperty("MachineStore", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
            Action reopen = () => ((Hashtable)keys.GetField("key_to_handler", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null)).Clear();
            // Points the store at /sys, where the registry write is refused.
            store.SetValue(null, "/sys");
            reopen();
            try
            {
                Ui.Run(ui =>
                {
                    bool opened = false;
                    ui.Then(LogIn("123456"), form =>
                    {
                        opened = form is frmMain;
                        form.Close();
                        return opened;
                    });
                    Main();
                    Assert.True(opened);
                    Assert.Empty(ui.Messages);
                });
            }
            finally
            {
                // Restores the store and clears the cache even when the test fails, so later tests
                // use the normal registry.
                store.SetValue(null, saved);
                reopen();
            }
        }

        [Fact]
        public void StartThatFailsSaysWhy()
        {
            Ui.Run(ui =>
            {
                // Only the count of messages is checked: the failed start must explain itself
                // exactly once.
                Main("no-fields");
                Assert.Single(ui.Messages);
            });
        }

        [Fact]
        public void StartWithArgumentsWithoutTheLaunchKeyOpensNoWindow()
        {
            Ui.Run(ui =>
            {
                ui.Then(form => form is frmMain || form is frmLogin);
                // Four semicolon-separated parts, the last of which is not the launch key.
                Main("a;b;c;not-the-key");
                // The queued step is still pending, so neither the login nor the main window ever
                // appeared.
                Assert.Equal(1, ui.Pending);
                Assert.Empty(Application.OpenForms.Cast<Form>());
            });
        }
    }
}
