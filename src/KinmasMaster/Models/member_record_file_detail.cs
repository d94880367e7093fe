/*
 * One file of a recording. data_type selects the MotionData or Video folder, the last segment of
 * file_name names the local copy, and file_path is the URL it downloads from.
 */
using System;

namespace KinmasMaster.Models
{
    [Serializable]
    public class member_record_file_detail
    {
        public string team_id;
        public string member_id;
        public string record_file_id;
        public short data_type;
        public short clothing_type;
        public string file_name;
        public string file_path;
        public long file_size;
        public short active_flag;
        public short action_flag;
    }
}
