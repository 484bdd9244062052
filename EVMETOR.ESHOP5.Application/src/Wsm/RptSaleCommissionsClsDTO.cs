/*
 * Row shape for the commission report by category: salesperson id and name, item category code and
 * name, and the three summed money fields as nullable decimals.
 */
using EVMETOR.ESHOP5.Application.Core;
using System;
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    public class RptSaleCommissionsClsDTO : BaseReportDTO
    {
		public String order_man { get; set; }
		public String oper_name { get; set; }
		public String item_clsno { get; set; }
		public String item_clsname { get; set; }
		public Decimal? sum_money { get; set; }
		public Decimal? dpfm_amt { get; set; }
		public Decimal? profit_amt { get; set; }
    }
}
