using System;
using System.Collections.Generic;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// 会员分销提成方案明细业务DTO
    /// </summary>
    public class VipFenxiaoTichengDetailDTO : BaseEntityDTO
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
        /// 起始日期
        /// </summary>
        public DateTime? begin_date { get; set; }
        /// <summary>
        /// 截止日期
        /// </summary>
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
        /// 提成方式（%,quantity）
        /// </summary>
        public string push_type { get; set; }
        /// <summary>
        /// 提成对象（self,ybm,nbm,all）
        /// </summary>
        public string push_way { get; set; }
        /// <summary>
        /// 经办人
        /// </summary>
        public string oper_man { get; set; }
        /// <summary>
        /// 经办人名
        /// </summary>
        public string oper_man_name { get; set; }
        /// <summary>
        /// 经办日期
        /// </summary>
        public DateTime? oper_date { get; set; }
        /// <summary>
        /// 审核人
        /// </summary>
        public string confirm_man { get; set; }
        /// <summary>
        /// 审核人名
        /// </summary>
        public string confirm_man_name { get; set; }
        /// <summary>
        /// 审核日期
        /// </summary>
        public DateTime? confirm_date { get; set; }
        /// <summary>
        /// 停用人
        /// </summary>
        public string stop_man { get; set; }
        /// <summary>
        /// 停用人名
        /// </summary>
        public string stop_man_name { get; set; }
        /// <summary>
        /// 停用日期
        /// </summary>
        public DateTime? stop_date { get; set; }
        /// <summary>
        /// 扣点比例：分销工具可设置扣点比例
        /// </summary>
        public decimal deduct_rate1 { get; set; }
        /// <summary>
        /// 扣点比例：分销提成发布后才生效
        /// </summary>
        public decimal deduct_rate2 { get; set; }
        /// <summary>
        /// 单据明细数据体
        /// </summary>
        public List<VipFenxiaoTichengCodeDTO> detail { get; set; }
    }

    /// <summary>
    /// 方案明细编码业务DTO
    /// </summary>
    public class VipFenxiaoTichengCodeDTO
    {
        /// <summary>
        /// 编码
        /// </summary>
        public string code_no { get; set; }
        /// <summary>
        /// 编码名
        /// </summary>
        public string code_name { get; set; }
        /// <summary>
        /// 提成
        /// </summary>
        public decimal push_amt { get; set; }
    }
}
