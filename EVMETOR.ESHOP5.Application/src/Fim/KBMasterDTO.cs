using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Fim
{
    /// <summary>
    /// 【调价】 ---主表DTO
    /// </summary>
    public class KBMasterDTO : BaseBusinessMasterDTO
    {
        /// <summary>
        /// 门店代号
        /// </summary>
        public string branch_no { get; set; }
        /// <summary>
        /// 门店名称
        /// </summary>
        public string branch_name { get; set; }
        /// <summary>
        /// 供应商名称
        /// </summary>
        public string supcust_name { get; set; }

        /// <summary>
        /// 单号
        /// </summary>
        public string voucher_no { get; set; }
        /// <summary>
        /// 供应商代号
        /// </summary>
        public string supcust_no { get; set; }
        /// <summary>
        /// 审批状态
        /// </summary>
        public string audit_status { get; set; }
    }
}
