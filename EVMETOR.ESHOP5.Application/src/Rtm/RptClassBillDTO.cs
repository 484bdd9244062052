/*
 * Carries one row of the class sales reports, with property names matching the column aliases
 * those queries select, so the two must be kept in step. Neither query selects oper_id, oper_name,
 * oper_date or the two percent fields.
 */
namespace EVMETOR.ESHOP5.Application.Rtm
{
    public class RptClassBillDTO : EVMETOR.ESHOP5.Application.Core.BaseReportDTO
    {
        public string branch_clsno { get; set; }//区域类型
        public string branch_clsname { get; set; }
        public string branch_no { get; set; }//商户编码
        public string branch_name { get; set; }//商户名称
        public string oper_id { get; set; }//操作员编码
        public string oper_name { get; set; }//操作员名称
        public string sell_way { get; set; }//销售方式
        public string item_clsno { get; set; }//商品分类编码
        public string item_clsname { get; set; }
        /// <summary>
        /// The class report nets returns into sale_qty and sale_money; the day report sums only
        /// sell_way 'A' rows into them.
        /// </summary>
        public decimal? sale_qty { get; set; }//销售数量（数量）无退货数量
        public decimal? sale_money { get; set; }//销售金额（金额）无退货金额
        public decimal? qty_percent { get; set; }//销售占比（数量）---------
        public decimal? money_percent { get; set; }//销售占比（金额）----------
        public string oper_date { get; set; }//当天日期

        public decimal? ret_money { get; set; }//退货金额
        public decimal? ret_qty { get; set; }//退货数量
        public decimal? giv_qty { get; set; }//赠品数量
        public decimal? all_money { get; set; }
        public decimal? all_qty { get; set; }


        public decimal? chg_amt { get; set; }//储值卡金额(支付金额)
        public decimal? real_amt { get; set; }//实收金额
    }
}
