// Replacement for the BitCode platform library: IPoolable, an object that knows the pool owning it.
namespace BitCode.Pooling
{
    public interface IPoolable
    {
        IPool Owner { get; set; }
    }
}
