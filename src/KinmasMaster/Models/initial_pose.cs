/*
 * Serializable id and name pair for an initial pose.
 */
using System;

namespace KinmasMaster.Models
{
    [Serializable]
    public class initial_pose
    {
        public short initial_pose_id;
        public string initial_pose_name;
    }
}
