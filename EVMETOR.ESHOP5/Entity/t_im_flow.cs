using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EVMETOR.ESHOP5.Entity
{
    public partial class t_im_flow : BaseEntity
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public decimal flow_id { get; set; }
        public string branch_no { get; set; }
        public string com_flag { get; set; }
        public decimal? cost_price { get; set; }
        public string db_no { get; set; }
        public string item_barcode { get; set; }
        public string item_no { get; set; }
        public DateTime? oper_date { get; set; }
        public string oper_id { get; set; }
        public int? pre_qnty { get; set; }
        public decimal? price { get; set; }
        public decimal? real_qty { get; set; }
        public string sale_way { get; set; }
        public decimal? sheet_amt { get; set; }
        public string supcust_no { get; set; }
        public string trans_no { get; set; }
        public string voucher_no { get; set; }
    }
}
