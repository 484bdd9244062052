using System;
using System.ComponentModel.DataAnnotations;

namespace EVMETOR.ESHOP5.Entity
{
    public partial class t_bd_item_info : BaseEntity
    {
        [Key]
        public string item_no { get; set; }
        public string combine_sta { get; set; }
        public string item_brand { get; set; }
        public string item_clsno { get; set; }
        public string item_name { get; set; }
        public string item_picture { get; set; }
        public string item_rem { get; set; }
        public string item_size { get; set; }
        public string item_stock { get; set; }
        public string item_subno { get; set; }
        public string item_supcust { get; set; }
        public string main_supcust { get; set; }
        public int? package_ratio { get; set; }
        public short? po_cycle { get; set; }
        public decimal? price { get; set; }
        public string product_area { get; set; }
        public decimal? purchase_spec { get; set; }
        public decimal? shipment_spec { get; set; }
        public string item_sup_flag { get; set; }
        public decimal? purchase_tax { get; set; }
        public string sale_flag { get; set; }
        public decimal? sale_price { get; set; }
        public decimal? sale_tax { get; set; }
        public string season_no { get; set; }
        public string stock_type { get; set; }
        public string try_flag { get; set; }
        public string year_no { get; set; }
        public DateTime? build_date { get; set; }
        public string item_day_clear { get; set; }
        public decimal? sale_min_price { get; set; }
        public string status { get; set; }
        public string unit_no { get; set; }
        public decimal? base_price { get; set; }
        public decimal? vip_price { get; set; }
        public decimal? vip_price2 { get; set; }
        public decimal? vip_price3 { get; set; }
        public decimal? vip_price4 { get; set; }
        public decimal? vip_price5 { get; set; }
        public decimal? scheme_price { get; set; }
        public decimal? base_price1 { get; set; }
        public decimal? base_price2 { get; set; }
        public decimal? base_price3 { get; set; }
        public decimal? base_price4 { get; set; }
        public decimal? base_price5 { get; set; }
        public decimal? base_price6 { get; set; }
        public decimal? base_price7 { get; set; }
        public decimal? base_price8 { get; set; }
        public string item_subname { get; set; }
        public string pro_code1 { get; set; }
        public string pro_code2 { get; set; }
        public string pro_code3 { get; set; }
        public string pro_code4 { get; set; }
        public string pro_code5 { get; set; }
        public string pro_code6 { get; set; }
    }
}
