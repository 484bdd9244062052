/*
 * Holds one row of the sale analysis report as plain properties with no logic, and extends
 * BaseReportDTO. Quantities, amounts, prices and rates are Decimal?, and dates are DateTime?, so a
 * missing value stays null rather than turning into zero. Several property names
 * (sale_branch_price, ori_sale_amt, real_sale_price, sale_amt, ret_amt, giv_amt, sum_amt,
 * not_tax_amt, tax_amt) are the exact strings the grid column controllers use as field names.
 * Renaming one of these properties breaks its match with that column.
 */
using System;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    public class RptSaleAnalysisItemDTO : BaseReportDTO
    {
        public String branch_clsno { get; set; }
        public String branch_clsname { get; set; }
        public String branch_no { get; set; }
        public String branch_name { get; set; }
        public String item_no { get; set; }
        public String item_name { get; set; }
        /// <summary>
        /// Every nullable number here starts as null on construction, so code that totals or
        /// compares them has to handle null itself instead of relying on zero.
        /// </summary>
        public Decimal? sale_branch_price { get; set; }
        public Decimal? stock_qty { get; set; }
        public Decimal? sale_qty { get; set; }
        public Decimal? sale_amt { get; set; }
        public Decimal? ret_qty { get; set; }
        public Decimal? ret_amt { get; set; }
        public Decimal? giv_qty { get; set; }
        public Decimal? giv_amt { get; set; }
        public Decimal? pre_amt { get; set; }
        public Decimal? sum_qty { get; set; }
        public Decimal? sum_amt { get; set; }
        public String item_subno { get; set; }
        public String item_subname { get; set; }
        public String unit_no { get; set; }
        public String item_clsno { get; set; }
        public String item_clsname { get; set; }
        public String item_size { get; set; }
        public String item_brand { get; set; }
        public String item_brandname { get; set; }
        public String supcust_clsname { get; set; }
        public String pro_code1 { get; set; }
        public String pro_code2 { get; set; }
        public String pro_code3 { get; set; }
        public String pro_code4 { get; set; }
        public String pro_code5 { get; set; }
        public String pro_code6 { get; set; }
        public String combine_sta { get; set; }
        public Decimal? not_tax_amt { get; set; }
        public Decimal? tax_amt { get; set; }
        public Decimal? sale_tax { get; set; }
        public String main_supcust { get; set; }
        public String sup_name { get; set; }
        public String year_no { get; set; }
        public String season_no { get; set; }
        public String season_name { get; set; }
        public String newprod_tiem { get; set; }
        /// <summary>
        /// Null when no date is set, because DateTime? has no default date value.
        /// </summary>
        public DateTime? last_purchase_time { get; set; }
        public Decimal? ori_sale_amt { get; set; }
        public Decimal? real_sale_price { get; set; }
        public Decimal? dct_rate { get; set; }
        public String fabric_name { get; set; }
        public String price_feature_name { get; set; }
        public String age_name { get; set; }
        public String first_cls { get; set; }
        public String second_cls { get; set; }
        public String third_cls { get; set; }
        public String last_cls { get; set; }
        /// <summary>
        /// Like last_purchase_time, this is nullable and may be absent on a row.
        /// </summary>
        public DateTime? first_pi_date { get; set; }
        public Decimal? total_pi_qty { get; set; }
        public Decimal? last_pi_qty { get; set; }
        /// <summary>
        /// Unlike the other counts this is int? rather than Decimal?, so it holds whole numbers
        /// only. Mixing it with the Decimal? quantities needs a conversion.
        /// </summary>
        public int? total_pi_time { get; set; }
    }
}
