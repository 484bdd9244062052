using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EVMETOR.ESHOP5.Entity
{
    public partial class t_im_comb_split_detail : BaseSheetDetail
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public decimal flow_id { get; set; }
        public decimal? hide_qty { get; set; }
        public string item_barcode { get; set; }
        public string item_no { get; set; }
        public string memo { get; set; }
        public decimal? price { get; set; }
        public DateTime? produce_date { get; set; }
        public decimal? qty { get; set; }
        public int? row_id { get; set; }
        public string sheet_no { get; set; }
        public DateTime? valid_date { get; set; }
    }
}
