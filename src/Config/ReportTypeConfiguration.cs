/*
 * Loads config\ReportType.config into an ordered list of codes and a map from each code to its id,
 * and serves them through IReportCodeConfiguration. The ReportHelper it hands out looks up schema
 * ids through GetID, so an unlisted code fails there.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using HATL.TaxStar.SBZS.Report;

namespace ETaxStarTaxGold3Client.Config
{
    /// <summary>
    /// The report types this client fills, from config\ReportType.config: each code with the ID
    /// of its schema and templates, and whether a saved type may be added again.
    /// </summary>
    public class ReportTypeConfiguration : IReportCodeConfiguration
    {
        private readonly List<string> codes = new List<string>();
        private readonly Dictionary<string, string> ids = new Dictionary<string, string>();
        private readonly bool allowExist;

        public ReportTypeConfiguration()
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(Path.Combine("config", "ReportType.config"));
            // Only the exact text "true" enables it; a missing attribute or "True" reads as false.
            allowExist = doc.DocumentElement.GetAttribute("AllowExist") == "true";
            foreach (XmlElement report in doc.DocumentElement.SelectNodes("Report"))
            {
                codes.Add(report.GetAttribute("code"));
                // The indexer overwrites, so a duplicated code keeps its last id but appears twice
                // in codes.
                ids[report.GetAttribute("code")] = report.GetAttribute("id");
            }
        }

        /// <summary>
        /// The taxpayer argument is not consulted; each call returns a new array of the configured
        /// codes in file order.
        /// </summary>
        public string[] GetZldm(ReportConfiguration reportConfiguration)
        {
            return codes.ToArray();
        }

        public bool AllowExist()
        {
            return allowExist;
        }

        public ReportHelper GetReportHelper()
        {
            return new ReportHelper(GetID);
        }

        public string GetID(string code)
        {
            string id;
            if (!ids.TryGetValue(code, out id))
                throw new ApplicationException("未配置的报表类型" + code);
            return id;
        }
    }
}
