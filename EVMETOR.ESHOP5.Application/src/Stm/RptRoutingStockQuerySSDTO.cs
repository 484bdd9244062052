/*
 * Plain row shape for a query that sets a sheet and its order status against items, branch and
 * stock. Each row holds real, order and routing_ss quantities, each paired with an amount. It also
 * carries supplier, class, brand, season and size details. It extends BaseReportDTO and holds no
 * logic.
 */
namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// 配货单与库存查询（配货单SS）
    /// </summary>
    public class RptRoutingStockQuerySSDTO : Core.BaseReportDTO
    {
        public string sheet_no { get; set; }
        public string order_status { get; set; }
        public string branch_no { get; set; }
        public string branch_name { get; set; }
        public string item_no { get; set; }
        public string item_name { get; set; }
        public string item_barcode { get; set; }
        public string color_name { get; set; }
        public string size_name { get; set; }
        /// <summary>
        /// Each quantity has a matching amount field. All of them are nullable, so a missing figure
        /// stays null instead of zero.
        /// </summary>
        public decimal? real_qty { get; set; }
        public decimal? real_amt { get; set; }
        public decimal? order_qty { get; set; }
        public decimal? order_amt { get; set; }
        public decimal? routing_ss_qty { get; set; }
        public decimal? routing_ss_amt { get; set; }
        /// <summary>
        /// The supplier code is stored with its display name, in the same way class and brand are
        /// below.
        /// </summary>
        public string supcust_no { get; set; }
        public string supcust_name { get; set; }
        public string item_clsno { get; set; }
        public string item_clsname { get; set; }
        public string item_brand { get; set; }
        public string item_brandname { get; set; }
        public string season_name { get; set; }
        public string year_no { get; set; }
        public string item_subno { get; set; }
        public string item_size { get; set; }
        public string unit_no { get; set; }

    }
}
