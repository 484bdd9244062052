using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EVMETOR.ESHOP5.Entity
{
    public partial class t_rm_vip_speprice_branch : BaseEntity
    {
        [Key, Column(Order = 0)]
        public string sheet_no { get; set; }
        [Key, Column(Order = 1)]
        public string branch_no { get; set; }
    }
}
