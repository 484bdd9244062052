/*
 * Row shape for the item query report: item name, sub-number, category code and name, and six
 * pro_code text fields, all strings; further members come from BaseReportDTO.
 */
using EVMETOR.ESHOP5.Application.Core;
using System;
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    public partial class RptSSItemQueryDTO : BaseReportDTO
    {
		public String item_name { get; set; }
		public String item_subno { get; set; }
		public String item_clsno { get; set; }
		public String item_clsname { get; set; }
		public String pro_code1 { get; set; }
		public String pro_code2 { get; set; }
		public String pro_code3 { get; set; }
		public String pro_code4 { get; set; }
		public String pro_code5 { get; set; }
		public String pro_code6 { get; set; }
    }
}
