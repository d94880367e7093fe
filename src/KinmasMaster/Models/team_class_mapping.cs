/*
 * Links a site's team to one class; plain serializable fields.
 */
using System;

namespace KinmasMaster.Models
{
    [Serializable]
    public class team_class_mapping
    {
        public string site_id;
        public string team_id;
        public string site_class_id;
    }
}
