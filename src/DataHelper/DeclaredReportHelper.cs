using System.Xml;
using ETaxStarTaxGold3Client.Config;

namespace ETaxStarTaxGold3Client.DataHelper
{
    public class DeclaredReportHelper
    {
        /// <summary>
        /// The table that is padded with blank rows when the report is printed, or "" when the
        /// code is not listed in config\ReportMinRowCount.config.
        /// </summary>
        public string GetTableNameForAddNullRow(string code)
        {
            XmlElement report = ReportMinRowCountConfiguration.GetInstance().Find(code);
            return report == null ? "" : report.GetAttribute("table");
        }
    }
}
