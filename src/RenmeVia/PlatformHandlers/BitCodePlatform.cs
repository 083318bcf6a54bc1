/*
 * Base for platforms backed by the BitCode service layer; it adds only the abstract Services
 * property, through which subclasses reach save data, local accounts and exception handling.
 */
using System.IO;
using BitCode;
using BitCode.ErrorHandling;
using BitCode.IO;
using BitCode.Profiles;
using BitCode.Users;
using Global;
using Newtonsoft.Json;
using RenmeVia.IO;
using UnityEngine;
using Directory = System.IO.Directory;

namespace RenmeVia.PlatformHandlers
{
	public abstract class BitCodePlatform : Platform
	{
		protected BitCodePlatform(ServiceUpdater serviceUpdater) : base(serviceUpdater)
		{
		}
		
		public abstract IPlatformServices Services { get; }
	}
}
