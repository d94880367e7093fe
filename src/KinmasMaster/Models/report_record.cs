/*
 * Serializable row for a member's report, referencing a recording file and a behavior record, with
 * its order, time, name, tester member id and flags.
 */
using System;

namespace KinmasMaster.Models
{
    [Serializable]
    public class report_record
    {
        public string team_id;
        public string member_id;
        public string report_record_id;
        public short report_order;
        public string report_datetime;
        public string record_file_id;
        public string human_behaviors_record_id;
        public string tester_member_id;
        public short active_flag;
        public short action_flag;
        public string report_name;
    }
}
