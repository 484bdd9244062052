using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EVMETOR.ESHOP5.Entity
{
    public partial class t_im_checkrecord_detail : BaseSheetDetail
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public decimal flow_id { get; set; }
        public decimal? c_qty { get; set; }
        public decimal? f_qty { get; set; }
        public string item_barcode { get; set; }
        public string item_no { get; set; }
        public decimal? m_qty { get; set; }
        public int? row_id { get; set; }
        public string sheet_no { get; set; }
    }
}
