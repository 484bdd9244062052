using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EVMETOR.ESHOP5.Entity
{
    public partial class t_fm_recpay_detail : BaseSheetDetail
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public decimal flow_id { get; set; }
        public string branch_no { get; set; }
        public string chr_selected { get; set; }
        public string coin_no { get; set; }
        public decimal? discount { get; set; }
        public decimal? num1 { get; set; }
        public decimal? num2 { get; set; }
        public string other1 { get; set; }
        public string other2 { get; set; }
        public string other3 { get; set; }
        public decimal? other_amt { get; set; }
        public int? row_id { get; set; }
        public decimal? sheet_amt { get; set; }
        public decimal? sheet_amt_native { get; set; }
        public string sheet_no { get; set; }
        public string voucher_no { get; set; }
    }
}
