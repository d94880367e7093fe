/*
 * Single serializable field holding a short version number.
 */
using System;

namespace KinmasMaster.Models
{
    [Serializable]
    public class database_version
    {
        public short version;
    }
}
