using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EVMETOR.ESHOP5.Entity
{
    public partial class t_im_check_sum : BaseSheetDetail
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public decimal flow_id { get; set; }
        public decimal? balance_qty { get; set; }
        public decimal? check_qty { get; set; }
        public string item_no { get; set; }
        public string memo { get; set; }
        public string memo1 { get; set; }
        public string process_status { get; set; }
        public int? row_id { get; set; }
        public string sheet_no { get; set; }
        public decimal? stock_qty { get; set; }
        public string item_barcode { get; set; }
    }
}
