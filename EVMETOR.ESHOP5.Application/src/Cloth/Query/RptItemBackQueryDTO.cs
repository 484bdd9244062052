/*
 * Holds one row of the item report that RptItemBackQueryAppService is typed to, on top of the base
 * report fields. Most columns are strings. The numeric and date columns differ in whether they can
 * be null.
 */
using EVMETOR.ESHOP5.Application.Core;
using System;

namespace EVMETOR.ESHOP5.Application.Cloth.Query
{
    public partial class RptItemBackQueryDTO : BaseReportDTO
    {
        public string branch_name { get; set; }
        public string item_no { get; set; }
        public string item_subno { get; set; }
        public string item_name { get; set; }
        public string item_subname { get; set; }
        public string item_clsno { get; set; }
        public string item_clsname { get; set; }
        public string item_brand { get; set; }
        public string item_brandname { get; set; }
        public string unit_no { get; set; }
        public string item_size { get; set; }
        public string product_area { get; set; }
        /// <summary>
        /// price and base_price are non-nullable decimals, so they read 0 when never assigned.
        /// </summary>
        public decimal price { get; set; }
        public decimal base_price { get; set; }
        /// <summary>
        /// sale_price, sup_rate, vip_price, sale_min_price and scheme_price are nullable and stay
        /// null when never assigned, so a missing value can be told apart from zero.
        /// </summary>
        public decimal? sale_price { get; set; }
        public string combine_sta { get; set; }
        public string display_flag { get; set; }
        public string item_sup_flag { get; set; }
        public decimal? sup_rate { get; set; }
        public decimal? vip_price { get; set; }
        public decimal? sale_min_price { get; set; }
        public string year_no { get; set; }
        public string season_no { get; set; }
        public string season_name { get; set; }
        public string metrial_no { get; set; }
        public decimal? scheme_price { get; set; }
        public string item_barcode { get; set; }
        public string color_name { get; set; }
        public string size_name { get; set; }
        /// <summary>
        /// build_date and modify_date are nullable, so an unset date stays null rather than
        /// DateTime.MinValue.
        /// </summary>
        public DateTime? build_date { get; set; }
        public string inside_metrial { get; set; }
        public string exec_standard { get; set; }
        public string model { get; set; }
        public string safe_standard { get; set; }
        public DateTime? modify_date { get; set; }
        public string modify_oper_id  { get; set; }
        public string new_oper_id { get; set; }
        public string en_dis { get; set; }
        public string sup_name { get; set; }
        public string item_picture { get; set; }
    }
}
