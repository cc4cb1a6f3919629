/*
 * Reads config\<name>.xml into a new DataSet and returns its first table; a missing file throws.
 */
using System.Data;
using System.IO;

namespace ETaxStarTaxGold3Client.DataHelper
{
    public class CodeTableHelper
    {
        /// <summary>
        /// The code table in config\&lt;name&gt;.xml.
        /// </summary>
        public DataTable GetCodeTable(string name)
        {
            DataSet ds = new DataSet();
            ds.ReadXml(Path.Combine("config", name + ".xml"));
            return ds.Tables[0];
        }
    }
}
