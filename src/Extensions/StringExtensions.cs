/*
 * Splits delimited text into an array or a list, optionally dropping one delimiter from each end
 * first; the list form goes through the array form with trimming switched on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace WinDebloat.Extensions
{
    public static class StringExtensions
    {
        public static string[] ToArray(this string sData, string sDelimiter, bool bTrimDelimiter)
        {
            // Null or empty input gives null, not an empty array, and ToList passes that null on
            // to its caller.
            if (sData == null || sData.Length == 0)
            {
                return null;
            }

            if (bTrimDelimiter)
            {
                if (sData.StartsWith(sDelimiter))
                {
                    sData = sData.Substring(sDelimiter.Length);
                }

                if (sData.EndsWith(sDelimiter))
                {
                    sData = sData.Substring(0, sData.Length - (sDelimiter.Length));
                }
            }

            // The delimiter is used as a regular expression pattern here, while the trim above
            // matches it as literal text.
            return Regex.Split(sData, sDelimiter);
        }

        public static string[] ToArray(this string sData, string sDelimiter)
        {
            return ToArray(sData, sDelimiter, true);
        }

        public static List<string> ToList(this string sData, string sDelimiter)
        {
            string[] sArray = ToArray(sData, sDelimiter);

            if (sArray == null)
            {
                return null;
            }

            return sArray.ToList();
        }
    }
}
