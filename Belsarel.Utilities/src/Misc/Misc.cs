using System.IO;

namespace Belsarel.Utilities.Misc
{
    public static class Misc
    {
        public static string formatFileSize(FileInfo file)
        {
            return formatFileSize(file.Length);
        }

        /// <summary>
        /// A size as readable text: bytes below a KB, else KB, MB or GB with two decimals.
        /// </summary>
        public static string formatFileSize(long size)
        {
            if (size < Constants.KB) return string.Format("{0:#,0} bytes", size);
            if (size < Constants.MB) return string.Format("{0:#,0.00} KB", (double)size / Constants.KB);
            if (size < Constants.GB) return string.Format("{0:#,0.00} MB", (double)size / Constants.MB);
            return string.Format("{0:#,0.00} GB", (double)size / Constants.GB);
        }
    }
}
