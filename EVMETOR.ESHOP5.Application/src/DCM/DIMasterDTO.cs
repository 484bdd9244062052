using EVMETOR.ESHOP5.Application.Core;
using System;

namespace EVMETOR.ESHOP5.Application.DCM
{
    /// <summary>
    /// Header of a DI document. It mirrors the AP header, adds the customer's own voucher number,
    /// and has no order_status field.
    /// </summary>
    public class DIMasterDTO : BaseBusinessMasterDTO
    {
        /// <summary>
        /// 停用标识
        /// </summary>
        public Nullable<bool> isStop { get; set; }

        /// <summary>
        /// 供应商编码
        /// </summary>
        public string sup_no { get; set; }

        /// <summary>
        /// 供应商名称
        /// </summary>
        public string sup_name { get; set; }

        /// <summary>
        /// 门店編碼
        /// </summary>
        public string branch_no { get; set; }
        
        /// <summary>
        /// 对方门店编号
        /// </summary>
        public string d_branch_no { get; set; }

        /// <summary>
        /// 对方门店名称
        /// </summary>
        public string d_branch_name { get; set; }

        /// <summary>
        /// 门店名称
        /// </summary>
        public string branch_name { get; set; }

        /// <summary>
        /// 进货业务员
        /// </summary>
        public string order_man { get; set; }

        /// <summary>
        /// 进货业务员姓名
        /// </summary>
        public string order_manName { get; set; }

        /// <summary>
        /// 总部审批标志
        /// </summary>
        public string other_appr_flag { get; set; }

        /// <summary>
        /// 总部审批人
        /// </summary>
        public string other_appr_man { get; set; }

        /// <summary>
        /// 总部审批人姓名
        /// </summary>
        public string other_appr_manName { get; set; }

        /// <summary>
        /// 总部审批日期
        /// </summary>
        public Nullable<DateTime> other_appr_date { get; set; }

        /// <summary>
        /// 区域审批标志
        /// </summary>
        public string area_appr_flag { get; set; }

        /// <summary>
        /// 区域审批人
        /// </summary>
        public string area_appr_man { get; set; }

        /// <summary>
        /// 区域审批人姓名
        /// </summary>
        public string area_appr_manName { get; set; }

        /// <summary>
        /// 区域审批日期
        /// </summary>
        public Nullable<DateTime> area_appr_date { get; set; }

        /// <summary>
        /// 客户自编单号，非系统管理必录
        /// </summary>
        public string voucher_no { get; set; }

        /// <summary>
        /// A string status whose value set is not fixed here.
        /// </summary>
        public string audit_status { get; set; }
    }
}
