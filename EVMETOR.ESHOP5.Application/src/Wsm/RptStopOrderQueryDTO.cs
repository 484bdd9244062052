/*
 * Row shape for the stop-order report, holding the sheet columns and looked-up names that the
 * query selects. order_status is text because the query already returns a label, and the three
 * dates pass through EvmetorDateTimeConverter when serialized to or from JSON.
 */
using EVMETOR.ESHOP5.Application.Core;
using System;
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    public class RptStopOrderQueryDTO : BaseReportDTO
    {
		public String sheet_no { get; set; }
		public String supcust_no { get; set; }
		public String sup_name { get; set; }
		public String branch_no { get; set; }
		public String branch_name { get; set; }
		public String order_man { get; set; }
		public String order_manname { get; set; }
		[JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? valid_date { get; set; }
		public String confirm_manname { get; set; }
		public String oper_name { get; set; }
		public String oper_id { get; set; }
		[JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? oper_date { get; set; }
		public String order_status { get; set; }
		public Decimal? sheet_amt { get; set; }
		[JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? work_date { get; set; }
		public String memo { get; set; }
    }
}
