/*
 * Reads the service address from the Url element of config\EI.config and throws when that element
 * is missing or blank; HaveEI turns any failure, including a missing or malformed file, into
 * false.
 */
using System;
using System.IO;
using System.Xml;

namespace ETaxStarTaxGold3Client.Config
{
    /// <summary>
    /// The tax service's address, from config\EI.config.
    /// </summary>
    public static class EIConfig
    {
        public static string GetUrl()
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(Path.Combine("config", "EI.config"));
            XmlNode url = doc.DocumentElement.SelectSingleNode("Url");
            // The text is trimmed before the check, so an element holding only whitespace counts
            // as unset.
            if (url == null || url.InnerText.Trim() == "")
                throw new ApplicationException("EI.config中未配置服务地址");
            return url.InnerText.Trim();
        }

        public static bool HaveEI()
        {
            try
            {
                return GetUrl() != "";
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
