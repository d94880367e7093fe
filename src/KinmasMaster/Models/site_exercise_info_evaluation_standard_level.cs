/*
 * Serializable site-specific name for an evaluation level number.
 */
using System;

namespace KinmasMaster.Models
{
    [Serializable]
    public class site_exercise_info_evaluation_standard_level
    {
        public string site_id;
        public short evaluation_level;
        public string evaluation_level_name;
    }
}
