using EVMETOR.ESHOP5.Application.Core;
using System.ComponentModel.DataAnnotations;

namespace EVMETOR.ESHOP5.Application.DCM
{
    /// <summary>
    /// 综合调拨单查询全部统计
    /// </summary>
    public class RptDirectDeliveryQueryWarehouseDTO : BaseReportDTO
    {
        #region 主表字段

        /// <summary>
        /// 调出机构代码
        /// </summary>
        [StringLength(5)]
        public string branch_no { get; set; }

        /// <summary>
        /// 调出机构名称
        /// </summary>
        [StringLength(20)]
        public string branch_name { get; set; }

        /// <summary>
        /// 调入机构代码
        /// </summary>
        [StringLength(5)]
        public string d_branch_no { get; set; }

        /// <summary>
        /// 调入机构名称
        /// </summary>
        [StringLength(30)]
        public string d_branch_name { get; set; }

        /// <summary>
        /// 调出数量
        /// </summary>
        public decimal? mo_qty { get; set; }
        /// <summary>
        /// 调出实收金额
        /// </summary>
        public decimal? mo_amt { get; set; }

        /// <summary>
        /// 不含税调出金额
        /// </summary>
        public decimal? notax_mo_amt { get; set; }

        /// <summary>
        /// 调入数量
        /// </summary>
        public decimal? mi_qty { get; set; }

        /// <summary>
        /// 调入实收金额
        /// </summary>
        public decimal? mi_amt { get; set; }

        /// <summary>
        /// 不含税调入金额
        /// </summary>
        public decimal? notax_mi_amt { get; set; }

        /// <summary>
        /// 税额
        /// </summary>
        public decimal? tax_amt { get; set; }

        #endregion
        
    }
}
