/*
 * Serializable member id and email pair. Two instances are equal when both fields match, and the
 * hash is taken over the same tuple, so equal objects hash alike.
 */
using System;

namespace KinmasMaster.Models
{
    [Serializable]
    public class member_info
    {
        public string member_id;
        public string email;

        public override bool Equals(object obj)
        {
            if (obj is member_info)
            {
                var info = obj as member_info;
                return email == info.email && member_id == info.member_id;
            }
            return false;
        }

        public override int GetHashCode()
        {
            return (member_id, email).GetHashCode();
        }
    }
}
