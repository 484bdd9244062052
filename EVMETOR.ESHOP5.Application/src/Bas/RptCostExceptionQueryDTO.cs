/*
 * Carries one row of the cost exception report: item and supplier identifiers as strings, and
 * prices, stock quantity, stock amount and purchase tax as nullable decimals, so a missing value
 * stays null instead of becoming zero.
 */
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using Newtonsoft.Json.Linq;


namespace EVMETOR.ESHOP5.Application.Bas
{
    public class RptCostExceptionQueryDTO : BaseReportDTO
    {        
        public string branch_no { get; set; }

        public string item_no { get; set; }

        public string item_subno { get; set; }

        public string item_name { get; set; }

        public decimal? cost_price { get; set; }

        public decimal? sale_price { get; set; }

        public decimal? vip_price { get; set; }

        /// <summary>
        /// The grid control titles this field 进价, separate from cost_price, sale_price and
        /// vip_price.
        /// </summary>
        public decimal? price { get; set; }

        public decimal? stock_qty { get; set; }

        public decimal? stock_amt { get; set; }

        public string item_clsno { get; set; }

        public string unit_no { get; set; }

        public string item_size { get; set; }

        public string product_area { get; set; }

        public decimal? purchase_tax { get; set; }

        public string main_supcust { get; set; }

        public string sup_name { get; set; }
    }
}
