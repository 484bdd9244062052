using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EVMETOR.ESHOP5.Entity
{
    public partial class t_rm_tend_vip_conver_detail : BaseSheetDetail
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public decimal flow_id { get; set; }
        public DateTime? begin_date { get; set; }
        public string comments { get; set; }
        public DateTime? end_date { get; set; }
        public string item_no { get; set; }
        public decimal? num1 { get; set; }
        public decimal? old_amt { get; set; }
        public decimal? old_qty { get; set; }
        public decimal? real_qty { get; set; }
        public int? row_id { get; set; }
        public decimal? sale_price { get; set; }
        public string sheet_no { get; set; }
    }
}
