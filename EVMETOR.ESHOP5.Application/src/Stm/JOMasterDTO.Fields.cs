using System;

using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// Receipt-sheet header used by SaveSheet and ApproveSheet. An empty sheet_no, inherited from
    /// the base, marks a new sheet. After a successful call, the same instance is filled in and
    /// returned. On failure the methods return null and put the message in err.
    /// </summary>
    public partial class JOMasterDTO : BaseBusinessMasterDTO
    {
        /// <summary>
        /// 永久停用标志
        /// </summary>
        public bool? isStop { get; set; }

        /// <summary>
        /// 供应商编码
        /// </summary>
        public string sup_no { get; set; }

        /// <summary>
        /// 供应商名称
        /// </summary>
        public string sup_name { get; set; }

        /// <summary>
        /// 机构(100)
        /// </summary>
        public string branch_no { get; set; }

        /// <summary>
        /// 送货门店(100)
        /// </summary>
        public string d_branch_no { get; set; }

        /// <summary>
        /// 送货门店(100)名称
        /// </summary>
        public string d_branch_name { get; set; }

        /// <summary>
        /// 门店名称
        /// </summary>
        public string branch_name { get; set; }

        /// <summary>
        /// 采购员
        /// </summary>
        public string order_man { get; set; }

        /// <summary>
        ///采购员名称
        /// </summary>
        public string order_manName { get; set; }

        /// <summary>
        /// Valid values ArrApproved,UnApproved
        /// </summary>
        public string other_appr_flag { get; set; }

        /// <summary>
        /// 总部签收人编码
        /// </summary>
        public string other_appr_man { get; set; }

        /// <summary>
        /// 总部签收人姓名
        /// </summary>
        public string other_appr_manName { get; set; }

        /// <summary>
        /// 总部签收日期
        /// </summary>
        public DateTime? other_appr_date { get; set; }

        /// <summary>
        /// 区域签收标记
        /// </summary>
        public string area_appr_flag { get; set; }

        /// <summary>
        /// 区域签收人编码
        /// </summary>
        public string area_appr_man { get; set; }

        /// <summary>
        /// 区域签收人姓名
        /// </summary>
        public string area_appr_manName { get; set; }

        /// <summary>
        /// 区域签收日期
        /// </summary>
        public DateTime? area_appr_date { get; set; }

        /// <summary>
        /// 发票编码
        /// </summary>
        public string voucher_no { get; set; }

        /// <summary>
        /// 物流单号(80)
        /// </summary>
        public string db_no { get; set; }

        /// <summary>
        /// 退换货原因编码
        /// </summary>
        public string reason_no { get; set; }
        /// <summary>
        /// 退换货原因名称
        /// </summary>
        public string reason_name { get; set; }


    }
}
