/*
 * One member's entry within a site, as plain serializable fields.
 */
using System;

namespace KinmasMaster.Models
{
    [Serializable]
    public class site_member_info
    {
        public string site_id;
        public string member_id;
        public short member_identity;
        public string password;
        public string name;
        public short gender;
        public string photo;
        public string app_version;
        public string create_datetime;
        /// <summary>
        /// A Database.ActionFlag number, such as 1 (ADD) while not yet uploaded.
        /// </summary>
        public short action_flag;
    }
}
