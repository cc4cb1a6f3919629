/*
 * Stores a DataSet as XML with its schema inside a zip holding one named entry. It reads such
 * files back either as the raw bytes of the first entry or parsed into a new DataSet.
 */
using System.Data;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;

namespace HATL.Common.DataTransformer
{
    /// <summary>
    /// A compressed file (.fr) is a zip with one entry: a DataSet's XML with its schema, or any
    /// bytes.
    /// </summary>
    public static class Compresser
    {
        public static DataSet DecompressFileToDataSet(string file)
        {
            DataSet ds = new DataSet();
            ds.ReadXml(new MemoryStream(DeCompressFileToByte(file)));
            return ds;
        }

        public static void CompressDataSetToFile(string file, string entryName, DataSet ds)
        {
            MemoryStream xml = new MemoryStream();
            // The schema is written so that column types survive the round trip through
            // DecompressFileToDataSet.
            ds.WriteXml(xml, XmlWriteMode.WriteSchema);
            using (ZipOutputStream zip = new ZipOutputStream(File.Create(file)))
            {
                zip.PutNextEntry(new ZipEntry(entryName));
                xml.WriteTo(zip);
                // Finish writes the zip directory before disposal closes the file stream.
                zip.Finish();
            }
        }

        public static byte[] DeCompressFileToByte(string file)
        {
            using (ZipInputStream zip = new ZipInputStream(File.OpenRead(file)))
            {
                // Only the first entry is read; an archive with no entries throws, with the file
                // path as the message.
                if (zip.GetNextEntry() == null)
                    throw new InvalidDataException(file);
                MemoryStream bytes = new MemoryStream();
                zip.CopyTo(bytes);
                return bytes.ToArray();
            }
        }
    }
}
