// Replacement for the BitCode platform library: IPlatformServices, the save-data, account and exception services of a platform.
using BitCode.ErrorHandling;
using BitCode.IO;
using BitCode.Users;

namespace BitCode
{
    public interface IPlatformServices
    {
        ISaveDataManager SaveDataManager { get; }

        LocalAccountManager LocalAccountManager { get; }

        ExceptionHandlingService ExceptionHandlingService { get; }
    }
}
