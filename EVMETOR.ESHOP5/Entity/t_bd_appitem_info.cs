using System;
using System.ComponentModel.DataAnnotations;

namespace EVMETOR.ESHOP5.Entity
{
    public partial class t_bd_appitem_info : BaseEntity
    {
        [Key]
        public string item_no { get; set; }
        public string app_branch_no { get; set; }
        public string approve_flag { get; set; }
        public decimal? base_price { get; set; }
        public string branch_price { get; set; }
        public DateTime? build_date { get; set; }
        public string change_price { get; set; }
        public string code_order { get; set; }
        public string color_group_id { get; set; }
        public string combine_sta { get; set; }
        public string display_flag { get; set; }
        public string dpfm_type { get; set; }
        public string en_dis { get; set; }
        public string en_gift { get; set; }
        public string exec_standard { get; set; }
        public string item_brand { get; set; }
        public string item_brandname { get; set; }
        public string item_clsno { get; set; }
        public string item_name { get; set; }
        public string item_picture { get; set; }
        public string item_rem { get; set; }
        public string item_size { get; set; }
        public string item_stock { get; set; }
        public string item_subname { get; set; }
        public string item_subno { get; set; }
        public string item_sup_flag { get; set; }
        public string item_supcust { get; set; }
        public string main_supcust { get; set; }
        public string measure_flag { get; set; }
        public string oper_id { get; set; }
        public short? po_cycle { get; set; }
        public decimal? price { get; set; }
        public string product_area { get; set; }
        public string promote_flag { get; set; }
        public decimal? purchase_spec { get; set; }
        public decimal? purchase_tax { get; set; }
        public decimal? return_rate { get; set; }
        public string safe_standard { get; set; }
        public string sale_flag { get; set; }
        public decimal? sale_min_price { get; set; }
        public decimal? sale_price { get; set; }
        public decimal? sale_tax { get; set; }
        public decimal? scheme_price { get; set; }
        public string season_no { get; set; }
        public string size_group_id { get; set; }
        public string status { get; set; }
        public decimal? sup_ly_rate { get; set; }
        public string unit_no { get; set; }
        public string vip_acc_flag { get; set; }
        public decimal? vip_price { get; set; }
        public decimal? vip_price2 { get; set; }
        public decimal? vip_price3 { get; set; }
        public decimal? vip_price4 { get; set; }
        public decimal? vip_price5 { get; set; }
        public string year_no { get; set; }
    }
}
