using System;
using System.Collections.Generic;
using Photography.Stamps;

namespace Photography.FileIO
{
    /// <summary>
    /// Serialized as the metadata file that goes with each photo.
    /// Being a struct, a value returned from Find is a copy, and equality in Contains and Remove
    /// compares all fields.
    /// </summary>
    [Serializable]
    public struct PhotoMetaData
    {
        public string UID;
        public string PngFileName;
        /// <summary>
        /// Kept as a string, so its format is set by whoever writes it.
        /// </summary>
        public string DateTime;

        public List<StampMetaData> StampMetaData;
        public string Description;
    }
}
