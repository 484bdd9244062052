using EVMETOR.ESHOP5.Application.Core;
using System;

namespace EVMETOR.ESHOP5.Application.Cloth.Query
{
    // 门店滞销商品明细报表dto
    public class RptItemBackQueryDTO : BaseReportDTO
    {
        /// <summary>
        /// Property names must match the column aliases in the discontinued-items SQL.
        /// </summary>
        public string branch_no { get; set; }

        public string branch_name { get; set; }

        public string item_no { get; set; }

        public string item_subno { get; set; }

        public string item_name { get; set; }

        public string item_subname { get; set; }

        public string item_clsno { get; set; }

        public string item_clsname { get; set; }

        /// <summary>
        /// Holds the text for sale_flag 1, 0 or 2, not the flag itself. It is null for any other
        /// flag.
        /// </summary>
        public string state { get; set; }

        public string item_brand { get; set; }

        public string item_brandname { get; set; }

        public string unit_no { get; set; }

        public string item_size { get; set; }

        public string product_area { get; set; }

        public decimal price { get; set; }

        public decimal base_price { get; set; }

        public decimal? sale_price { get; set; }

        public string combine_sta { get; set; }

        /// <summary>
        /// Holds the text for item status '2'. For any other status it is null.
        /// </summary>
        public string status { get; set; }

        public string display_flag { get; set; }

        /// <summary>
        /// Holds the supplier name. The supplier code comes back as main_supcust_no.
        /// </summary>
        public string main_supcust { get; set; }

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

        public DateTime? build_date { get; set; }

        public string inside_metrial { get; set; }

        public string exec_standard { get; set; }

        public string model { get; set; }

        public string safe_standard { get; set; }

        public DateTime? modify_date { get; set; }

        public string modify_oper_id { get; set; }

        public string new_oper_id { get; set; }

        /// <summary>
        /// change_price and en_dis hold yes/no text, where '1' means yes and any other value means
        /// no, not the raw flags.
        /// </summary>
        public string change_price { get; set; }

        public string en_dis { get; set; }

        public string sup_name { get; set; }

        public string item_picture { get; set; }
    }
}
