using System;
using System.Collections.Generic;
using Photography.Stamps;

namespace Photography.FileIO
{
	/// <summary>
	/// Serialized as the metadata file that goes with each photo.
	/// </summary>
	[Serializable]
	public struct PhotoMetaData
	{
		public string PngFileName;
		/// <summary>
		/// Kept as a string, so its format is set by whoever writes it.
		/// </summary>
		public string DateTime;
		public string Description;
		public List<StampMetaData> StampMetaData;
		public string UID;
	}
}
