using EVMETOR.ESHOP5.Application.Core;
using System.ComponentModel.DataAnnotations;

namespace EVMETOR.ESHOP5.Application.DCM
{
    /// <summary>
    /// 补件追踪(单据)报表DTO
    /// </summary>
    public class RptReplenishTraceDODTO : BaseReportDTO
    {
        #region 主表字段

        /// <summary>
        /// 区域机构代码
        /// </summary>
        [StringLength(5)]
        public string branch_no { get; set; }

        /// <summary>
        /// 区域机构名称
        /// </summary>
        [StringLength(20)]
        public string branch_name { get; set; }

        /// <summary>
        /// 货号
        /// </summary>
        [StringLength(15)]
        public string item_no { get; set; }

        /// <summary>
        /// 商品名称
        /// </summary>
        [StringLength(50)]
        public string item_name { get; set; }

        /// <summary>
        /// 原料号
        /// </summary>
        [StringLength(15)]
        public string item_subno { get; set; }

        /// <summary>
        /// 新增数量
        /// </summary>
        public decimal? qs_qty { get; set; }

        /// <summary>
        /// 实际数量
        /// </summary>
        public decimal? stock_qty { get; set; }

        #endregion
    }
}
