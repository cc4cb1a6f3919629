/*
 * Starts the client UI. With a command-line argument, it splits the first argument on semicolons,
 * loads the report-type config, and opens the main form only when the fourth segment equals a
 * fixed literal. Without arguments, it stores the executable's path in the registry and shows the
 * login dialog before the main form.
 */
using System;
using System.Windows.Forms;
using System.Xml;
using System.Timers;
using System.Net.Sockets;
using System.Reflection;
using Microsoft.Win32;

namespace ETaxStarTaxGold3Client
{
    static class Program
    {
        /// <summary>
        /// 应用程序的主入口点。
        /// </summary>
        [STAThread]
        static void Main(string[] str)
        {  
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            try
            {
                // An argument with fewer than four segments makes arry[3] throw; that error goes
                // to the message box like any other.
                if (str.Length > 0)
                {
                    string strPara = str[0];
                    string[] arry = strPara.Split(';');
                    XmlDocument xmldoc = new XmlDocument();
                    xmldoc.Load(Application.StartupPath + "\\config\\ReportType.config");
                    if (arry[3] == "jjELMAkGA1UEBhMCQ04xEDAOBgNVBAgTB0ppYW5nWGkxETAPBgNVBAcTCE5hbkNo")
                    {
                        Application.Run(new frmMain());
                    }
                }
                else
                {
                    //启动时将注册表写入可执行程序的路径；无权写入时照常登录
                    try
                    {
                        RegistryKey users = Registry.Users;
                        // CreateSubKey makes sure the key exists, so the writable OpenSubKey that
                        // follows does not return null.
                        users.CreateSubKey(@".DEFAULT\Software\Log");
                        RegistryKey log = users.OpenSubKey(@".DEFAULT\Software\Log", true);
                        Assembly asm = Assembly.GetEntryAssembly();
                        string location = asm.Location;
                        // Stores the entry assembly's full path under the value name xxcj.
                        log.SetValue("xxcj", location);
                    }
                    catch (UnauthorizedAccessException)
                    {
                    }
                    catch (System.Security.SecurityException)
                    {
                    }
                    // The main form runs only when login returns OK; otherwise the application
                    // exits.
                    if (new frmLogin().ShowDialog() == DialogResult.OK)
                    {
                        Application.Run(new frmMain());
                    }
                    else
                    {
                        Application.Exit();
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            
        }
    }
}
