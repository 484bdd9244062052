using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EVMETOR.ESHOP5.Entity
{
    public partial class t_im_check_detail : BaseSheetDetail
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public decimal flow_id { get; set; }
        public DateTime? check_date { get; set; }
        public decimal? in_price { get; set; }
        public string item_barcode { get; set; }
        public string item_no { get; set; }
        public string memo { get; set; }
        public DateTime? produce_date { get; set; }
        public decimal? real_qty { get; set; }
        public decimal? recheck_qty { get; set; }
        public int? row_id { get; set; }
        public decimal? sale_price { get; set; }
        public string sheet_no { get; set; }
        public decimal? stock_qty { get; set; }
        public DateTime? valid_date { get; set; }
    }
}
