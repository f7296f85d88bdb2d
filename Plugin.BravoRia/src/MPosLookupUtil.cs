/*
 * Exposes the MposLookupImplementation.Instance object through Current, fetched lazily on first
 * read and then kept. A null lookup makes Current throw the NotImplementedException from
 * NotImplementedInReferenceAssembly.
 */
using System;

using Plugin.BravoRia.Abstractions;

namespace Plugin.BravoRia
{
    public class MPosLookupUtil
    {
        /// <summary>
        /// PublicationOnly lets concurrent first reads each call CreateUtilImpl; the first returned
        /// value is stored, and a thrown exception is not cached.
        /// </summary>
        static Lazy<MposLookup> Implementation = new Lazy<MposLookup>(() => CreateUtilImpl(), System.Threading.LazyThreadSafetyMode.PublicationOnly);

        /// <summary>
        /// Current settings to use
        /// </summary>
        public static MposLookup Current
        {
            get
            {
                MposLookup ret = Implementation.Value;
                if (ret == null)
                {
                    throw NotImplementedInReferenceAssembly();
                }
                return ret;
            }
        }

        static MposLookup CreateUtilImpl()
        {
            return MposLookupImplementation.Instance;
        }

        internal static Exception NotImplementedInReferenceAssembly()
        {
            return new NotImplementedException("This functionality is not implemented in the portable version of this assembly.  You should reference the NuGet package from your main application project in order to reference the platform-specific implementation.");
        }
    }
}
