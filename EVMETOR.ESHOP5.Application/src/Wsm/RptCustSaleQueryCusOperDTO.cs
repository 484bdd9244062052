using EVMETOR.ESHOP5.Application.Core;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    /// <summary>
    /// 客户销售汇总
    /// </summary>
    public class RptCustSaleQueryCusOperDTO : BaseReportDTO
    {
        /// <summary>
        /// 客户编码
        /// </summary>
        public string sup_no { get; set; }
        /// <summary>
        /// 客户名称
        /// </summary>
        public string sup_name { get; set; }
        /// <summary>
        /// 业务员编码
        /// </summary>
        public string order_man { get; set; }
        /// <summary>
        /// 业务员名称
        /// </summary>
        public string oper_name { get; set; }
        /// <summary>
        /// 小计数量
        /// </summary>
        public decimal? sml_qty { get; set; }
        /// <summary>
        /// 小计金额
        /// </summary>
        public decimal? sml_amt { get; set; }

        /// <summary>
        /// 销售数量
        /// </summary>
        public decimal? real_qty { get; set; }
        /// <summary>
        /// 销售金额
        /// </summary>
        public decimal? sub_amt { get; set; }
        /// <summary>
        /// 退货数量
        /// </summary>
        public decimal? return_qty { get; set; }
        /// <summary>
        /// 退货金额
        /// </summary>
        public decimal? return_amt { get; set; }
        /// <summary>
        /// 送货数量
        /// </summary>
        public decimal? send_qty { get; set; }
        /// <summary>
        /// 送货金额
        /// </summary>
        public decimal? send_amt { get; set; }
        /// <summary>
        /// 成本金额
        /// </summary>
        public decimal? cost_amt { get; set; }
        /// <summary>
        /// 毛利金额
        /// </summary>
        public decimal? avg_amt { get; set; }
        /// <summary>
        /// 毛利率
        /// </summary>
        public string profit_per { get; set; }
    }
}
