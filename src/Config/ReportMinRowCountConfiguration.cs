using System.IO;
using System.Xml;

namespace ETaxStarTaxGold3Client.Config
{
    /// <summary>
    /// For reports printed from a common template: the table to pad with blank rows and its
    /// minimum row count, from config\ReportMinRowCount.config.
    /// </summary>
    public class ReportMinRowCountConfiguration
    {
        private readonly XmlDocument doc = new XmlDocument();

        private ReportMinRowCountConfiguration()
        {
            doc.Load(Path.Combine("config", "ReportMinRowCount.config"));
        }

        public static ReportMinRowCountConfiguration GetInstance()
        {
            return new ReportMinRowCountConfiguration();
        }

        /// <summary>
        /// 0 when the code is not listed.
        /// </summary>
        public int GetMinRowCount(string code)
        {
            XmlElement report = Find(code);
            return report == null ? 0 : int.Parse(report.GetAttribute("minRowCount"));
        }

        internal XmlElement Find(string code)
        {
            foreach (XmlElement report in doc.DocumentElement.SelectNodes("Report"))
            {
                if (report.GetAttribute("code") == code)
                    return report;
            }
            return null;
        }
    }
}
