/*
 * FileUtil downloads file_path and writes the resulting local path back into file_local_path
 * before saving the row.
 */
using System;

namespace KinmasMaster.Models
{
    [Serializable]
    public class device_version
    {
        public int device_version_id;
        public string device_fw_version;
        public string file_path;
        public string file_local_path;
        public string downward_compatible_sw;
    }
}
