/*
 * Serializable row of public fields describing one named angle within a group for a site. Its
 * numeric id fields are stored as given, and nothing here checks or interprets them.
 */
using System;

namespace KinmasMaster.Models
{
    [Serializable]
    public class angle_configuration
    {
        public string site_id;
        public string angle_configuration_id;
        public string angle_group_name;
        public string angle_name;
        public short angle_type_id;
        public short vector_id_1;
        public short plane_id_1;
        public short quaternion_position_id_1;
        public short vector_id_2;
        public short quaternion_position_id_2;
        public short direction_id;
        public byte angle_range;
        public byte derivation;
        public byte axis_id;
    }
}
