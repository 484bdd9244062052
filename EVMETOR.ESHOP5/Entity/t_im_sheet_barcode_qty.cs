using System;
using System.ComponentModel.DataAnnotations;

namespace EVMETOR.ESHOP5.Entity
{
    public partial class t_im_sheet_barcode_qty : BaseEntity
    {
        [Key]
        public long flow_id { get; set; }
        public string client_id { get; set; }
        public DateTime? create_date { get; set; }
        public string item_barcode { get; set; }
        public string item_no { get; set; }
        public int line_no { get; set; }
        public decimal? qty { get; set; }
        public decimal? qty2 { get; set; }
        public decimal? qty3 { get; set; }
        public string sheet_no { get; set; }
        public string trans_no { get; set; }
    }
}
