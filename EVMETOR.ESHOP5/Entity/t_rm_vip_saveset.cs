using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EVMETOR.ESHOP5.Entity
{
    [Table("t_rm_vip_saveset")]
    public partial class t_rm_vip_saveset : BaseEntity
    {
    }
}
