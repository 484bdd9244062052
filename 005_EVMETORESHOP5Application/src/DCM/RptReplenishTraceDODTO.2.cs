using EVMETOR.ESHOP5.Application.Core;
using System.ComponentModel.DataAnnotations;

namespace EVMETOR.ESHOP5.Application.DCM
{
    /// <summary>
    ///     护航报表-配送单查询DTO
    /// </summary>
    public class RptReplenishTraceDODTO : BaseReportDTO
    {

        /// <summary>
        ///     门店编码
        /// </summary>
        public string branch_no { get; set; }

        /// <summary>
        ///     门店名称
        /// </summary>
        public string branch_name { get; set; }

        /// <summary>
        ///     商品编码
        /// </summary>
        public string item_no { get; set; }

        /// <summary>
        ///     商品名称
        /// </summary>
        public string item_name { get; set; }

        /// <summary>
        ///     商品副条码
        /// </summary>
        public string item_subno { get; set; }

        /// <summary>
        ///     配售量
        /// </summary>
        public decimal? qs_qty { get; set; }

        /// <summary>
        ///     门店库存
        /// </summary>
        public decimal? stock_qty { get; set; }


    }
}
