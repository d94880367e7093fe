/*
 * Serializable link that places a site exercise in a class at a given position.
 */
using System;

namespace KinmasMaster.Models
{
    [Serializable]
    public class site_class_info_exercise
    {
        public string site_id;
        public string site_class_id;
        public string site_exercise_id;
        public short exercise_order;

        /// <summary>
        /// Two links are equal when the site, class and exercise ids match. exercise_order is
        /// ignored, so the same exercise at another position still counts as equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is site_class_info_exercise)
            {
                var info = obj as site_class_info_exercise;
                return site_id == info.site_id && site_class_id == info.site_class_id && site_exercise_id == info.site_exercise_id;
            }
            return false;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
