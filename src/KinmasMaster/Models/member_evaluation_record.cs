/*
 * Serializable row tying a member's recording file to a site class and exercise, with the
 * evaluation time, assist value, tester member id and flags.
 */
using System;

namespace KinmasMaster.Models
{
    [Serializable]
    public class member_evaluation_record
    {
        public string team_id;
        public string member_id;
        public string record_file_id;
        public string site_id;
        public string site_class_id;
        public string site_exercise_id;
        public string eval_datetime;
        public short active_flag;
        public short action_flag;
        public short assist;
        public string tester_member_id;
    }
}
