/*
 * Serializable comment and suggestion text for an exercise, tied to the score range from min_score
 * to max_score.
 */
using System;

namespace KinmasMaster.Models
{
    [Serializable]
    public class site_exercise_info_evaluation_comments
    {
        public string site_id;
        public string site_exercise_id;
        public float max_score;
        public float min_score;
        public string evaluation_comment;
        public string evaluation_suggest;
    }
}
