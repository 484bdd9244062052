using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EVMETOR.ESHOP5.Entity
{
    public partial class t_kb_sheet_detail : BaseBusinessDetail
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public decimal flow_id { get; set; }
        public string item_no { get; set; }
        public decimal? kb_amt { get; set; }
        public decimal? kb_qty { get; set; }
        public decimal? new_price { get; set; }
        public decimal? old_price { get; set; }
        public decimal? price_balance { get; set; }
        public decimal? real_qty { get; set; }
        public int? row_id { get; set; }
        public string sheet_no { get; set; }
        public decimal? sub_amt { get; set; }
    }
}
