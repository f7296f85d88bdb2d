/*
 * Hands out one shared device factory through Current, created lazily by CreateFactoryImpl on
 * first read. If the lazy value is null, Current throws the exception from
 * NotImplementedInReferenceAssembly instead.
 */
using System;

using Plugin.BravoRia.Abstractions;

namespace Plugin.BravoRia
{
    public class MPosDeviceFactory
    {
        /// <summary>
        /// With PublicationOnly, racing threads may each run the delegate, but only the first
        /// result is kept and returned to every caller.
        /// </summary>
        static Lazy<IMPosDeviceFactory> Implementation = new Lazy<IMPosDeviceFactory>(() => CreateFactoryImpl(), System.Threading.LazyThreadSafetyMode.PublicationOnly);

        /// <summary>
        /// Current settings to use
        /// </summary>
        public static IMPosDeviceFactory Current
        {
            get
            {
                IMPosDeviceFactory ret = Implementation.Value;
                if (ret == null)
                {
                    throw NotImplementedInReferenceAssembly();
                }
                return ret;
            }
        }

        static IMPosDeviceFactory CreateFactoryImpl()
        {
            return new MPosDeviceFactoryImplementation();
        }

        internal static Exception NotImplementedInReferenceAssembly()
        {
            return new NotImplementedException("This functionality is not implemented in the portable version of this assembly.  You should reference the NuGet package from your main application project in order to reference the platform-specific implementation.");
        }
    }
}
