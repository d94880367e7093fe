/*
 * Holds one team's data as plain public fields with no logic; the Serializable attribute lets
 * serializers copy it field by field.
 */
using System;

namespace KinmasMaster.Models
{
    [Serializable]
    public class team_info
    {
        public string team_id;
        public string team_name;
        public string team_url;
        public string team_logo;
        public short team_status;
        public string team_country;
        public string team_address;
        public string contact_email;
        public string contact_name;
        public string site_id;
        public short permission_level;
        public string create_datetime;
    }
}
