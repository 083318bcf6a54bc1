// Replacement for the BitCode platform library: ILocalAccount, a user signed in on this device.
namespace BitCode.Users
{
    public interface ILocalAccount
    {
        /// <summary>
        /// Identifies the account; the save-data manager keeps each account's data in a folder named
        /// after it.
        /// </summary>
        string Id { get; }
    }
}
