/*
 * The on-disk index of all saved photos. A new instance starts with an empty list and version
 * number 1.
 */
using System;
using System.Collections.Generic;

namespace Photography.FileIO
{
    [Serializable]
    public class PhotoMetaDataSave
    {
        public List<PhotoMetaData> Photos;
        public float VersionNumber;

        private const float CurrentVersionNumber = 1;

        public PhotoMetaDataSave()
        {
            Photos = new List<PhotoMetaData>();
            VersionNumber = CurrentVersionNumber;
        }
    }
}
