using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EVMETOR.ESHOP5.Entity
{
    public partial class t_fm_cash_detail : BaseSheetDetail
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public decimal flow_id { get; set; }
        public decimal? fee_amount { get; set; }
        public string fee_code { get; set; }
        public string memo { get; set; }
        public int? row_id { get; set; }
        public string sheet_no { get; set; }
    }
}
