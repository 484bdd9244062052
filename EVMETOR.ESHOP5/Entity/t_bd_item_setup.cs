using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EVMETOR.ESHOP5.Entity
{
    [Table("t_bd_item_setup")]
    public partial class t_bd_item_setup : BaseEntity
    {
    }
}
