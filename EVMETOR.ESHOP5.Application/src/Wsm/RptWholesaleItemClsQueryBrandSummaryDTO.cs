/*
 * Row shape for the brand summary: brand code and name, supplier code and name, and twelve
 * nullable decimals carrying the same twelve names that the service sums for its totals row.
 */
using EVMETOR.ESHOP5.Application.Core;
using System;
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    public class RptWholesaleItemClsQueryBrandSummaryDTO : BaseReportDTO
    {
		public String item_brand { get; set; }
		public String item_brandname { get; set; }
		public String supcust_no { get; set; }
		public String sup_name { get; set; }
		public Decimal? sml_real_qty { get; set; }
		public Decimal? sml_sub_amt { get; set; }
		public Decimal? sub_tax_amt { get; set; }
		public Decimal? tax_amt { get; set; }
		public Decimal? real_qty { get; set; }
		public Decimal? sub_amt { get; set; }
		public Decimal? return_qty { get; set; }
		public Decimal? return_amt { get; set; }
		public Decimal? send_qty { get; set; }
		public Decimal? send_amt { get; set; }
		public Decimal? cost_amt { get; set; }
		public Decimal? avg_amt { get; set; }
    }
}
