using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain;

namespace EVMETOR.ESHOP5.Application.DCM
{
    /// <summary>
    /// One row of the store-and-brand report. The five decimal properties receive the totals named
    /// in the service's total string.
    /// </summary>
    public class RptReplenishTraceStoreBrandDTO : BaseReportDTO
    {
        /// <summary>
        /// 店别
        /// </summary>
        public string branch_no { get; set; }

        /// <summary>
        /// 名称
        /// </summary>
        public string branch_name { get; set; }

        /// <summary>
        /// 配货仓库
        /// </summary>
        public string d_branch_no { get; set; }

        /// <summary>
        /// 仓库名称
        /// </summary>
        public string d_branch_name { get; set; }

        /// <summary>
        /// 品牌
        /// </summary>
        public string item_brand { get; set; }

        /// <summary>
        /// 品牌名称
        /// </summary>
        public string brand_name { get; set; }

        /// <summary>
        /// 出货数量
        /// </summary>
        public decimal? real_qty { get; set; }

        /// <summary>
        /// 出货金额
        /// </summary>
        public decimal? real_amt { get; set; }

        /// <summary>
        /// 送货单数量
        /// </summary>
        public decimal? order_qty { get; set; }

        /// <summary>
        /// 送货单金额
        /// </summary>
        public decimal? order_amt { get; set; }

        /// <summary>
        /// 进项税
        /// </summary>
        public decimal? tax_amt { get; set; }

    }
}
