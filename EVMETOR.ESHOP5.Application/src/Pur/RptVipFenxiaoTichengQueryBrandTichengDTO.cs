/*
 * Holds one row of the commission report grouped by branch, referring member and brand; its
 * property names match the query's column aliases, so each row maps by name.
 */
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Pur
{
    /// <summary>
    /// 品牌提成明细表
    /// </summary>
    public class RptVipFenxiaoTichengQueryBrandTichengDTO : BaseReportDTO
    {
        public string branch_no { set; get; }//门店
        public string branch_name { get; set; }//门店
        public string card_id { get; set; }//会员号
        public string card_no { get; set; }//会员卡号
        public string vip_name { get; set; }//会员名字
        public string card_type { get; set; }//会员类型
        public string item_brand { get; set; }//品牌
        public string item_brandname { get; set; }//品牌名称
        public decimal? sale_qty { set; get; }//销售数量
        public decimal? sale_amt { set; get; }//销售金额
        /// <summary>
        /// This is total deduct over total sales for the group, or 1 when the group's sales sum to
        /// zero.
        /// </summary>
        public decimal? deduct_rate { set; get; }//提成比例
        public decimal? deduct_amt { set; get; }//提成金额
        public decimal? up_father1_deduct_amt { set; get; }//直接上线提成
        public decimal? up_father2_deduct_amt { set; get; }//间接上线提成
    }
}
