/*
 * Lets ASP.NET obtain database-backed resource providers. Global resources use the class key as
 * the set name, while local resources derive the set name from the page's virtual path. Each call
 * returns a new provider.
 */
using System;
using System.Web.Compilation;

namespace Selrira.Globalization.Mvc.DbResources
{
    public class DbResourceProviderFactory : ResourceProviderFactory
    {
        public override IResourceProvider CreateGlobalResourceProvider(string classKey)
        {
            return new DbResourceProvider(classKey, SelriraConfigSection.Instance.DbResources.IgnoreCase);
        }

        public override IResourceProvider CreateLocalResourceProvider(string virtualPath)
        {
            return new DbResourceProvider(getResourceClassFromVirtualPath(virtualPath), SelriraConfigSection.Instance.DbResources.IgnoreCase);
        }

        private static string getResourceClassFromVirtualPath(string virtualPath)
        {
            if (string.IsNullOrEmpty(virtualPath))
            {
                throw new ArgumentNullException("virtualPath");
            }

            // Drops everything up to and including the second slash, e.g. "/App/Views/Home.cshtml"
            // becomes "Views/Home.cshtml". With no second slash, IndexOf gives -1, nothing is
            // removed and the whole path is used.
            return virtualPath.Remove(0, virtualPath.IndexOf('/', 1) + 1);
        }
    }
}
