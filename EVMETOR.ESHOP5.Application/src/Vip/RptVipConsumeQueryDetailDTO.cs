using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using System;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// One row per card, with its opening data and its latest sale. oper_date is required, but the
    /// latest-sale time can be null.
    /// </summary>
    public class RptVipConsumeQueryDetailDTO : BaseReportDTO
    {
        /// <summary>
        /// 卡id
        /// </summary>
        public string card_id { get; set; }
        /// <summary>
        /// 卡号
        /// </summary>
        public string card_no { get; set; }
        /// <summary>
        /// 姓名
        /// </summary>
        public string vip_name { get; set; }
        /// <summary>
        /// 开卡日期
        /// </summary>
        public DateTime oper_date { get; set; }
        /// <summary>
        /// 开卡门店
        /// </summary>
        public string branch_name { get; set; }
        /// <summary>
        /// 会员类型
        /// </summary>
        public string card_type { get; set; }
        /// <summary>
        /// 最近消费时间
        /// </summary>
        public DateTime? saledate_last { get; set; }
        /// <summary>
        /// 最近消费小票
        /// </summary>
        public string saleflowno_last { get; set; }
        /// <summary>
        /// Same pair as in the summary report: the id and name of the card's assigned sales guide.
        /// </summary>
        public string sale_id { get; set; }
        public string sale_name { get; set; }
    }
}
