using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using System;

namespace EVMETOR.ESHOP5.Application.DCM
{
    /// <summary>
    /// 盘点台帐-Master
    /// </summary>
    public class CHMasterDTO : BaseBusinessMasterDTO
    {
        /// <summary>
        /// 是否停用
        /// </summary>
        public bool? isStop { get; set; }

        /// <summary>
        /// 供应商编号
        /// </summary>
        public string sup_no { get; set; }

        /// <summary>
        /// 供应商名称
        /// </summary>
        public string sup_name { get; set; }

        /// <summary>
        /// 门店编号
        /// </summary>
        public string branch_no { get; set; }

        /// <summary>
        /// 部门编号
        /// </summary>
        public string d_branch_no { get; set; }

        /// <summary>
        /// 部门名称
        /// </summary>
        public string d_branch_name { get; set; }

        /// <summary>
        /// 门店名称
        /// </summary>
        public string branch_name { get; set; }

        /// <summary>
        ///订货员工号
        /// </summary>
        public string order_man { get; set; }

        /// <summary>
        ///订货员
        /// </summary>
        public string order_manName { get; set; }

        /// <summary>
        ///订货审核状态
        /// </summary>
        public string other_appr_flag { get; set; }

        /// <summary>
        ///订货审核工号
        /// </summary>
        public string other_appr_man { get; set; }

        /// <summary>
        ///订货审核人
        /// </summary>
        public string other_appr_manName { get; set; }

        /// <summary>
        ///订货审核时间
        /// </summary>
        public DateTime? other_appr_date { get; set; }

        /// <summary>
        ///中心 审核状态
        /// </summary>
        public string area_appr_flag { get; set; }

        /// <summary>
        ///中心 审核工号
        /// </summary>
        public string area_appr_man { get; set; }

        /// <summary>
        ///中心 审核人
        /// </summary>
        public string area_appr_manName { get; set; }

        /// <summary>
        ///中心 审核时间
        /// </summary>
        public DateTime? area_appr_date { get; set; }

        /// <summary>
        ///申请单号
        /// </summary>
        public string voucher_no { get; set; }

        /// <summary>
        /// 总部审核状态
        /// </summary>
        public string audit_status { get; set; }

    }
}
