using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Belsarel.Utilities
{
    public static class StringFcns
    {
        /// <summary>
        /// The MD5 digest of the string's UTF-8 bytes, as lower-case hex.
        /// </summary>
        public static string MD5_hash(string s)
        {
            using (MD5 md5 = MD5.Create())
            {
                byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(s));
                StringBuilder sb = new StringBuilder();
                foreach (byte b in hash)
                {
                    sb.Append(b.ToString("x2"));
                }
                return sb.ToString();
            }
        }

        /// <summary>
        /// Breaks text at spaces into lines no longer than width; a word longer than width stands
        /// on a line of its own. Existing line breaks are kept.
        /// </summary>
        public static string WordWrap(string text, int width)
        {
            StringBuilder sb = new StringBuilder();
            string[] paragraphs = text.Replace("\r\n", "\n").Split('\n');
            for (int p = 0; p < paragraphs.Length; p++)
            {
                if (p > 0) sb.Append(Environment.NewLine);
                int lineLength = 0;
                foreach (string word in paragraphs[p].Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    if (lineLength > 0 && lineLength + 1 + word.Length > width)
                    {
                        sb.Append(Environment.NewLine);
                        lineLength = 0;
                    }
                    else if (lineLength > 0)
                    {
                        sb.Append(' ');
                        lineLength++;
                    }
                    sb.Append(word);
                    lineLength += word.Length;
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// The first max values as one comma-separated list.
        /// </summary>
        public static string buildExampleList(IEnumerable<string> values, int max)
        {
            return string.Join(", ", values.Take(max));
        }
    }
}
