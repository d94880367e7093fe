/*
 * Serializable row describing a class at a site: id, name, description and creation time.
 */
using System;

namespace KinmasMaster.Models
{
    [Serializable]
    public class site_class_info
    {
        public string site_id;
        public string site_class_id;
        public string class_name;
        public string description;
        public string create_datetime;
    }
}
