using EVMETOR.ESHOP5.Application.Core;
using System;

namespace EVMETOR.ESHOP5.Application.Pur
{
    public class PFMasterDTO : BaseBusinessMasterDTO
    {
        /// <summary>
        /// 供应商编号
        /// </summary>
        public string sup_no { get; set; }
        /// <summary>
        /// 供应商名称
        /// </summary>
        public string sup_name { get; set; }
        /// <summary>
        /// 门店
        /// </summary>
        public string branch_list { set; get; }

        /// <summary>
        /// 开始日期
        /// </summary>
        public DateTime start_date { set; get; }

        /// <summary>
        /// 结束日期
        /// </summary>
        public DateTime end_date { set; get; }

        /// <summary>
        /// 审核状态
        /// </summary>
        public string audit_status { set; get; }
        /// <summary>
        /// 停用
        /// </summary>
        public bool isStop { set; get; }

        /// <summary>
        /// Supplier/customer class number.
        /// </summary>
        public string supcust_clsno { set; get; }
    }
}
