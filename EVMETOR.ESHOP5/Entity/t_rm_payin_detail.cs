using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EVMETOR.ESHOP5.Entity
{
    public partial class t_rm_payin_detail : BaseSheetDetail
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public decimal flow_id { get; set; }
        public decimal? amount { get; set; }
        public string casher_id { get; set; }
        public string memo { get; set; }
        public decimal? par_value { get; set; }
        public string pay_way { get; set; }
        public decimal? rate { get; set; }
        public int? row_id { get; set; }
        public string sheet_no { get; set; }
    }
}
