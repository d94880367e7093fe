/*
 * Serializable rule linking a site exercise to an angle configuration, with level, value, score,
 * method and order fields. Nothing here interprets or checks those numbers.
 */
using System;

namespace KinmasMaster.Models
{
    [Serializable]
    public class site_exercise_info_evaluation_standard
    {
        public string site_id;
        public string site_exercise_id;
        public string angle_configuration_id;
        public short evaluation_level;
        public float evaluation_value;
        public float evaluation_score;
        public short evaluation_fix_level;
        public short evaluation_eigenvalues_id;
        public byte evaluation_method_id;
        public byte evaluation_order;
    }
}
