/*
 * Links a site's team to one angle configuration; plain serializable fields.
 */
using System;

namespace KinmasMaster.Models
{
    [Serializable]
    public class team_angle_configuration_mapping
    {
        public string site_id;
        public string team_id;
        public string angle_configuration_id;
    }
}
