/*
 * Links a site's team to one exercise; plain serializable fields.
 */
using System;

namespace KinmasMaster.Models
{
    [Serializable]
    public class team_exercise_mapping
    {
        public string site_id;
        public string team_id;
        public string site_exercise_id;
    }
}
