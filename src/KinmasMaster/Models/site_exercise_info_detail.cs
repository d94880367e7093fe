/*
 * Serializable file entry of a site exercise. FileUtil resolves it to <group>/Exercise/<exercise
 * name>/<MotionData|Video>/<last segment of file_name> and downloads it from file_path.
 */
using System;

namespace KinmasMaster.Models
{
    [Serializable]
    public class site_exercise_info_detail
    {
        public string site_id;
        public string site_exercise_id;
        public short data_type;
        public short clothing_type;
        public string file_name;
        public string file_path;
        public long file_size;
        public short active_flag;
        public short action_flag;

        /// <summary>
        /// Copies all nine fields, so the copy can be edited without touching the original row.
        /// </summary>
        public site_exercise_info_detail Clone()
        {
            return new site_exercise_info_detail
            {
                site_id = site_id,
                site_exercise_id = site_exercise_id,
                data_type = data_type,
                clothing_type = clothing_type,
                file_name = file_name,
                file_path = file_path,
                file_size = file_size,
                active_flag = active_flag,
                action_flag = action_flag
            };
        }
    }
}
