// Replacement for the BitCode platform library: IPool, the pool that owns a pooled object.
namespace BitCode.Pooling
{
    public interface IPool
    {
    }
}
