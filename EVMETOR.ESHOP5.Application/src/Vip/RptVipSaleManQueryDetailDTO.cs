/*
 * Holds one row of the salesman change detail report. The property names match the column aliases
 * in that query, including old_sale_* and new_sale_* for the salesman before and after each
 * change.
 */
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using System;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public class RptVipSaleManQueryDetailDTO : BaseReportDTO
    {
        public string card_id { get; set; }
        
        public string card_no { get; set; }
        public string vip_name { get; set; }
        public string type_name { get; set; }
        public string vip_add { get; set; }
        public string vip_tel { get; set; }
        public string mobile { get; set; }
        public string oper_name { get; set; }

        /// <summary>
        /// Serialized through EvmetorDateTimeConverter instead of Json.NET's default date handling.
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))] 
		public DateTime? oper_date { get; set; }
        
        public string old_sale_id { get; set; }
        public string old_sale_name { get; set; }  

        public string new_sale_id { get; set; }
        public string new_sale_name { get; set; }
        public string branch_name { get; set; }

    }
}
