// Stand-in for the Febucci text animator (Febucci.UI.Core): building the global effects database, which here only records that it was built.
namespace Febucci.UI.Core
{
    public static class TAnimBuilder
    {
        internal static bool databaseInitialized;

        public static void InitializeGlobalDatabase()
        {
            databaseInitialized = true;
        }
    }
}
