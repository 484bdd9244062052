using EVMETOR.ESHOP5.Application.Core;
namespace EVMETOR.ESHOP5.Application.DCM
{
    /// <summary>
    /// 直配汇总查询DTO
    /// </summary>
    public partial class RptDirectDeliveryQueryBrandDTO : BaseReportDTO
    {
        #region 属性
        /// <summary>
        /// 调出金额
        /// </summary>
        public decimal? mo_amt { get; set; }
        /// <summary>
        /// 调出不含税金额
        /// </summary>
        public decimal? notax_mo_amt { get; set; }
        /// <summary>
        /// 调入数量
        /// </summary>
        public decimal? mi_qty { get; set; }
        /// <summary>
        /// 调入金额
        /// </summary>
        public decimal? mi_amt { get; set; }
        /// <summary>
        /// 调入不含税金额
        /// </summary>
        public decimal? notax_mi_amt { get; set; }
        /// <summary>
        /// 税额
        /// </summary>
        public decimal? tax_amt { get; set; }
        #endregion 属性
    }
}
