using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EVMETOR.ESHOP5.Entity
{
    [Table("t_rm_vip_speprice_branch")]
    public partial class t_rm_vip_speprice_branch : BaseEntity
    {
        public string branch_no { get; set; }
        public string sheet_no { get; set; }
    }
}
