/*
 * Opens a web address with the default handler and joins string arrays with a delimiter.
 */
using System;
using System.Diagnostics;

namespace WinDebloat.Helpers
{
    public static class Utility
    {
        private const string TAG = "Utility";

        public static void LaunchBrowserURL(string sURL)
        {
            if (string.IsNullOrWhiteSpace(sURL))
            {
                return;
            }

            if (!sURL.StartsWith("http", StringComparison.InvariantCultureIgnoreCase))
            {
                sURL = @"https://" + sURL;
            }

            Log.d(TAG, "LaunchBrowserURL(" + sURL + ")");

            if (sURL.StartsWith("http:", StringComparison.InvariantCultureIgnoreCase))
            {
                Log.e(TAG, "LaunchBrowserURL() Using non-https link!");
            }

            Process.Start(sURL);
        }

        /// <summary>
        /// A null or empty array gives null rather than an empty string. The delimiter is added
        /// only once the result is non-empty, so leading empty elements vanish: {"", "a"} gives a,
        /// not ,a.
        /// </summary>
        public static string ArrayToString(String[] sArray, string sDelimiter)
        {
            string sResult = null;

            int iLenth;
            int iIndex;

            if (sArray != null)
            {
                if (sArray.Length > 0)
                {
                    sResult = "";

                    iLenth = sArray.Length;
                    for (iIndex = 0; iIndex < iLenth; iIndex++)
                    {
                        if (sResult.Length > 0)
                        {
                            sResult += sDelimiter;
                        }

                        sResult += sArray[iIndex];
                    }
                }
            }

            return sResult;
        }
    }
}
