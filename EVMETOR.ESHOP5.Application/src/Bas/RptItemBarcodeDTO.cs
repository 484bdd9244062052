/*
 * Carries one row of the item barcode report, with properties named like the column aliases of
 * RptItemBarcodeAppService's select.
 */
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using System;

namespace EVMETOR.ESHOP5.Application.Bas
{
    /// <summary>
    /// One row of the item barcode report. modify_date is serialized with
    /// EvmetorDateTimeConverter.
    /// </summary>
    public class RptItemBarcodeDTO : BaseReportDTO
    {


        public string item_no { get; set; }

        public string item_name { get; set; }
        public string item_subno { get; set; }

        public string item_barcode { get; set; }
        public string item_clsno { get; set; }

        /// <summary>
        /// Comes from a scalar subquery, so it is null when item_clsno has no class row.
        /// </summary>
        public string item_clsname { get; set; }
        public string item_picture { get; set; }

        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? modify_date { get; set; }







    }
}
