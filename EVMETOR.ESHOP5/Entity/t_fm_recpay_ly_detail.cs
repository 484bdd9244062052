using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EVMETOR.ESHOP5.Entity
{
    public partial class t_fm_recpay_ly_detail : BaseSheetDetail
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.None)] // 结算的销售流水号（t_im_flow.flow_id）
        public decimal flow_id { get; set; }
        public decimal? ac_amount { get; set; }
        public string branch_no { get; set; }
        public string item_no { get; set; }
        public int? num1 { get; set; }
        public int? num2 { get; set; }
        public DateTime? oper_date { get; set; }
        public string other1 { get; set; }
        public int? row_id { get; set; }
        public decimal? sale_amount { get; set; }
        public decimal? sale_qty { get; set; }
        public string sheet_no { get; set; }
        public decimal? sup_ly_amount { get; set; }
        public decimal? sup_ly_rate { get; set; }
        public decimal? tax { get; set; }
    }
}
