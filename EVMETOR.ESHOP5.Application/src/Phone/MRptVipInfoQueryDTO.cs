/*
 * Holds one row of the active VIP card report, with property names matching the column aliases its
 * query selects.
 */
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Phone
{
  public class MRptVipInfoQueryDTO:BasePhoneReportDTO
    {
       #region 属性
       public string card_id { get; set; }//VIP卡号
       public string card_no { get; set; }//会员编号
       public string vip_name { get; set; }//VIP姓名
       public string mobile { get; set; }//手机号码
       public decimal? residual_amt { get; set; }//储值卡余额
       public decimal? acc_num { get; set; }//积分余额
       public int? giftcert_count { get; set; }//可用礼品券
       #endregion
    }
}
