/*
 * Reads the version and unique-id parts out of record keys in one of two formats, chosen on every
 * call by the static IsOData switch. OData keys are the ETag, identifier and last-modified value
 * joined by ODATA_KEY_SEPARATOR, as CreateODataKey builds them; the other format is split on
 * semicolons.
 */
using System;
using AldeLin.Utils;

namespace AldeLin.Card
{
    public static class NAVKeyHelper
    {
        public static bool IsOData { get; set; }
        private const string ODATA_KEY_SEPARATOR = "@#!*^";

        public static ulong GetVersionFromKey(string key)
        {
            if (IsOData)
                return GetVersionFromODataKey(key);
            return GetVersionFromSOAPKey(key);
        }

        public static string GetUniqueIdFromKey(string key)
        {
            if (IsOData)
                return GetUniqueIdFromODataKey(key);
            return GetUniqueIdFromSOAPKey(key);
        }

        static ulong GetVersionFromSOAPKey(string key)
        {
            // The version is the second-to-last piece after splitting on semicolons.
            string[] splitted = StringHelper.Split(key, ";", false);
            return Convert.ToUInt64(splitted[splitted.Length - 2]);
        }

        /// <summary>
        /// The key starts with a length prefix: for "3;abc;..." firstSeparator is 1 and
        /// numberLength is 3, so the result is "3;abc". Null or empty keys come back unchanged.
        /// </summary>
        static string GetUniqueIdFromSOAPKey(string key)
        {
            if (string.IsNullOrEmpty(key))
                return key;

            int firstSeparator = key.IndexOf(";");
            int numberLength = Convert.ToInt32(key.Substring(0, firstSeparator));
            return key.Substring(0, firstSeparator + 1 + numberLength);
        }

        /// <summary>
        /// For example, eTag "e", identifier "id" and lastModified 7 are read back from the split
        /// key as parts 0, 1 and 2.
        /// </summary>
        public static string CreateODataKey(String eTag, String identifier, ulong lastModified)
        {
            return eTag + ODATA_KEY_SEPARATOR + identifier + ODATA_KEY_SEPARATOR + lastModified.ToString();
        }

        private static ulong GetVersionFromODataKey(string key)
        {
            return Convert.ToUInt64(SplitODataKey(key)[2]);
        }

        private static string GetUniqueIdFromODataKey(string key)
        {
            return SplitODataKey(key)[1];
        }

        public static string GetETagFromODataKey(string key)
        {
            return SplitODataKey(key)[0];
        }

        private static String[] SplitODataKey(string key)
        {
            return StringHelper.Split(key, ODATA_KEY_SEPARATOR, true);
        }
    }
}
