/*
 * Serializable row for one level of a behavior type, giving its number, name, description and
 * score, tied to the type by human_behaviors_type_id.
 */
using System;

namespace KinmasMaster.Models
{
    [Serializable]
    public class human_behaviors_level
    {
        public string human_behaviors_level_id;
        public string human_behaviors_type_id;
        public short level;
        public string human_behaviors_level_name;
        public string human_behaviors_level_description;
        public short human_behaviors_level_scores;
    }
}
