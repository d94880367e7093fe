/*
 * Header row of a recording. FileUtil finds its detail rows, and through them its local files, by
 * member_id and record_file_id.
 */
using System;

namespace KinmasMaster.Models
{
    [Serializable]
    public class member_record_file
    {
        public string team_id;
        public string member_id;
        public string record_file_id;
        public string record_name;
        public short initial_pose_id;
        public string start_datetime;
        public string end_datetime;
        public float time_offset;
        public short active_flag;
        public short action_flag;
    }
}
