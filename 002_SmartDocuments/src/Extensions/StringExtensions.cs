/*
 * Merges a string with a suffix so that a tail of the string that already matches the start of the
 * suffix is not repeated. It can also return only the part of the suffix that was actually added.
 */
namespace Lorrarex.Lib.Extensions
{
    public static class StringExtensions
    {
        public static string GreedyAppend(this string self, string postfix, bool keepTrimmedPostfixOnly)
        {
            // The first matching i gives the longest overlap. For example, "abcd" with "cdef"
            // fails at i=0 and i=1 and matches "cd" at i=2, giving "abcdef", or "ef" when trimmed.
            // With no overlap, the whole postfix is appended.
            for (int i = 0; i < self.Length; i++)
            {
                var remainingChars = self.Length - i;
                if (remainingChars <= postfix.Length)
                {
                    var match = true;
                    for (var j = 0; j < remainingChars; j++)
                    {
                        if (self[i + j] != postfix[j])
                        {
                            match = false;
                            break;
                        }
                    }

                    if (match)
                    {
                        var rewrite = self.Substring(0, i) + postfix;
                        return keepTrimmedPostfixOnly ? rewrite.Remove(0, self.Length) : rewrite;
                    }
                }
            }

            return (keepTrimmedPostfixOnly ? "" : self) + postfix;
        }
    }
}
