/*
 * Row shape for the over-stock summary report filled by RptOverStockWSAppService. The property
 * names match the column aliases the service sums, so summed values bind by name. Every numeric
 * property is nullable, which lets a missing value stay null instead of becoming zero. It extends
 * BaseReportDTO and holds no logic.
 */
using EVMETOR.ESHOP5.Application.Core;
using System;

namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// 呆滞库存汇总表20180420修改表结构
    /// </summary>
    public class RptOverStockWSDTO : Core.BaseReportDTO
    {
        /// <summary>
        /// branch_no is the service's grouping and default sort field.
        /// </summary>
        public string branch_no { get; set; }
        public string branch_name { get; set; }
        public string item_no { get; set; }
        public string item_name { get; set; }
        public string item_subno { get; set; }
        public string season_name { get; set; }
        public string year_no { get; set; }
        public string item_rem { get; set; }
        public string item_supcust { get; set; }
        public string unit_no { get; set; }
        public string item_size { get; set; }
        /// <summary>
        /// Of the quantity and amount fields here, stock_qty, jcstock_qty, large_qty, stock_amt,
        /// jcstock_amt, stock_sale, stock_in and stock_base are summed by the service. The four
        /// unit prices cost_price, sale_price, in_price and base_price are not.
        /// </summary>
        public decimal? stock_qty { get; set; }
        public decimal? jcstock_qty { get; set; }
        public decimal? large_qty { get; set; }
        public decimal? cost_price { get; set; }
        public decimal? stock_amt { get; set; }
        public decimal? jcstock_amt { get; set; }
        public decimal? sale_price { get; set; }
        public decimal? stock_sale { get; set; }
        public decimal? in_price { get; set; }
        public decimal? stock_in { get; set; }
        public decimal? base_price { get; set; }
        public decimal? stock_base { get; set; }
        public string item_clsno { get; set; }
        public string item_clsname { get; set; }
        public string item_brand { get; set; }
        public string item_brandname { get; set; }
        public string branch_clsno { get; set; }
        public string branch_clsname { get; set; }
        public string sup_name { get; set; }
        public string item_subname { get; set; }
        public string pro_code1 { get; set; }
        public string pro_code2 { get; set; }
        public string pro_code3 { get; set; }
        public string pro_code4 { get; set; }
        public string pro_code5 { get; set; }
        public string pro_code6 { get; set; }
        public string counter_name { get; set; }
        /// <summary>
        /// sum_stock_qty and nottax_amt are in the service's sum list, but on_the_way_qty is not.
        /// </summary>
        public decimal? on_the_way_qty { get; set; }
        public decimal? sum_stock_qty { get; set; }
        public decimal? nottax_amt { get; set; }

        /// <summary>
        /// 商品上市天数
        /// </summary>
        public String newprod_tiem { get; set; }
        /// <summary>
        /// 大供应商编码
        /// </summary>		
        public string main_supcust { get; set; }
        /// <summary>
        /// Descriptive names only; none of these appear in the sum or grouping lists.
        /// </summary>
        public string fabric_name { get; set; }
        public string price_feature_name { get; set; }
        public string age_name { get; set; }

        /// <summary>
        /// Purchase history fields. Of these, only total_pi_qty and total_pi_time are summed, and
        /// total_pi_time is an integer count while the others are decimals or dates.
        /// </summary>
        public DateTime? first_pi_date { get; set; }
        public DateTime? last_pi_date { get; set; }
        public decimal? last_pi_qty { get; set; }
        public decimal? total_pi_qty { get; set; }
        public int? total_pi_time { get; set; }
        public decimal? week_sale_qty { get; set; }
        public decimal? avg_sale_qty { get; set; }
        /// <summary>
        /// Both in-transit quantities are summed by the service.
        /// </summary>
        public decimal? pi_otw_qty { get; set; }
        public decimal? dcm_otw_qty { get; set; }

    }
}
