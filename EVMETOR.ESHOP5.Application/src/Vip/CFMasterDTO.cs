using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using System;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// Header of a member-card consumption sheet, holding card, member, salesperson and approval
    /// fields.
    /// </summary>
    public class CFMasterDTO : BaseSheetMasterDTO
    {
        public string pay_way { get; set; }
        /// <summary>
        /// 卡片唯一标识
        /// </summary>
        public string card_id { get; set; }
        /// <summary>
        /// 卡号
        /// </summary>
        public string card_no { get; set; }
        /// <summary>
        /// 会员姓名
        /// </summary>
        public string vip_name { get; set; }
        /// <summary>
        /// 售馆柜行号码
        /// </summary>
        public string branch_no { get; set; }
        /// <summary>
        /// 销售员编码
        /// </summary>
        public string sale_id { get; set; }
        /// <summary>
        /// 销售员姓名
        /// </summary>
        public string sale_name { get; set; }
        /// <summary>
        /// 售馆柜行名称
        /// </summary>
        public string branch_name { get; set; }
        /// <summary>
        /// 审核人ID
        /// </summary>
        public string confirm_man { get; set; }
        /// <summary>
        /// 审核人姓名
        /// </summary>
        public string confirm_manName { get; set; }
        /// <summary>
        /// 消费日期
        /// </summary>
        [Newtonsoft.Json.JsonConverter(typeof(EvmetorDateTimeConverter))]
        public Nullable<DateTime> work_date { get; set; }
        /// <summary>
        /// DealApproveReturnMasterDTO sets this to true after approval.
        /// </summary>
        public bool isApproved { get; set; }
        /// <summary>
        /// 卡片审核标识(0未审核，1已审核，100审核作废)
        /// </summary>
        public string approve_flag { get; set; }
        /// <summary>
        /// Display name for pay_way.
        /// </summary>
        public string pay_name { get; set; }
    }
}
