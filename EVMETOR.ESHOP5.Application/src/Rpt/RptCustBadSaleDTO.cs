/*
 * Carries one row of this report: branch and item descriptors, stock, period sales, and the latest
 * sale and purchase figures. RptCustBadSaleAppService sums its quantity and amount properties
 * under matching aliases. RptCustBadSaleGridColumnCtrl builds column settings whose field values
 * name its price and amount properties.
 */
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    public class RptCustBadSaleDTO : BaseReportDTO
    {
        public string branch_no { get; set; }
        public string branch_name { get; set; }
        public string item_no { get; set; }
        public string item_name { get; set; }
        public string item_subno { get; set; }
        /// <summary>
        /// Numeric properties are nullable decimals, so a row can hold null rather than zero for a
        /// missing figure.
        /// </summary>
        public decimal? stock_qty { get; set; }
        public decimal? sale_qty { get; set; }
        public decimal? profit_amt { get; set; }
        public decimal? sale_amt { get; set; }
        /// <summary>
        /// Not in the SUM list, so it has no total. The grid control adds a setting for it when the
        /// operator's price rights include HideSale or HideAll.
        /// </summary>
        public decimal? sale_price { get; set; }
        /// <summary>
        /// The latest-activity dates are carried as strings, not as date types.
        /// </summary>
        public string last_saledate { get; set; }
        public string last_pmdate { get; set; }
        public string last_dmdate { get; set; }
        public string item_clsname { get; set; }
        public string brand_name { get; set; }
        public string sup_flag { get; set; }
        public string build_date { get; set; }
        public string pro_code1 { get; set; }
        public string pro_code2 { get; set; }
        public string pro_code3 { get; set; }
        public string pro_code4 { get; set; }
        public string pro_code5 { get; set; }
        public string pro_code6 { get; set; }
        public string main_sup { get; set; }
        public string year_no { get; set; }
        public string season_no { get; set; }
        public string season_name { get; set; }
        public decimal? stock_inamt { get; set; }
        public decimal? last_saleqty { get; set; }
        public decimal? last_saleamt { get; set; }
        public decimal? last_saleprofit { get; set; }
        public decimal? last_pmqty { get; set; }
        public decimal? last_pmamt { get; set; }
        /// <summary>
        /// The SUM list in RptCustBadSaleAppService uses this same spelling as its alias.
        /// </summary>
        public decimal? last_diqyt { get; set; }
        public string item_clsno { get; set; }
        /// <summary>
        /// Like sale_price, it is left out of the totals. Its grid setting is added under
        /// HidePurchase or HideAll.
        /// </summary>
        public decimal? price { get; set; }
        public string fabric_name { get; set; }
        public string item_size { get; set; }
    }
}
