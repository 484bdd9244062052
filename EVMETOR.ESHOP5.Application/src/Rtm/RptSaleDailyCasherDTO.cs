/*
 * Holds one row of the cashier payment report: branch class, branch and operator identity, then
 * nullable decimal totals per payment way. The property names mirror the column aliases of the
 * query in RptSaleDailyCasherAppService.
 */
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Rtm
{
   /// <summary>
   /// branch_no holds only the four-character prefix that the query groups on, not a full branch
   /// code.
   /// </summary>
   public class RptSaleDailyCasherDTO : BaseReportDTO
    {
       /// <summary>
       /// 门店类型
       /// </summary>
       public string branch_clsno { get; set; }
       /// <summary>
       /// 门店类型名称
       /// </summary>
       public string branch_clsname { get; set; }
       /// <summary>
       /// 门店编码
       /// </summary>
       public string branch_no { get; set; }
       /// <summary>
       /// 门店名称
       /// </summary>
       public string branch_name { get; set; }
       /// <summary>
       /// 操作员
       /// </summary>
       public string oper_id { get; set; }
       /// <summary>
       /// 操作名称
       /// </summary>
       public string oper_name { get; set; }
       /// <summary>
       /// Net of RMB and ORD rows by sell_way, plus every LEV amount whatever its sell_way.
       /// </summary>
       public decimal? sale_cash_RMB { get; set; }
       public decimal? sale_cash_HKD { get; set; }
       public decimal? sale_cash_USD { get; set; }
       public decimal? sale_bill_RMB { get; set; }
       public decimal? sale_card_BANK { get; set; }
       public decimal? sale_card_SAV { get; set; }
       /// <summary>
       /// Built from 'CFP' rows, not from 'SAV' rows as its name might suggest.
       /// </summary>
       public decimal? sale_card_SAV1 { get; set; }
       public decimal? sale_card_SHP { get; set; }
       public decimal? sale_card_VIP { get; set; }
       public decimal? sale_cash_GZH { get; set; }
       /// <summary>
       /// Sums only 'A' rows whose memo ends with the matched text and whose pay_way is not GZH.
       /// </summary>
       public decimal? sale_cash_GHK { get; set; }
       public decimal? sale_cash_JiCi { get; set; }
        /// <summary>
        /// 储值卡
        /// </summary>
        public decimal? sale_CHG { get; set; }
       public decimal? other_payway { get; set; }
       public decimal? trade_cash_RMB { get; set; }
       public decimal? sum_pay_RMB { get; set; }
        /// <summary>
        /// 汇率转换
        /// </summary>
       public decimal? sum_pay_RMB_CONVERT { get; set; }
       /// <summary>
       /// Net total that leaves out SAV, GZH, CHG and some CFP rows, minus LEP amounts.
       /// </summary>
       public decimal? sum_pay_sj { get; set; }
        /// <summary>
        /// wzf支付发守
        /// </summary>
       public decimal? sale_wzf {get;set;}
        /// <summary>
        /// zfb移动支付
        /// </summary>
       public decimal? sale_zfb { get; set; }
       /// <summary>
       /// wxf微信支付
       /// </summary>
       public decimal? sale_wxf { get; set; }

       /// <summary>
       /// 华夏银联支付宝
       /// </summary>
       public decimal? sale_swx { get; set; }

       /// <summary>
       /// 华夏银联微信支付
       /// </summary>
       public decimal? sale_szf { get; set; }
        
       /// <summary>
        /// 华夏银联第三方统计
        /// </summary>
       public decimal? sale_spay { get; set; }
    }
}
