/*
 * Lets Razor views call the database lookup as Html.GetString(...). Every overload ignores the
 * helper instance and forwards to the matching DbRes.GetString.
 */
using System.Globalization;
using System.Web.Mvc;
using Selrira.Globalization.Mvc.DbResources;

namespace Selrira.Globalization.Mvc
{
    public static class ExtensionMethods
    {
        /// <summary>
        /// Looks the key up in the empty set name, in the current UI culture.
        /// </summary>
        public static string GetString(this HtmlHelper htmlHelper, string resourceKey)
        {
            return DbRes.GetString(resourceKey);
        }

        public static string GetString(this HtmlHelper htmlHelper, string resourceKey, string resourceSet)
        {
            return DbRes.GetString(resourceKey, resourceSet);
        }

        public static string GetString(this HtmlHelper htmlHelper, string resourceKey, string resourceSet, string cultureCode)
        {
            // The culture code is turned into a specific culture by
            // CultureInfo.CreateSpecificCulture inside DbRes.
            return DbRes.GetString(resourceKey, resourceSet, cultureCode);
        }
        public static string GetString(this HtmlHelper htmlHelper, string resourceKey, string resourceSet, CultureInfo cultureInfo)
        {
           return DbRes.GetString(resourceKey, resourceSet, cultureInfo);
        }
    }
}
