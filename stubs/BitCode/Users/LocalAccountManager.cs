// Replacement for the BitCode platform library: LocalAccountManager, which hands out the device's primary account.
namespace BitCode.Users
{
    public class LocalAccountManager
    {
        private readonly ILocalAccount primaryAccount;

        /// <summary>
        /// A null account means nobody is signed in on the device.
        /// </summary>
        public LocalAccountManager(ILocalAccount primaryAccount)
        {
            this.primaryAccount = primaryAccount;
        }

        public ILocalAccount GetPrimaryAccount()
        {
            return primaryAccount;
        }
    }
}
