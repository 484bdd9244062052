using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EVMETOR.ESHOP5.Entity
{
    public partial class t_fm_sup_rebate_detail : BaseSheetDetail
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public decimal flow_id { get; set; }
        public decimal? ac_amount { get; set; }
        public string item_no { get; set; }
        public string item_subno { get; set; }
        public string other2 { get; set; }
        public int? row_id { get; set; }
        public decimal? sale_amount { get; set; }
        public decimal? sale_qty { get; set; }
        public string sheet_no { get; set; }
        public decimal? sup_ly_amount { get; set; }
        public decimal? sup_ly_rate { get; set; }
        public decimal? tax { get; set; }
    }
}
