using EVMETOR.ESHOP5.Application.Core;
using System;

namespace EVMETOR.ESHOP5.Application.DCM
{
    /// <summary>
    /// Header of an AP document. It carries the supplier, both branches, the order man, and two
    /// separate approval tracks: head office and area.
    /// </summary>
    public class APMasterDTO : BaseBusinessMasterDTO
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
        /// 退货业务员
        /// </summary>
        public string order_man { get; set; }

        /// <summary>
        /// 退货业务员姓名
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
        /// These two status fields are plain strings. The values they accept are not fixed here.
        /// </summary>
        public string order_status { get; set; }

        public string audit_status { get; set; }
    }
}
