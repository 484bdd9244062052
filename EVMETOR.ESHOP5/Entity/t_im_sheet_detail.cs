using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EVMETOR.ESHOP5.Entity
{
    public partial class t_im_sheet_detail : BaseBusinessDetail
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public decimal flow_id { get; set; }
        public decimal? apprv_price { get; set; }
        public string area_name { get; set; }
        public string area_no { get; set; }
        public string bar_code { get; set; }
        public string branch_no { get; set; }
        public decimal? cost_price { get; set; }
        public string id { get; set; }
        public string item_barcode { get; set; }
        public string item_name { get; set; }
        public string item_no { get; set; }
        public string item_size { get; set; }
        public string item_spec { get; set; }
        public decimal? large_qty { get; set; }
        public string large_unit { get; set; }
        public string large_uom { get; set; }
        public string memo { get; set; }
        public decimal? no_tax_amount { get; set; }
        public decimal? no_tax_cost_price { get; set; }
        public decimal? no_tax_purchase_price { get; set; }
        public decimal? num1 { get; set; }
        public decimal? num2 { get; set; }
        public decimal? num3 { get; set; }
        public decimal? order_qty { get; set; }
        public decimal? orgi_price { get; set; }
        public decimal? price { get; set; }
        public DateTime? produce_date { get; set; }
        public string rack_name { get; set; }
        public string rack_no { get; set; }
        public string rack_position_name { get; set; }
        public string rack_position_no { get; set; }
        public decimal? real_qty { get; set; }
        public decimal? recv_qty { get; set; }
        public int? row_id { get; set; }
        public decimal? sale_price { get; set; }
        [NotMapped]
        public List<t_im_sheet_barcode_qty> sheet_barcode_qty_details { get; set; }
        public int? sheet_line_no { get; set; }
        public string sheet_no { get; set; }
        public decimal? small_qty { get; set; }
        public string small_unit { get; set; }
        public string small_uom { get; set; }
        public decimal? sub_amt { get; set; }
        public string t_im_sheet_detail_id { get; set; }
        public string t_im_sheet_master_id { get; set; }
        public decimal? tax { get; set; }
        public decimal? tax_amount { get; set; }
        public DateTime? used_limit_date { get; set; }
        public DateTime? valid_date { get; set; }
        public decimal? valid_price { get; set; }
        public decimal? wms_qty { get; set; }
        public decimal? amt { get; set; }
        public string colorsize_no { get; set; }
        public string data_from { get; set; }
        public int? detail_id { get; set; }
        public decimal? hqr_qty { get; set; }
        public decimal? item_price { get; set; }
        public DateTime? oper_date { get; set; }
        public decimal? qty { get; set; }
    }
}
