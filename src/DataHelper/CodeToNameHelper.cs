using System.Data;
using System.IO;

namespace ETaxStarTaxGold3Client.DataHelper
{
    public class CodeToNameHelper
    {
        /// <summary>
        /// Each column X_DM whose code table ZD_X exists shows the name (X_MC) in place of the
        /// code. Unknown codes stay as they are.
        /// </summary>
        public DataSet Code2Name(DataSet ds)
        {
            foreach (DataTable table in ds.Tables)
            {
                foreach (DataColumn column in table.Columns)
                {
                    if (!column.ColumnName.EndsWith("_DM"))
                        continue;
                    string item = column.ColumnName.Substring(0, column.ColumnName.Length - 3);
                    if (!File.Exists(Path.Combine("config", "ZD_" + item + ".xml")))
                        continue;
                    DataTable codes = new CodeTableHelper().GetCodeTable("ZD_" + item);
                    foreach (DataRow row in table.Rows)
                    {
                        foreach (DataRow code in codes.Select(column.ColumnName + " = '" + row[column].ToString().Replace("'", "''") + "'"))
                            row[column] = code[item + "_MC"];
                    }
                }
            }
            return ds;
        }
    }
}
