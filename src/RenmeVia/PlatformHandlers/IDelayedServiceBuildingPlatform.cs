/*
 * Implementers build their services asynchronously, returning a Task to await.
 */
using System.Threading.Tasks;

namespace RenmeVia.PlatformHandlers
{
	public interface IDelayedServiceBuildingPlatform
	{
		Task BuildServices();
	}
}
