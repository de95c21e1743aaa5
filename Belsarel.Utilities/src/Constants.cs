/*
 * Binary size units, each 1024 times the one before, so GB is 1,073,741,824.
 */
namespace Belsarel.Utilities
{
    public static class Constants
    {
        public const long KB = 1024;
        public const long MB = 1024 * KB;
        public const long GB = 1024 * MB;
    }
}
