/*
 * Flat summary row for a sheet with no base class, holding identifiers, branch, operator and
 * status strings and one nullable date.
 */
using System;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using Newtonsoft.Json;

namespace EVMETOR.ESHOP5.Application.Bas
{
    public class PXOrderDTO
    {
        public string sheet_no { get; set; }

        /// <summary>
        /// approved is a string rather than a bool, so its values are whatever text the source
        /// supplies.
        /// </summary>
        public string approved { get; set; }

        public string branch_no { get; set; }

        public string branch_name { get; set; }

        public string oper_name { get; set; }

        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? oper_date { get; set; }

        public string confirm_manName { get; set; }

        /// <summary>
        /// String is the same type as string; the differing spelling has no effect.
        /// </summary>
        public String memo { set; get; }

        public String branch_flag { get; set; }

        public string flag_name { get; set; }

        public string import_flag { get; set; }
    }
}
