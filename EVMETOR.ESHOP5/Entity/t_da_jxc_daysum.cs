using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EVMETOR.ESHOP5.Entity
{
    public partial class t_da_jxc_daysum : BaseEntity
    {
        [Key, Column(Order = 0)]
        public string branch_no { get; set; }
        [Key, Column(Order = 1)]
        public string item_no { get; set; }
        [Key, Column(Order = 2)]
        public string oper_date { get; set; }
        public decimal? pos_qty { get; set; }
        public decimal? pos_ret_qty { get; set; }
        public decimal? pos_send_qty { get; set; }
        public decimal? so_qty { get; set; }
    }
}
