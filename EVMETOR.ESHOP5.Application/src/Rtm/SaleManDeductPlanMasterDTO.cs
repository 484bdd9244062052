using Newtonsoft.Json;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using System;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// Plan header without detail rows; unlike the detail type it carries stop_flag and has no
    /// range_flag, sale_man or oper_branch.
    /// </summary>
    public class SaleManDeductPlanMasterDTO : BaseEntityDTO
    {
        /// <summary>
        /// 方案编号
        /// </summary>
        public string plan_no { get; set; }
        /// <summary>
        /// 方案名称
        /// </summary>
        public string plan_name { get; set; }
        /// <summary>
        /// 备注
        /// </summary>
        public string plan_memo { get; set; }
        /// <summary>
        /// 开始日期
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeYMDConverter))]
        public DateTime begin_date { get; set; }
        /// <summary>
        /// 结束日期
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeYMDConverter))]
        public DateTime end_date { get; set; }
        /// <summary>
        /// 制单日期
        /// </summary>
        public DateTime oper_date { get; set; }
        /// <summary>
        /// 制单人
        /// </summary>
        public string oper_id { get; set; }
        /// <summary>
        /// 审核日期
        /// </summary>
        public DateTime? work_date { get; set; }
        /// <summary>
        /// 审核人
        /// </summary>
        public string confirm_man { get; set; }
        /// <summary>
        /// 提成类型 1：折扣率 2：提成金额 3：规则
        /// </summary>
        public string deduct_type { get; set; }
        /// <summary>
        /// 作废人
        /// </summary>
        public string stop_id { get; set; }
        /// <summary>
        /// 作废日期
        /// </summary>
        public DateTime? stop_date { get; set; }
        /// <summary>
        /// 审核标志 0：未审核 1：已审核 2：已制单
        /// </summary>
        public string approve_flag { get; set; }
        /// <summary>
        /// 作废标志 0：未作废 1：作废
        /// </summary>
        public string stop_flag { get; set; }
    }
}
