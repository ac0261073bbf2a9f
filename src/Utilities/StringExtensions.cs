/*
 * Compares a string against a pattern that may end in ".*" or "*", where only the prefix before
 * the first "." or "*" must match. Any other pattern must match exactly and case-sensitively, and
 * null on either side gives false.
 */
namespace Utilities
{
    public static class StringExtensions
    {
        public static bool WildCardIsEqual(this string source, string toCompare)
        {
            bool equal = false;

            if ((source != null) && (toCompare != null))
            {
                if (source.EndsWith(".*"))
                {
                    int i = source.IndexOf(".");
                    string firstPart = source.Substring(0, i);
                    // A shorter input is compared whole, so "2.*" matches "2" as well as "2.56".
                    string compareLength = (i < toCompare.Length) ? toCompare.Substring(0, i) : toCompare;

                    equal = firstPart.Equals(compareLength);
                }
                else if (source.EndsWith("*"))
                {
                    int i = source.IndexOf("*");
                    string firstPart = source.Substring(0, i);
                    string compareLength = (i < toCompare.Length) ? toCompare.Substring(0, i) : toCompare;

                    equal = firstPart.Equals(compareLength);
                }
                else
                {
                    equal = source.Equals(toCompare);
                }
            }

            return equal;
        }
    }
}
