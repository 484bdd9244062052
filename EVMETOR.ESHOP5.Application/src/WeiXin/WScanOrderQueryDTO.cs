/*
 * Holds one row of the order query result, and its property names match the column aliases
 * selected in WScanOrderQueryAppService. pay_type, paystatus and check_status are strings because
 * the query turns their stored codes into text labels. Nullable numbers and dates allow for NULLs
 * coming through the left joins.
 */
using System;

namespace EVMETOR.ESHOP5.Application.WeiXin
{
    public class WScanOrderQueryDTO : EVMETOR.ESHOP5.Application.Core.BaseReportDTO
    {
        public string branch_no { get; set; }
        public string branch_name { get; set; }//门店名称
        public string orderno { get; set; }// 订单编号
        public string flow_no { get; set; }//流水号
        public decimal? tot_amt { get; set; }// 订单金额
        public string paystatus { get; set; }// 付款状态
        public string pay_type { get; set; }// 付款方式
        public DateTime? operdate { get; set; }// 操作日期
        public string check_status { get; set; }// 验货状态
        public string oper_name { get; set; }// 验货人
        public DateTime? check_date { get; set; }// 验货日期
        public string itemno { get; set; }// 商品编码
        public string item_name { get; set; }// 商品名称
        public decimal? ordernum { get; set; }// 数量
        public decimal? saleprice { get; set; }// 售价
        public string card_id { get; set; }// 卡号
        public string vip_name { get; set; }// 会员名称
    }
}
