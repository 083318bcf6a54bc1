using System;
using System.Collections.Generic;
using Photography.Stamps;

namespace Photography.FileIO
{
    /// <summary>
    /// Being a struct, a value returned from Find is a copy, and equality in Contains and Remove
    /// compares all fields.
    /// </summary>
    [Serializable]
    public struct PhotoMetaData
    {
        public string UID;
        public string PngFileName;
        public string DateTime;

        public List<StampMetaData> StampMetaData;
        public string Description;
    }
}
