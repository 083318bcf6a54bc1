// Replacement for the BitCode platform library: ICapability<T>, one measured capability of the device at a level of type T.
namespace BitCode.Profiles
{
    public interface ICapability<T>
    {
        T Level { get; }
    }
}
