using EVMETOR.ESHOP5.Application.Core;
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// 回购营销DTO
    /// </summary>
    public class VipRepurchaseMarketingDTO : BaseEntityDTO
    {
        /// <summary>
        /// 单号
        /// </summary>
        public string plan_no { get; set; }

        /// <summary>
        /// 活动名称
        /// </summary>
        public string plan_name { get; set; }

        /// <summary>
        /// 单据备注
        /// </summary>
        public string plan_memo { get; set; }


        /// <summary>
        /// 审核状态
        /// </summary>
        public string approve_flag { get; set; }

        /// <summary>
        /// 终止状态
        /// </summary>
        public string stop_flag { get; set; }

        /// <summary>
        /// 操作员
        /// </summary>
        public string oper_id { get; set; }

        /// <summary>
        /// 操作人
        /// </summary>
        public string oper_man { get; set; }

        /// <summary>
        /// 操作日期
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
        /// 终止人
        /// </summary>
        public string stop_man { get; set; }

        /// <summary>
        /// 终止日期
        /// </summary>
        public DateTime? stop_date { get; set; }

        /// <summary>
        /// 推送方式
        /// </summary>
        public string push_type { get; set; }

    }

   /// <summary>
   /// Detail DTO for editing one plan. branch_list is "|"-separated in storage and ";"-separated
   /// after QueryEntity. end_date is required by CreateNewMaster and CreateUpdateMaster.
   /// </summary>
   public class VipRepurchaseMarketingDetailDTO:BaseEntityDTO
    {

        /// <summary>
        /// 单号
        /// </summary>
        public string plan_no { get; set; }
        /// <summary>
        /// 活动名称
        /// </summary>
        public string plan_name { get; set; }
       
        /// <summary>
        /// 单据备注
        /// </summary>
        public string plan_memo { get; set; }

        /// <summary>
        /// 回购次数
        /// </summary>
        public decimal? purchase_num { get; set; }

        /// <summary>
        /// 有效期
        /// </summary>
        public DateTime? begin_date { get; set; }

        /// <summary>
        /// 有效期
        /// </summary>
        public DateTime? end_date { get; set; }

        /// <summary>
        /// 适用门店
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
        /// 负面清单
        /// </summary>
        public string chk_amt { get; set; }
        /// <summary>
        /// 赠送金额
        /// </summary>
        public decimal? send_amt { get; set; }

        /// <summary>
        /// 负面清单
        /// </summary>
        public string chk_acc { get; set; }

        /// <summary>
        /// 赠送积分
        /// </summary>
        public decimal? send_acc { get; set; }

        /// <summary>
        /// 负面清单
        /// </summary>
        public string chk_cert { get; set; }

        /// <summary>
        /// 负面清单
        /// </summary>
        public string chk_jc { get; set; }
        

        /// <summary>
        /// 操作人
        /// </summary>
        public string oper_man { get; set; }

        /// <summary>
        /// 操作员名称
        /// </summary>
        public string oper_man_name { get; set; }

        /// <summary>
        /// 操作日期
        /// </summary>
        public DateTime? oper_date { get; set; }

        /// <summary>
        /// 审核人
        /// </summary>
        public string confirm_man { get; set; }

        /// <summary>
        /// 审核人名称
        /// </summary>
        public string confirm_man_name { get; set; }

        /// <summary>
        /// 审核日期
        /// </summary>
        public DateTime? confirm_date { get; set; }

        /// <summary>
        /// 终止人
        /// </summary>
        public string stop_man { get; set; }

        /// <summary>
        /// 终止人名称
        /// </summary>
        public string stop_man_name { get; set; }

        /// <summary>
        /// 终止日期
        /// </summary>
        public DateTime? stop_date { get; set; }


        /// <summary>
        /// 表体数据
        /// </summary>
        public List<VipRepurchaseMarketingCertDTO> detail { get; set; }

    }

    /// <summary>
    /// One coupon line of a plan. Only cert_code and send_num are written by CreateDetails. The
    /// other fields are not copied to the entity there.
    /// </summary>
    public class VipRepurchaseMarketingCertDTO
    {
        /// <summary>
        /// 基金代码
        /// </summary>
        public string cert_code { get; set; }

        /// <summary>
        /// 基金种类
        /// </summary>
        public string cert_type { get; set; }

        /// <summary>
        /// 基金金额
        /// </summary>
        public decimal? cert_amt { get; set; }

        /// <summary>
        /// 送券数量
        /// </summary>
        public decimal? send_num { get; set; }
    }
}
