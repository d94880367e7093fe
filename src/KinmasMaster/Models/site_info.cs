/*
 * Holds one site's data as plain public fields with no logic; the Serializable attribute lets
 * serializers copy it field by field.
 */
using System;

namespace KinmasMaster.Models
{
    [Serializable]
    public class site_info
    {
        public string site_id;
        public string site_name;
        public string site_url;
        public string site_logo;
        public short site_status;
        public string site_country;
        public string site_address;
        public string contact_email;
        public string contact_name;
        public short permission_level;
        public string create_datetime;
        /// <summary>
        /// Read as a MoxiEnum.KinmasReportForm value, so 0 means General.
        /// </summary>
        public short site_report_form;
    }
}
