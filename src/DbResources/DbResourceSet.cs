/*
 * A ResourceSet whose entries come from a DbResourceReader for one set name and culture. The base
 * constructor reads all of the reader's rows when the set is created.
 */
using System;
using System.Globalization;
using System.Resources;

namespace Selrira.Globalization.Mvc.DbResources
{
    public class DbResourceSet : ResourceSet
    {
        public DbResourceSet(string baseName, CultureInfo cultureInfo)
            : base(new DbResourceReader(baseName, cultureInfo))
        {
        }

        public override Type GetDefaultReader()
        {
            return typeof(DbResourceReader);
        }

        public override Type GetDefaultWriter()
        {
            return typeof(DbResourceWriter);
        }
    }
}
