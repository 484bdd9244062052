using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EVMETOR.ESHOP5.Entity
{
    public partial class t_fm_charge_detail : BaseSheetDetail
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public decimal flow_id { get; set; }
        public string charge_no { get; set; }
        public string remark { get; set; }
        public int? row_id { get; set; }
        public string sheet_no { get; set; }
        public decimal? sub_amt { get; set; }
    }
}
