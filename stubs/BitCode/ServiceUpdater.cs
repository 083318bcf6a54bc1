// Replacement for the BitCode platform library: ServiceUpdater, the disposable owner of the platform services' updates.
using System;

namespace BitCode
{
    /// <summary>
    /// Owned by the platform, which disposes it. No service here needs a per-frame update, so there is
    /// nothing to stop.
    /// </summary>
    public class ServiceUpdater : IDisposable
    {
        public void Dispose()
        {
        }
    }
}
