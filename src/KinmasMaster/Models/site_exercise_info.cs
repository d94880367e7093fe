/*
 * Serializable description of a site exercise. FileUtil names the exercise's folder after
 * exercise_name and stores the description media under its Video folder, using the last segment of
 * description_media as the file name.
 */
using System;

namespace KinmasMaster.Models
{
    [Serializable]
    public class site_exercise_info
    {
        public string site_id;
        public string site_exercise_id;
        public string exercise_name;
        public short initial_pose_id;
        public string create_datetime;
        public short active_flag;
        public short action_flag;
        public string description;
        public string description_media;
        public int exercise_time;

        /// <summary>
        /// Field-by-field copy. The strings are shared references, and since strings can't change,
        /// edits to the copy never reach the original.
        /// </summary>
        public site_exercise_info Clone()
        {
            return new site_exercise_info
            {
                site_id = site_id,
                site_exercise_id = site_exercise_id,
                exercise_name = exercise_name,
                initial_pose_id = initial_pose_id,
                create_datetime = create_datetime,
                active_flag = active_flag,
                action_flag = action_flag,
                description = description,
                description_media = description_media,
                exercise_time = exercise_time
            };
        }

        /// <summary>
        /// Identity is the site_id and site_exercise_id pair, so edited copies from Clone still
        /// equal the original. GetHashCode uses the same pair, keeping both consistent for
        /// dictionary keys.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is site_exercise_info)
            {
                var info = obj as site_exercise_info;
                return site_id == info.site_id && site_exercise_id == info.site_exercise_id;
            }
            return false;
        }

        public override int GetHashCode()
        {
            return (site_id, site_exercise_id).GetHashCode();
        }
    }
}
