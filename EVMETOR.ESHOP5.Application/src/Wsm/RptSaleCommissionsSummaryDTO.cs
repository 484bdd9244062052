/*
 * Row shape for the per-salesperson commission summary: salesperson id and name with the three
 * summed money amounts.
 */
using EVMETOR.ESHOP5.Application.Core;
using System;
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    public class RptSaleCommissionsSummaryDTO : BaseReportDTO
    {
		public String order_man { get; set; }
		public String oper_name { get; set; }
		public Decimal? sum_money { get; set; }
		public Decimal? dpfm_amt { get; set; }
		public Decimal? profit_amt { get; set; }
    }
}
