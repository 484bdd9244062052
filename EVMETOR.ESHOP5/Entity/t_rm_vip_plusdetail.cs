using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EVMETOR.ESHOP5.Entity
{
    public partial class t_rm_vip_plusdetail : BaseBusinessDetail
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public decimal flow_id { get; set; }
        public string item_no { get; set; }
        public decimal? limit_month_consume { get; set; }
        public decimal? limit_month_qty { get; set; }
        public decimal? limit_year_consume { get; set; }
        public decimal? limit_year_qty { get; set; }
        public string memo { get; set; }
        public decimal? plus_price { get; set; }
        public int? row_id { get; set; }
        public string sheet_no { get; set; }
    }
}
