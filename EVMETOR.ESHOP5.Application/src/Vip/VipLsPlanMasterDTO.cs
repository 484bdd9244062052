using System;
using System.Collections.Generic;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using Newtonsoft.Json;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// 分销活动表头业务DTO
    /// </summary>
    public class VipLsPlanMasterDTO : BaseReportDTO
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
        /// 方案备注
        /// </summary>
        public string plan_memo { get; set; }
        /// <summary>
        /// 有效开始日期
        /// </summary>
         [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? begin_date { get; set; }
        /// <summary>
        /// 有效截止日期
        /// </summary>
         [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? end_date { get; set; }
        /// <summary>
        /// 适用会员类型
        /// </summary>
        public string vip_type { get; set; }
        /// <summary>
        /// 适用会员类型描述
        /// </summary>
        public string vip_type_name { get; set; }
        /// <summary>
        /// 已创建的凭证数量（已发放的凭证数量）
        /// </summary>
        public int? usedcert_num { get; set; }
        /// <summary>
        /// 审核标志
        /// </summary>
        public string approve_flag { get; set; }
        /// <summary>
        /// 停用标志
        /// </summary>
        public string stop_flag { get; set; }
        /// <summary>
        /// 经办日期
        /// </summary>
         [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? oper_date { get; set; }
        /// <summary>
        /// 经办人
        /// </summary>
        public string oper_man { get; set; }
        /// <summary>
        /// 经办人名
        /// </summary>
        public string oper_man_name { get; set; }
        /// <summary>
        /// 审核日期
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? confirm_date { get; set; }
        /// <summary>
        /// 审核人
        /// </summary>
        public string confirm_man { get; set; }
        /// <summary>
        /// 审核人名
        /// </summary>
        public string confirm_man_name { get; set; }
        /// <summary>
        /// 停用日期
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? stop_date { get; set; }
        /// <summary>
        /// 停用人
        /// </summary>
        public string stop_man { get; set; }
        /// <summary>
        /// 停用人名
        /// </summary>
        public string stop_man_name { get; set; }
        
        /// <summary>
        /// 是否门店分贯
        /// </summary>
        public string branch_flag { get; set; }
        /// <summary>
        /// 门店分贯集合
        /// </summary>
        public List<VipLsPlanBranchDTO> branchs { get; set; }
        /// <summary>
        /// 统计凭证集合
        /// </summary>
        public List<VipLsStatisticsCertDTO> statistics_certs { get; set; }
        /// <summary>
        /// 已发放凭证集合
        /// </summary>
        public List<VipLsSendCertDTO> send_certs { get; set; }
    }
}
