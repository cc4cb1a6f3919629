using System;
using System.Data;
using System.IO;
using System.Xml;

namespace ETaxStarTaxGold3Client.Config
{
    /// <summary>
    /// The report types that may be filed, from config\FilingReportType.config. The file is read
    /// on each GetInstance, so an edited list takes effect at once.
    /// </summary>
    public class FilingReportTypeConfiguration
    {
        private readonly XmlDocument doc = new XmlDocument();

        private FilingReportTypeConfiguration()
        {
            doc.Load(Path.Combine("config", "FilingReportType.config"));
        }

        public static FilingReportTypeConfiguration GetInstance()
        {
            return new FilingReportTypeConfiguration();
        }

        public void Check(DataTable common)
        {
            foreach (DataRow row in common.Rows)
                Check(row["ZLZJZL_DM"].ToString());
        }

        public void Check(string[] codes)
        {
            foreach (string code in codes)
                Check(code);
        }

        private void Check(string code)
        {
            foreach (XmlElement report in doc.DocumentElement.SelectNodes("Report"))
            {
                if (report.GetAttribute("code") == code)
                    return;
            }
            throw new ApplicationException("报表" + code + "不允许申报");
        }
    }
}
