/*
 * Serializable id and name pair for a behavior type.
 */
using System;

namespace KinmasMaster.Models
{
    [Serializable]
    public class human_behaviors_type
    {
        public string human_behaviors_type_id;
        public string human_behaviors_type_name;
    }
}
