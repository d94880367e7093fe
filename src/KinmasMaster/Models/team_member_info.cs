/*
 * A team member's data as serializable fields, compared by team and member only.
 */
using System;

namespace KinmasMaster.Models
{
    [Serializable]
    public class team_member_info
    {
        public string team_id;
        public string member_id;
        public short member_identity;
        public string password;
        public string name;
        public short gender;
        public string photo;
        public string app_version;
        public string create_datetime;
        public short action_flag;

        /// <summary>
        /// Two entries are equal when team_id and member_id match, whatever their other fields
        /// hold, so the same member with a changed password or name still counts as equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            // Null or any other type gives false.
            if (obj is team_member_info)
            {
                var info = obj as team_member_info;
                return team_id == info.team_id && member_id == info.member_id;
            }
            return false;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
