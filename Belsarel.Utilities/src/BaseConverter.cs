/*
 * Converts unsigned 64-bit integers to and from digit strings in any base up to 36, using 0-9 then
 * uppercase A-Z as digits; the base-36 methods forward to the general ones.
 */
using System;
using System.Linq;
using System.Text;

namespace Belsarel.Utilities
{
    public class BaseConverter
    {
        public readonly char[] alphanumeric = new char[]
        {
            '0', '1', '2', '3', '4', '5', '6', '7', '8', '9',
            'A', 'B', 'C', 'D', 'E', 'F', 'G', 'H', 'I', 'J', 'K', 'L', 'M', 'N', 'O', 'P', 'Q', 'R', 'S', 'T', 'U', 'V', 'W', 'X', 'Y', 'Z'
        };

        public string ToBase36(ulong number)
        {
            return ToBaseX(number, 36);
        }
        public ulong FromBase36(string number)
        {
            return FromBaseX(number, 36);
        }

        public ulong FromBaseX(string number, int baseX)
        {
            // The upper bound is the table length, so 36 is the largest base accepted.
            if (baseX < 0 || baseX > (alphanumeric.Length)) throw new ArgumentOutOfRangeException("baseX");

            ulong result = 0;
            int alpha;
            foreach (char s in number.ToCharArray())
            {
                // Digits are looked up by exact character, so lowercase letters give -1 and are
                // rejected; for base 36, "1Z" gives 1*36+35 = 71.
                alpha = Array.IndexOf(alphanumeric, s);
                if (alpha < 0 || alpha >= baseX) throw new ArgumentOutOfRangeException("number");

                // Values past ulong.MaxValue wrap around silently instead of throwing; an empty
                // string returns 0.
                result = unchecked(result * (ulong)baseX + (ulong)alpha);
            }

            return result;
        }

        public string ToBaseX(ulong number, int baseX)
        {
            if (baseX < 0 || baseX > (alphanumeric.Length)) throw new ArgumentOutOfRangeException("baseX");

            ulong i = number;

            StringBuilder sb = new StringBuilder();
            ulong modu;

            // Division yields the least significant digit first: 71 in base 36 gives 'Z' (71 % 36
            // = 35), then '1', so the digits are reversed below to read "1Z".
            while (i != 0)
            {
                modu = i % (ulong)baseX;
                i = i / (ulong)baseX;

                sb.Append(alphanumeric[modu].ToString());
            }

            char[] characters = sb.ToString().ToCharArray();

            // Zero never enters the loop, so it is special-cased to "0" rather than an empty
            // string.
            return number == 0 ? "0" : new string(characters.Reverse().ToArray());
        }
    }
}
