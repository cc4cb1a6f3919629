using System;
using System.Data;
using System.IO;
using HATL.Common.DataTransformer;

namespace HATL.TaxStar.SBZS.Report
{
    /// <summary>
    /// The taxpayer that reports are filled for.
    /// </summary>
    public class ReportConfiguration
    {
        public string computerCode;
        public string taxpayerName;
        public string organizationProperty;
        public string taxIdentifyCode;
        public string taxPaymentFoundationMode;
    }

    /// <summary>
    /// Which report types may be filled, and where their data lives.
    /// </summary>
    public interface IReportCodeConfiguration
    {
        string[] GetZldm(ReportConfiguration reportConfiguration);
        bool AllowExist();
        ReportHelper GetReportHelper();
    }

    /// <summary>
    /// Reads and creates report data. Saved reports are the .fr files in the Report folder; a new
    /// report's tables come from the schema that getSchemaId names for its code.
    /// </summary>
    public class ReportHelper
    {
        public const string ReportFolder = "Report";

        private readonly Converter<string, string> getSchemaId;

        public ReportHelper(Converter<string, string> getSchemaId)
        {
            this.getSchemaId = getSchemaId;
        }

        /// <summary>
        /// One row (ZLZJZL_DM, ZLZJZL_MC, FILENAME) for each saved report whose code is among
        /// codes and, when minTime is set, that was written at or after it.
        /// </summary>
        public DataTable GetExistReportCodeTable(string[] codes, string minTime)
        {
            DataTable dt = new DataTable("EXISTREPORT");
            dt.Columns.Add("ZLZJZL_DM");
            dt.Columns.Add("ZLZJZL_MC");
            dt.Columns.Add("FILENAME");
            if (!Directory.Exists(ReportFolder))
                return dt;
            foreach (string file in Directory.GetFiles(ReportFolder, "*.fr"))
            {
                if (!string.IsNullOrEmpty(minTime) && File.GetLastWriteTime(file) < DateTime.Parse(minTime))
                    continue;
                DataRow common = Compresser.DecompressFileToDataSet(file).Tables["COMMON"].Rows[0];
                string code = common["ZLZJZL_DM"].ToString();
                if (Array.IndexOf(codes, code) >= 0)
                    dt.Rows.Add(code, common["ZLZJZL_MC"].ToString(), Path.GetFullPath(file));
            }
            return dt;
        }

        /// <summary>
        /// A new report: every table of the type's schema with one row, COMMON filled from the
        /// arguments with the previous year as ND.
        /// </summary>
        public DataSet GetData(string code, string name, string computerCode, string taxpayerName, string organizationProperty, string taxIdentifyCode)
        {
            DataSet ds = new DataSet();
            ds.ReadXmlSchema(Path.Combine("config", getSchemaId(code) + ".xsd"));
            foreach (DataTable table in ds.Tables)
                table.Rows.Add(table.NewRow());
            DataRow common = ds.Tables["COMMON"].Rows[0];
            common["ZLZJZL_DM"] = code;
            common["ZLZJZL_MC"] = name;
            common["ND"] = DateTime.Now.Year - 1;
            common["JSJDM"] = computerCode;
            common["NSRMC"] = taxpayerName;
            common["DWXZ"] = organizationProperty;
            common["NSRSBH"] = taxIdentifyCode;
            ds.Tables["SB_SBZL"].Rows[0]["ZLZJZL_DM"] = code;
            return ds;
        }

        /// <summary>
        /// A saved report, with COMMON's JSJDM and NSRMC set to the current taxpayer.
        /// </summary>
        public DataSet GetExistData(string file, string computerCode, string taxpayerName)
        {
            DataSet ds = Compresser.DecompressFileToDataSet(file);
            DataRow common = ds.Tables["COMMON"].Rows[0];
            common["JSJDM"] = computerCode;
            common["NSRMC"] = taxpayerName;
            return ds;
        }
    }
}
