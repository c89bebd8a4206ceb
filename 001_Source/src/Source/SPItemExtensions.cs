/*
 * Reads a field from a SharePoint item with a fallback: the stored value is cast to the requested
 * type, and a null result or any exception from the lookup or the cast gives back the caller's
 * default. The string overload also treats an empty string as missing.
 */
using System;
using Microsoft.SharePoint;

namespace TemplateLibraryConnector
{
    public static class SPItemExtensions
    {
        public static T GetValueOrDefault<T>(this SPItem item, string fieldName, T defaultValue)
        {
            try
            {
                var value = (T)item[fieldName];
                if (value != null)
                {
                    return value;
                }
            }
            catch (Exception)
            {
                return defaultValue;
            }
            return defaultValue;
        }
        public static string GetValueOrDefault(this SPItem item, string fieldName, string defaultValue)
        {
            try
            {
                var value = (string)item[fieldName];
                if (!string.IsNullOrEmpty(value))
                {
                    return value;
                }
            }
            catch (Exception)
            {
                return defaultValue;
            }
            return defaultValue;
        }
    }
}
