/*
 * Item summary report row with item code, name, size, unit and branch, plus nullable summed
 * quantity and amount, so a row can carry no value instead of zero.
 */
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public class RptVipSaleQueryItemSumDTO : BaseReportDTO
    {
        public string item_no { get; set; }
        public string item_name { get; set; }
        public decimal? sale_qty { get; set; }
        public decimal? sale_money { get; set; }
        public string item_size { get; set; }
        public string unit_no { get; set; }
        public string branch_name { get; set; }
    }
}
