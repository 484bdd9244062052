/*
 * Holds one row of a per-sheet, per-item arrival report. It carries item and category keys, the
 * sheet number, the same quantity and amount measures as the category report, supplier number and
 * name, and a valid date. Every measure is a nullable decimal, so it can be empty.
 */
using System;
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.Application.Pur
{
    public class RptArrivalRateDTO : EVMETOR.ESHOP5.Application.Core.BaseReportDTO
    {
        public string item_clsno { get; set; }
        public string item_no { get; set; }
        public string item_name { get; set; }
        public string item_subno { get; set; }

        public string sheet_no { get; set; }
        public decimal? real_qty { get; set; }
        public decimal? real_amt { get; set; }
        public decimal? plus_amt { get; set; }
        public decimal? tax_amt { get; set; }
        public decimal? order_qty { get; set; }
        public decimal? order_amt { get; set; }
        public decimal? unreal_qty { get; set; }
        public decimal? unreal_amt { get; set; }
        public decimal? real_rat { get; set; }
        /// <summary>
        /// valid_date is written and read through EvmetorDateTimeConverter when serialized with
        /// Newtonsoft.Json.
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? valid_date { get; set; }
        public string supcust_no { get; set; }
        public string sup_name { get; set; }

    }
}
