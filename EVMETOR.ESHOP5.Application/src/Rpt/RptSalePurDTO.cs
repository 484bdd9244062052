using EVMETOR.ESHOP5.Application.Core;
using System.Data.SqlClient;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    #region DTO
    /// <summary>
    /// Row shape for the purchase-versus-sales report. Each property name must match a result
    /// column name, and the quantity and price fields are nullable so that a missing value stays
    /// null instead of becoming zero.
    /// </summary>
    public class RptSalePurDTO : BaseReportDTO
    {
        /// <summary>
        /// 品号
        /// </summary>
        public string item_no { get; set; }

        /// <summary>
        /// 品名
        /// </summary>
        public string item_name { get; set; }

        /// <summary>
        /// 采购数量
        /// </summary>
        public decimal? pi_qty { get; set; }

        /// <summary>
        /// 销售数量
        /// </summary>
        public decimal? pos_qty { get; set; }

        /// <summary>
        /// 库存数量
        /// </summary>
        public decimal? stock_qty { get; set; }

        /// <summary>
        /// 采购价
        /// </summary>
        public decimal? price { get; set; }

        /// <summary>
        /// 销售价
        /// </summary>
        public decimal? sale_price { get; set; }

        /// <summary>
        /// 供应商
        /// </summary>
        public string sup_name { get; set; }

        /// <summary>
        /// 供应商电话
        /// </summary>
        public string sup_tel { get; set; }

    }
    #endregion
}
