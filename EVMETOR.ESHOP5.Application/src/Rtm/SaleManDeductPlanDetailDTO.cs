using Newtonsoft.Json;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using System;
using System.Collections.Generic;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// Plan header with its commission detail rows; details holds the per-scope commission
    /// settings.
    /// </summary>
    public class SaleManDeductPlanDetailDTO : BaseEntityDTO
    {
        /// <summary>
        /// details starts as an empty list so callers can add rows or iterate without a null check.
        /// </summary>
        public SaleManDeductPlanDetailDTO()
        {
            details = new List<SaleManDeductPlanDeductSetDTO>();
        }
        /// <summary>
        /// 计划单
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
        /// 所属机构
        /// </summary>
        public string oper_branch { get; set; }
        /// <summary>
        /// 提成员工
        /// </summary>
        public string sale_man { get; set; }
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
        /// 制单人名称
        /// </summary>
        public string oper_name { get; set; }
        /// <summary>
        /// 审核日期
        /// </summary>
        public DateTime? work_date { get; set; }
        /// <summary>
        /// 审核人
        /// </summary>
        public string confirm_man { get; set; }
        /// <summary>
        /// 提成口径 0：出库量 1：出库额
        /// </summary>
        public string range_flag { get; set; }
        /// <summary>
        /// 提成类型 1：折扣率 2：提成金额 3：规则
        /// </summary>
        public string deduct_type { get; set; }
        /// <summary>
        /// 作废人
        /// </summary>
        public string stop_id { get; set; }
        /// <summary>
        /// 作废人名称
        /// </summary>
        public string stop_man { get; set; }
        /// <summary>
        /// 作废日期
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? stop_date { get; set; }
        /// <summary>
        /// 审核标志 0：未审核 1：已审核 2：已制单
        /// </summary>
        public string approve_flag { get; set; }
        /// <summary>
        /// 提成明细
        /// </summary>
        public List<SaleManDeductPlanDeductSetDTO> details { get; set; }
    }
    /// <summary>
    /// One commission line of a plan: the scope (item, category or brand), a quantity band from
    /// num_begin to num_end, and how dpfm_num is applied per dpfm_type.
    /// </summary>
    public class SaleManDeductPlanDeductSetDTO
    {
        /// <summary>
        /// items starts empty so a line with no rule steps serializes as an empty list rather than
        /// null.
        /// </summary>
        public SaleManDeductPlanDeductSetDTO()
        {
            items = new List<DeductValues>();
        }
        /// <summary>
        /// 代码分类编码
        /// </summary>
        public string code_no { get; set; }
        /// <summary>
        /// 代码分类名称
        /// </summary>
        public string code_name { get; set; }
        /// <summary>
        /// 流水号
        /// </summary>
        public decimal flow_id { get; set; }
        /// <summary>
        /// 明细行号
        /// </summary>
        public int row_id { get; set; }
        /// <summary>
        /// 方案单号
        /// </summary>
        public string plan_no { get; set; }
        /// <summary>
        /// 规则名称
        /// </summary>       
        public string rule_para { get; set; }
        /// <summary>
        /// 提成品号
        /// </summary>
        public string item_no { get; set; }
        /// <summary>
        /// 品类
        /// </summary>
        public string item_clsno { get; set; }
        /// <summary>
        /// 品牌
        /// </summary>
        public string item_brand { get; set; }
        /// <summary>
        /// 起点数量
        /// </summary>
        public decimal num_begin { get; set; }
        /// <summary>
        /// 截止数量
        /// </summary>
        public decimal num_end { get; set; }
        /// <summary>
        /// 计算方法 1：折扣率 2：提成金额
        /// </summary>
        public string dpfm_type { get; set; }
        /// <summary>
        /// 计算值
        /// </summary>
        public decimal dpfm_num { get; set; }
        /// <summary>
        /// 规则列表
        /// </summary>
        public List<DeductValues> items { get; set; }
    }

    /// <summary>
    /// One step of a rule: between num_begin and num_end, dpfm_num is applied by the method in
    /// dpfm_type.
    /// </summary>
    public class DeductValues
    {
        /// <summary>
        /// 行号
        /// </summary>
        public int row_id { get; set; }
        /// <summary>
        /// 起始值
        /// </summary>
        public decimal num_begin { get; set; }
        /// <summary>
        /// 截止值
        /// </summary>
        public decimal num_end { get; set; }
        /// <summary>
        /// 计算方法 1：折扣率 2：提成金额
        /// </summary>
        public string dpfm_type { get; set; }
        /// <summary>
        /// 计算值
        /// </summary>
        public decimal dpfm_num { get; set; }
    }

}
