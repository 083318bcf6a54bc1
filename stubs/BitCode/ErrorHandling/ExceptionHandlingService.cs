// Replacement for the BitCode platform library: ExceptionHandlingService, which platforms extend to resolve errors (e.g. a full disk) for the user.
using System;
using System.Threading.Tasks;

namespace BitCode.ErrorHandling
{
    public enum ExceptionResolution
    {
        Unhandled,
        Handled
    }

    /// <summary>
    /// The base service knows no remedy, so every exception stays unhandled and the caller logs it.
    /// </summary>
    public class ExceptionHandlingService
    {
        public virtual Task<ExceptionResolution> TryHandleExceptionAsync(Exception exception)
        {
            return Task.FromResult(ExceptionResolution.Unhandled);
        }
    }
}
