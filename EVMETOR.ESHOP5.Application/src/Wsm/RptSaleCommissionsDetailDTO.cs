/*
 * Row shape for the commission detail report: salesperson, sheet and transaction numbers, branch,
 * item with its size, quantity, price and the three money amounts per line. work_date is held as a
 * string, so no date converter applies to it.
 */
using EVMETOR.ESHOP5.Application.Core;
using System;
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    public class RptSaleCommissionsDetailDTO : BaseReportDTO
    {
		public String order_man { get; set; }
		public String oper_name { get; set; }
		public String sheet_no { get; set; }
		public String trans_no { get; set; }
		public String branch_no { get; set; }
		public String branch_name { get; set; }
		public String item_no { get; set; }
		public String item_name { get; set; }
		public String item_size { get; set; }
		public Decimal? real_qty { get; set; }
		public Decimal? sum_money { get; set; }
		public Decimal? dpfm_amt { get; set; }
		public Decimal? profit_amt { get; set; }
		public Decimal? price { get; set; }
		public String work_date { get; set; }
    }
}
