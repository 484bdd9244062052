using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Web;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Vip.Implement;

namespace EVMETOR.ESHOP5.Application.Vip
{
    #region   返回DTO


    /// <summary>
    /// Plan header. The flags are "0"/"1" strings, not bools. Here oper_id is the operator and
    /// oper_man is the name. In the detail DTO, oper_man is the operator and oper_man_name is the
    /// name.
    /// </summary>
    public class VipRepurchaseMarketingDTO : BaseEntityDTO
    {
        /// <summary>
        /// 明细流水
        /// </summary>
        public string plan_no { get; set; }
        /// <summary>
        /// 促销计划名称
        /// </summary>
        public string plan_name { get; set; }
        /// <summary>
        /// 计划备注
        /// </summary>
        public string plan_memo { get; set; }
        /// <summary>
        /// 0-未审核，1-已审核
        /// </summary>
        public string approve_flag { get; set; }
        /// <summary>
        /// 0-未停止，1-已停止
        /// </summary>
        public string stop_flag { get; set; }
        /// <summary>
        /// 操作员
        /// </summary>
        public string oper_id { get; set; }
        /// <summary>
        /// 操作员姓名
        /// </summary>
        public string oper_man { get; set; }
        /// <summary>
        /// 操作日期
        /// </summary>
        public DateTime? oper_date { get; set; }
        /// <summary>
        /// 审核员
        /// </summary>
        public string confirm_man { get; set; }
        /// <summary>
        /// 审核日期
        /// </summary>
        public DateTime? confirm_date { get; set; }
        /// <summary>
        /// 停用操作员
        /// </summary>
        public string stop_man { get; set; }
        /// <summary>
        /// 停用日期
        /// </summary>
        public DateTime? stop_date { get; set; }
        /// <summary>
        /// 推送受众类型
        /// </summary>
        public string push_type { get; set; }
    }

    /// <summary>
    /// 促销计划明细
    /// </summary>
    public class VipRepurchaseMarketingDetailDTO : BaseEntityDTO
    {
        /// <summary>
        /// 明细流水
        /// </summary>
        public string plan_no { get; set; }
        /// <summary>
        /// 促销计划名称
        /// </summary>
        public string plan_name { get; set; }
        /// <summary>
        /// 计划备注
        /// </summary>
        public string plan_memo { get; set; }
        /// <summary>
        /// 次数
        /// </summary>
        public decimal? purchase_num { get; set; }
        /// <summary>
        /// 开始日期
        /// </summary>
        public DateTime? begin_date { get; set; }
        /// <summary>
        /// 结束日期
        /// </summary>
        public DateTime? end_date { get; set; }
        /// <summary>
        /// 分公司
        /// </summary>
        public string branch_list { get; set; }
        /// <summary>
        /// 会员类型
        /// </summary>
        public string vip_type { get; set; }
        /// <summary>
        /// 会员类型名称
        /// </summary>
        public string vip_type_name { get; set; }
        /// <summary>
        /// 是否检测余额
        /// </summary>
        public string chk_amt { get; set; }
        /// <summary>
        /// 累计金额
        /// </summary>
        public decimal? send_amt { get; set; }
        /// <summary>
        /// 是否检测积分
        /// </summary>
        public string chk_acc { get; set; }
        /// <summary>
        /// 累计消费积分
        /// </summary>
        public decimal? send_acc { get; set; }
        /// <summary>
        /// 是否检测优惠券
        /// </summary>
        public string chk_cert { get; set; }
        /// <summary>
        /// 是否检测集彩卡
        /// </summary>
        public string chk_jc { get; set; }
        /// <summary>
        /// 操作员
        /// </summary>
        public string oper_man { get; set; }
        /// <summary>
        /// 操作员姓名
        /// </summary>
        public string oper_man_name { get; set; }
        /// <summary>
        /// 操作日期
        /// </summary>
        public DateTime? oper_date { get; set; }
        /// <summary>
        /// 审核员
        /// </summary>
        public string confirm_man { get; set; }
        /// <summary>
        /// 审核员姓名
        /// </summary>
        public string confirm_man_name { get; set; }
        /// <summary>
        /// 审核日期
        /// </summary>
        public DateTime? confirm_date { get; set; }

        /// <summary>
        /// 停用操作员
        /// </summary>
        public string stop_man { get; set; }
        /// <summary>
        /// 停用操作员姓名
        /// </summary>
        public string stop_man_name { get; set; }
        /// <summary>
        /// 停用日期
        /// </summary>
        public DateTime? stop_date { get; set; }


        /// <summary>
        /// Certificate lines of the plan. The list has no initializer, so it stays null until a
        /// caller assigns it. Check it before iterating.
        /// </summary>
        public List<VipRepurchaseMarketingCertDTO> detail { get; set; }

    }

    /// <summary>
    /// One certificate line. Every numeric field is nullable, so an unset amount or count reads as
    /// null, not 0.
    /// </summary>
    public class VipRepurchaseMarketingCertDTO
    {
        public string cert_code { get; set; }
        public string cert_type { get; set; }
        public decimal? cert_amt { get; set; }
        public decimal? send_num { get; set; }
    }


    #endregion

    /// <summary>
    /// Item line of a sheet. It uses the same SheetNo key name as VSOrderDTO. SalePrice and
    /// Ori_Sale_Price are both nullable, so a missing price is null, not 0.
    /// </summary>
    public class VSDetailDTO
    {
        public string SheetNo { get; set; }

        public string ItemNo { get; set; }

        public string ItemName { get; set; }

        public decimal? SalePrice { get; set; }

        public decimal? VipQty { get; set; }

        public decimal? Ori_Sale_Price { get; set; }
    }

    /// <summary>
    /// BeginDate, EndDate and OperDate are non-nullable, so an unmapped value becomes
    /// DateTime.MinValue. Only the confirm and stop fields can be empty.
    /// </summary>
    public class VSOrderDTO
    {
        /// <summary>
        /// 方案ID
        /// </summary>
        public string SheetNo { get; set; }
        /// <summary>
        /// 促销主题
        /// </summary>
        public string SheetMemo { get; set; }
        /// <summary>
        /// 开始日期
        /// </summary>
        public DateTime BeginDate { get; set; }
        /// <summary>
        /// 结束日期
        /// </summary>
        public DateTime EndDate { get; set; }
        /// <summary>
        /// 会员类型
        /// </summary>
        public string VipType { get; set; }
        /// <summary>
        /// 操作日期
        /// </summary>
        public DateTime OperDate { get; set; }
        /// <summary>
        /// 操作人
        /// </summary>
        public string OperMan { get; set; }
        /// <summary>
        /// 审核日期
        /// </summary>
        public DateTime? ConfirmDate { get; set; }
        /// <summary>
        /// 审核人
        /// </summary>
        public string ConfirmMan { get; set; }
        /// <summary>
        /// 停用日期
        /// </summary>
        public DateTime? StopDate { get; set; }
        /// <summary>
        /// 停用人
        /// </summary>
        public string StopMan { get; set; }

        public string DayTypeName { get; set; }

        /// <summary>
        /// IsApproved and IsStopped are bools, unlike the "0"/"1" string flags on the repurchase
        /// DTOs, so mapping between them has to convert.
        /// </summary>
        public bool IsApproved { get; set; }

        public bool IsStopped { get; set; }
    }

    /// <summary>
    /// Dates follow the same rule as VSOrderDTO: begin, end and operation dates are non-nullable
    /// and read as DateTime.MinValue when not set.
    /// </summary>
    public class VBOrderDTO
    {
        /// <summary>
        /// 方案ID
        /// </summary>
        public string PlanNo { get; set; }
        /// <summary>
        /// 方案名称
        /// </summary>
        public string PlanName { get; set; }
        /// <summary>
        /// 方案描述
        /// </summary>
        public string PlanMemo { get; set; }

        /// <summary>
        /// 开始日期
        /// </summary>
        public DateTime BeginDate { get; set; }
        /// <summary>
        /// 结束日期
        /// </summary>
        public DateTime EndDate { get; set; }

        /// <summary>
        /// 一周活动的某天，用空格分隔
        /// </summary>
        public string Weeks { get; set; }

        /// <summary>
        /// 会员类型
        /// </summary>
        public string VipType { get; set; }
        /// <summary>
        /// 操作日期
        /// </summary>
        public DateTime OperDate { get; set; }
        /// <summary>
        /// 操作人
        /// </summary>
        public string OperMan { get; set; }
        /// <summary>
        /// 审核日期
        /// </summary>
        public DateTime? ConfirmDate { get; set; }
        /// <summary>
        /// 审核人
        /// </summary>
        public string ConfirmMan { get; set; }
        /// <summary>
        /// 停用日期
        /// </summary>
        public DateTime? StopDate { get; set; }
        /// <summary>
        /// 停用人
        /// </summary>
        public string StopMan { get; set; }

        public string PlanTypeName { get; set; }

        public string DayTypeName { get; set; }


        /// <summary>
        /// Non-nullable, so a plan with no value reads as 0, not null.
        /// </summary>
        public decimal DiscountValue { get; set; }

        /// <summary>
        /// Also reads as 0 when unset, so a real 0 cannot be told apart from a missing value.
        /// </summary>
        public decimal MaxNum { get; set; }

        public bool IsApproved { get; set; }

        public bool IsStopped { get; set; }
    }
}
