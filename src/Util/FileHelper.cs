using System;
using System.IO;

namespace ETaxStarTaxGold3Client.Util
{
    public static class FileHelper
    {
        public static string GetNewGuidString()
        {
            return Guid.NewGuid().ToString();
        }

        /// <summary>
        /// A saved report's file name, without folder and extension, is its GUID.
        /// </summary>
        public static string ParseFileNameToGuid(string file)
        {
            return Path.GetFileNameWithoutExtension(file);
        }
    }
}
