using System;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// 会员分销提成方案表头业务DTO
    /// </summary>
    public class VipFenxiaoTichengDTO : BaseEntityDTO
    {
        /// <summary>
        /// 方案编号
        /// </summary>
        public string plan_no { get; set; }
        /// <summary>
        /// 方案名
        /// </summary>
        public string plan_name { get; set; }
        /// <summary>
        /// 备注
        /// </summary>
        public string plan_memo { get; set; }
        /// <summary>
        /// 审核标志
        /// </summary>
        public string approve_flag { get; set; }
        /// <summary>
        /// 停用标志
        /// </summary>
        public string stop_flag { get; set; }
        /// <summary>
        /// 经办人工号
        /// </summary>
        public string oper_id { get; set; }
        /// <summary>
        /// 经办人
        /// </summary>
        public string oper_man { get; set; }
        /// <summary>
        /// 经办日期
        /// </summary>
        public DateTime? oper_date { get; set; }
        /// <summary>
        /// 审核人
        /// </summary>
        public string confirm_man { get; set; }
        /// <summary>
        /// 审核日期
        /// </summary>
        public DateTime? confirm_date { get; set; }
        /// <summary>
        /// 停用人
        /// </summary>
        public string stop_man { get; set; }
        /// <summary>
        /// 停用日期
        /// </summary>
        public DateTime? stop_date { get; set; }
        /// <summary>
        /// 提成方式（%,quantity）
        /// </summary>
        public string push_type { get; set; }
    }
}
