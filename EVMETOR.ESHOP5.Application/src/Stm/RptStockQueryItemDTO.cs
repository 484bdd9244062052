/*
 * Base row for item stock queries; RptItemStockSummaryDTO extends it with a purchase price. Its
 * property names match the field names set by RptItemStockSummaryGridColumnCtrl, so the grid
 * columns that controller adds bind to these properties by name. Numeric fields are nullable
 * decimals.
 */
using System;

namespace EVMETOR.ESHOP5.Application.Stm
{
    public class RptStockQueryItemDTO: Core.BaseReportDTO
    {
        public string item_no { get; set; }
        public string item_name { get; set; }
        public string item_subno { get; set; }
        public string item_rem { get; set; }
        public string season_name { get; set; }
        public string year_no { get; set; }
        public string item_supcust { get; set; }
        public string unit_no { get; set; }
        public string item_size { get; set; }
        public decimal? stock_qty { get; set; }
        /// <summary>
        /// Bound to the avg_price grid column, which is added only for operators with cost or full
        /// price rights.
        /// </summary>
        public decimal? avg_price { get; set; }
        public decimal? jcstock_qty { get; set; }
        public decimal? large_qty { get; set; }
        /// <summary>
        /// stock_amt and, further down, nottax_amt are shown under the same cost or full price
        /// rights as avg_price.
        /// </summary>
        public decimal? stock_amt { get; set; }
        public decimal? jcstock_amt { get; set; }
        public string item_clsno { get; set; }
        public string item_clsname { get; set; }
        public string big_item_clsno { get; set; }
        public string item_brand { get; set; }
        public string item_brandname { get; set; }
        public string item_subname { get; set; }
        public string pro_code1 { get; set; }
        public string pro_code2 { get; set; }
        public string pro_code3 { get; set; }
        public string pro_code4 { get; set; }
        public string pro_code5 { get; set; }
        public string pro_code6 { get; set; }
        /// <summary>
        /// Bound to the in-transit and combined stock columns, which the controller adds only when
        /// the add_onthewaystock setting is on.
        /// </summary>
        public decimal? on_the_way_qty { get; set; }
        public decimal? sum_stock_qty { get; set; }

        /// <summary>
        /// 无税库存金额
        /// </summary>		
        public decimal? nottax_amt { get; set; }

        /// <summary>
        /// 零售库存金额
        /// </summary>
        public decimal? stpos_amt { get; set; }

        /// <summary>
        /// 零售平均价
        /// </summary>
        public decimal? stpos_avg_price { get; set; }

        /// <summary>
        /// 商品上市天数
        /// </summary>
        public String newprod_tiem { get; set; }
    }
}
