/*
 * Serializable row recording one member's level for one behavior type, with the record time,
 * tester member id, and active and action flags.
 */
using System;

namespace KinmasMaster.Models
{
    [Serializable]
    public class human_behaviors_record
    {
        public string team_id;
        public string member_id;
        public string human_behaviors_record_id;
        public string human_behaviors_type_id;
        public string human_behaviors_level_id;
        public string human_behaviors_record_datetime;
        public string tester_member_id;
        public short active_flag;
        public short action_flag;
    }
}
