/*
 * Per-sale row for the VIP sale detail report, with card number and id, member name, flow number,
 * card type name and branch, plus nullable quantity and amount.
 */
using Newtonsoft.Json;
using System;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public partial class RptVipSaleQueryVipDetailDTO : BaseReportDTO
    {
        public string card_no { get; set; }
        public string vip_name { get; set; }
        public string flow_no { get; set; }
        public decimal? sale_qty { get; set; }
        public decimal? sale_money { get; set; }
        public string type_name { get; set; }
        public string card_id { get; set; }
        public string branch_name { get; set; }
    }
}
