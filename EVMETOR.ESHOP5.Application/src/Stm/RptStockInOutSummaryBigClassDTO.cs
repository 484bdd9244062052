/*
 * Holds one row of the stock in/out summary keyed by branch and item class, with in and out
 * quantities, average prices and amounts. Its fields are identical to
 * RptStockInOutSummaryMidClassDTO's.
 */
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.Application.Stm
{
    public class RptStockInOutSummaryBigClassDTO : BaseReportDTO
    {
        public string branch_no { get; set; }
        public string branch_name { get; set; }
        public string item_clsno { get; set; }
        public string item_clsname { get; set; }

        public decimal? in_qty { get; set; }
        public decimal? in_avg_price { get; set; }
        public decimal? in_amt { get; set; }
        public decimal? out_qty { get; set; }
        public decimal? out_avg_price { get; set; }
        public decimal? out_amt { get; set; }
    }
}
