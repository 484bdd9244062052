using Newtonsoft.Json;
using EVMETOR.ESHOP5.Common;
using System;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    /// <summary>
    /// Header of the order sheet; isStop defaults to false when not sent.
    /// </summary>
    public class MMMasterDTO : EVMETOR.ESHOP5.Application.Core.BaseBusinessMasterDTO
    {
        /// <summary>
        /// 是否终止
        /// </summary>
        public bool isStop { get; set; }
        /// <summary>
        /// 到达机构ID
        /// </summary>
        public string branch_no { get; set; }
        /// <summary>
        /// 到达机构名称
        /// </summary>
        public string branch_name { get; set; }
        /// <summary>
        /// 到达日期
        /// </summary>
        [Newtonsoft.Json.JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? pay_date { get; set; }
        /// <summary>
        /// 进货员Id
        /// </summary>
        public string order_man { get; set; }
        /// <summary>
        /// 进货员名称
        /// </summary>
        public string order_manName { get; set; }
        /// <summary>
        /// 计划单号
        /// </summary>
        public string voucher_no { get; set; }
        /// <summary>
        /// 费用类型
        /// </summary>
        public string pay_way { get; set; }
        /// <summary>
        /// 费用类型名称
        /// </summary>
        public string pay_name { get; set; }
        /// <summary>
        /// 保存为模板
        /// </summary>
        public string other1 { get; set; }
        /// <summary>
        /// 单据金额（计划单）
        /// </summary>
        public decimal? sheet_amt { get; set; }

        /// <summary>
        /// 订单状态
        /// </summary>
        public string order_status { get; set; }

        /// <summary>
        /// 审核状态
        /// </summary>
        public string audit_status { get; set; }

        /// <summary>
        /// The attribute sits above the doc comment; it still applies to valid_date and uses the
        /// full date-time converter, not the date-only one used on detail rows.
        /// </summary>
        [Newtonsoft.Json.JsonConverter(typeof(EvmetorDateTimeConverter))]
        /// <summary>
        /// 结算日期
        /// </summary>
        public DateTime? valid_date { get; set; }
        /// <summary>
        /// 送货区域Id
        /// </summary>
        public string deliveryAreaId { get; set; }
        /// <summary>
        /// 送货区域Name
        /// </summary>
        public string deliveryAreaName { get; set; }

        /// <summary>
        /// 优惠率-订单
        /// </summary>
        public decimal? discount { get; set; }
    }
}
