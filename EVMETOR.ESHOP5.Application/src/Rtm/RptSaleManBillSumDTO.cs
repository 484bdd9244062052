using System;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// One row per salesman, filled from the columns RptSaleManBillSumAppService selects.
    /// </summary>
    public class RptSaleManBillSumDTO : BaseReportDTO
    {
        /// <summary>
        /// 营业员编号
        /// </summary>
        public string sale_man { get; set; }

        /// <summary>
        /// 营业员名称
        /// </summary>
        public string sale_name { get; set; }

        /// <summary>
        /// 小票数量
        /// </summary>
        public decimal? all_qty { get; set; }

        /// <summary>
        /// 小票数量占比
        /// </summary>
        public decimal? qty_percent { get; set; }

        /// <summary>
        /// 小票金额
        /// </summary>
        public decimal? all_money { get; set; }

        /// <summary>
        /// 小票金额占比
        /// </summary>
        public decimal? money_percent { get; set; }

        /// <summary>
        /// 销售数量
        /// </summary>
        public decimal? sale_qty { get; set; }

        /// <summary>
        /// 销售金额
        /// </summary>
        public decimal? sale_money { get; set; }

        /// <summary>
        /// 退货数量
        /// </summary>
        public decimal? ret_qty { get; set; }

        /// <summary>
        /// 退货金额
        /// </summary>
        public decimal? ret_money { get; set; }

        /// <summary>
        /// 赠送数量
        /// </summary>
        public decimal? giv_qty { get; set; }

        /// <summary>
        /// Sum of 'CHG' payments, with returns negated and gifts counted as zero.
        /// </summary>
        public decimal? chg_amt { get; set; }

        /// <summary>
        /// all_money minus chg_amt, each rounded to four places before summing.
        /// </summary>
        public decimal? real_amt { get; set; }
        public String oper_date { get; set; }
    }
}
