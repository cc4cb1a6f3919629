// Stand-in for the tax service and the maker's client for it (HATL.OfflineClient.EIWebServiceHelper).
// The service is not reachable here: EIWebService works on the folder that config\EI.config
// names, which holds users.xml (users with password and taxpayer, registered CA certificates),
// a folder of tax-source grids for each taxpayer, and received/ for uploaded reports.
using System;
using System.Data;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Xml;

namespace HATL.OfflineClient.EIWebServiceHelper
{
    public class UnKnownException : Exception
    {
        public UnKnownException(string message) : base(message)
        {
        }
    }

    public class EIWebService
    {
        public class LxResponse
        {
            public string resultCode;
            public string responseXml;
        }

        private readonly string folder;
        private readonly DataSet users = new DataSet();

        public EIWebService(string url)
        {
            if (!Directory.Exists(url))
                throw new UnKnownException("无法连接服务" + url);
            folder = url;
            users.ReadXml(Path.Combine(folder, "users.xml"));
        }

        /// <summary>
        /// The tax-source grids of request ID id, for a user that logs in with a password:
        /// 200, or 300 unknown user, 500 wrong password, 600 service fault.
        /// </summary>
        public LxResponse GetCcs(string user, string password, string id)
        {
            string taxpayer;
            LxResponse response = Login(user, password, out taxpayer);
            if (response.resultCode == "200")
                Fill(response, taxpayer, id);
            return response;
        }

        /// <summary>
        /// The same for a CA certificate: the certificate must be registered and the signature
        /// over the random text must verify with it.
        /// </summary>
        public LxResponse GetCcsWithCA(string cert, string randomString, string signature, string id, string caType)
        {
            LxResponse response = new LxResponse();
            DataRow[] registered = users.Tables["cert"] == null ? new DataRow[0] : users.Tables["cert"].Select("value = '" + cert.Replace("'", "''") + "' AND type = '" + caType.Replace("'", "''") + "'");
            if (registered.Length == 0)
            {
                response.resultCode = "证书未注册";
                return response;
            }
            bool verified;
            try
            {
                RSACryptoServiceProvider rsa = new RSACryptoServiceProvider();
                rsa.FromXmlString(Encoding.UTF8.GetString(Convert.FromBase64String(cert)));
                verified = rsa.VerifyData(Encoding.UTF8.GetBytes(randomString), "SHA1", Convert.FromBase64String(signature));
            }
            catch (FormatException)
            {
                verified = false;
            }
            if (!verified)
            {
                response.resultCode = "证书签名验证失败";
                return response;
            }
            response.resultCode = "CA用户登录成功";
            Fill(response, registered[0]["taxpayer"].ToString(), id);
            return response;
        }

        /// <summary>
        /// Stores a report under received/. 200 with 上传成功, else the login's code and reason.
        /// </summary>
        public LxResponse Upload(string user, string password, string reportCode, string reportName, DataSet ds)
        {
            string taxpayer;
            LxResponse response = Login(user, password, out taxpayer);
            if (response.resultCode != "200")
                return response;
            Directory.CreateDirectory(Path.Combine(folder, "received"));
            ds.WriteXml(Path.Combine(folder, "received", reportCode + "_" + Guid.NewGuid().ToString("N") + ".xml"), XmlWriteMode.WriteSchema);
            response.responseXml = "上传成功";
            return response;
        }

        private LxResponse Login(string user, string password, out string taxpayer)
        {
            LxResponse response = new LxResponse();
            DataRow[] found = users.Tables["user"].Select("name = '" + user.Replace("'", "''") + "'");
            taxpayer = found.Length == 0 ? null : found[0]["taxpayer"].ToString();
            if (found.Length == 0)
            {
                response.resultCode = "300";
                response.responseXml = "用户不存在";
            }
            else if (found[0]["password"].ToString() != password)
            {
                response.resultCode = "500";
                response.responseXml = "用户名或密码错误";
            }
            else
                response.resultCode = "200";
            return response;
        }

        private static readonly string[][] Grids =
        {
            new string[] { "01", "clqkxxGridlb" },
            new string[] { "02", "cbqkxxGridlb" },
            new string[] { "03", "cztdsyssymxbGridlb" },
            new string[] { "04", "cjjzfcsmxbGridlb" },
            new string[] { "06", "bdcxxGridlb" },
            new string[] { "07", "jzyxxGridlb" },
            new string[] { "08", "bdcxxGridlb" },
            new string[] { "09", "cjjzfcsmxbGridlb", "cztdsyssymxbGridlb" },
        };

        /// <summary>
        /// One service document per grid of the request, joined by '|'; a fault gives 600.
        /// </summary>
        private void Fill(LxResponse response, string taxpayer, string id)
        {
            try
            {
                string[] documents = new string[0];
                foreach (string[] grid in Grids)
                {
                    if (grid[0] != id)
                        continue;
                    documents = new string[grid.Length - 1];
                    for (int i = 1; i < grid.Length; i++)
                        documents[i - 1] = Document(Path.Combine(folder, taxpayer, grid[i] + ".xml"));
                }
                response.responseXml = string.Join("|", documents);
            }
            catch (Exception)
            {
                response.resultCode = "600";
                response.responseXml = null;
            }
        }

        /// <summary>
        /// The service's document: head, whose sixth child holds the return code, and body, whose
        /// first child holds the grid's document as text. A taxpayer without the grid gets return
        /// code 1, the reason in head's rtn_msg, and no body.
        /// </summary>
        private static string Document(string gridFile)
        {
            bool found = File.Exists(gridFile);
            XmlDocument doc = new XmlDocument();
            XmlElement service = doc.CreateElement("service");
            XmlElement head = doc.CreateElement("head");
            foreach (string name in new string[] { "tran_id", "channel_id", "tran_seq", "tran_date", "tran_time" })
                head.AppendChild(doc.CreateElement(name));
            XmlElement rtnCode = doc.CreateElement("rtn_code");
            rtnCode.AppendChild(doc.CreateElement("code")).InnerText = found ? "0" : "1";
            head.AppendChild(rtnCode);
            service.AppendChild(head);
            if (found)
            {
                XmlDocument grid = new XmlDocument();
                grid.Load(gridFile);
                XmlElement body = doc.CreateElement("body");
                body.AppendChild(doc.CreateElement("taxML")).AppendChild(doc.CreateCDataSection(grid.DocumentElement.OuterXml));
                service.AppendChild(body);
            }
            else
            {
                XmlElement rtnMsg = doc.CreateElement("rtn_msg");
                foreach (string text in new string[] { "1", "查询失败", "无此税源信息" })
                    rtnMsg.AppendChild(doc.CreateElement("item")).InnerText = text;
                head.AppendChild(rtnMsg);
            }
            doc.AppendChild(service);
            return doc.OuterXml;
        }
    }

    public class Sender
    {
        public EIWebService.LxResponse GetCcs(string user, string password, string url, string id)
        {
            return new EIWebService(url).GetCcs(user, password, id);
        }

        public EIWebService.LxResponse GetCcsWithCA(string cert, string randomString, string signature, string url, string id, string caType)
        {
            return new EIWebService(url).GetCcsWithCA(cert, randomString, signature, id, caType);
        }
    }

    /// <summary>
    /// One report to upload.
    /// </summary>
    public class SendGroupData
    {
        public readonly string ReportCode;
        public readonly string ReportName;
        public readonly DataSet Data;

        public SendGroupData(string reportCode, string reportName, DataSet data)
        {
            ReportCode = reportCode;
            ReportName = reportName;
            Data = data;
        }
    }

    /// <summary>
    /// Uploads reports with a user's password; overFlag is true once it has finished.
    /// </summary>
    public class UpLoader
    {
        public bool overFlag;

        private readonly string url;
        private readonly string user;
        private readonly string password;
        private readonly SendGroupData[] sendGroupData;

        public UpLoader(string url, string user, string password, SendGroupData[] sendGroupData)
        {
            this.url = url;
            this.user = user;
            this.password = password;
            this.sendGroupData = sendGroupData;
        }

        /// <summary>
        /// The result of each report, a line each. A refused login throws with the service's reason.
        /// </summary>
        public string Upload()
        {
            try
            {
                EIWebService service = new EIWebService(url);
                StringBuilder result = new StringBuilder();
                foreach (SendGroupData data in sendGroupData)
                {
                    EIWebService.LxResponse response = service.Upload(user, password, data.ReportCode, data.ReportName, data.Data);
                    if (response.resultCode != "200")
                        throw new ApplicationException(response.responseXml);
                    result.AppendLine(data.ReportName + "：" + response.responseXml);
                }
                return result.ToString();
            }
            finally
            {
                overFlag = true;
            }
        }
    }
}
