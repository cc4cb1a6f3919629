/*
 * Builds strings of n characters, each drawn at random from the 62 letters and digits, using one
 * Random shared by all instances. An n of 0 gives an empty string, and a negative n throws in the
 * StringBuilder constructor.
 */
using System;
using System.Text;

namespace ETaxStarTaxGold3Client.Util
{
    public class Gloser
    {
        private const string Chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";
        private static readonly Random random = new Random();

        /// <summary>
        /// n random letters and digits.
        /// </summary>
        public string getRandomString(int n)
        {
            StringBuilder text = new StringBuilder(n);
            for (int i = 0; i < n; i++)
                text.Append(Chars[random.Next(Chars.Length)]);
            return text.ToString();
        }
    }
}
