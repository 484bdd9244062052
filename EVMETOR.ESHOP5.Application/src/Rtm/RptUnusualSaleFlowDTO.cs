using System;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// 异常交易明细：一张小票一行，客单金额低于下限或高于上限
    /// </summary>
    public class RptUnusualSaleFlowDTO : BaseReportDTO
    {
        public string branch_no { get; set; }
        public string branch_name { get; set; }
        public string flow_no { get; set; }
        public DateTime? oper_date { get; set; }
        public string oper_id { get; set; }
        public string oper_name { get; set; }
        public string card_id { get; set; }
        public decimal? sale_qnty { get; set; }
        public decimal? sale_money { get; set; }
    }
}
