using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EVMETOR.ESHOP5.Entity
{
    [Table("t_da_jxc_daysum")]
    public partial class t_da_jxc_daysum : BaseEntity
    {
        public string branch_no { get; set; }
        public string item_no { get; set; }
        public string oper_date { get; set; }
        public decimal? pos_qty { get; set; }
        public decimal? pos_ret_qty { get; set; }
        public decimal? pos_send_qty { get; set; }
        public decimal? so_qty { get; set; }
    }
}
