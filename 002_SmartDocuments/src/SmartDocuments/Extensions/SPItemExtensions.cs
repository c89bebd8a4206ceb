/*
 * Reads a list item's field by name and falls back to a given default when the field is missing,
 * null, of an unexpected type, or, for strings, empty.
 */
using Microsoft.SharePoint;
using System;
using System.Web;

namespace Lorrarex.SharePoint.Lib.Extensions
{
    public static class SPItemExtensions
    {
        /// <summary>
        /// Any exception from the indexer or the cast, such as an unknown field name or an
        /// InvalidCastException, yields defaultValue. Calls with a string default resolve to the
        /// non-generic overload below instead.
        /// </summary>
        public static T GetValueOrDefault<T>(this SPItem item, string fieldName, T defaultValue)
        {
            var result = defaultValue;
            try
            {
                var colValue = item[fieldName];
                if (colValue != null)
                    result = (T) colValue;
            }
            catch (Exception)
            {
                return defaultValue;
            }
            return result;
        }

        /// <summary>
        /// Special case of GetValueOrDefault for strings, because strings must not be null but empty at least
        /// </summary>
        public static string GetValueOrDefault(this SPItem item, string fieldName, string defaultValue)
        {
            string result = defaultValue;
            try
            {
                string colValue = (string) item[fieldName];
                // An empty field value is treated like a missing one, so "" never replaces the
                // default.
                if (!string.IsNullOrEmpty(colValue))
                {
                    result = colValue;
                }
            }
            catch (Exception)
            {
                return defaultValue;
            }
            return result;
        }
    }
}
