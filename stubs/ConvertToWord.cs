// Stand-in for the maker's Word helper (HATL.Common.OfficeHelper.ConvertToWord). Word is not on
// this machine: the document that Word would open is written as a .doc in the temp folder and
// its path is printed.
using System;
using System.Data;
using System.IO;
using System.Xml;
using System.Xml.Xsl;

namespace HATL.Common.OfficeHelper
{
    public class ConvertToWord
    {
        /// <summary>
        /// Shows the filled HTML template as a Word document.
        /// </summary>
        public void ShowDataWithWord(string htmlFile)
        {
            string doc = NewDocumentPath();
            File.Copy(htmlFile, doc);
            Console.WriteLine(doc);
        }

        /// <summary>
        /// Adds the report's data under the root of the template xml, applies the xsl to it and
        /// shows the result as a Word document.
        /// </summary>
        public void CombineXmlAndXsl(byte[] xml, byte[] xsl, DataSet ds)
        {
            XmlDocument data = new XmlDocument();
            data.Load(new MemoryStream(xml));
            XmlDocument report = new XmlDocument();
            report.LoadXml(ds.GetXml());
            data.DocumentElement.AppendChild(data.ImportNode(report.DocumentElement, true));

            XslCompiledTransform transform = new XslCompiledTransform();
            transform.Load(XmlReader.Create(new MemoryStream(xsl)));
            string doc = NewDocumentPath();
            using (FileStream output = File.Create(doc))
                transform.Transform(data, null, output);
            Console.WriteLine(doc);
        }

        private static string NewDocumentPath()
        {
            return Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".doc");
        }
    }
}
