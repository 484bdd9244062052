using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EVMETOR.ESHOP5.Entity
{
    [Table("t_sys_oper_roles")]
    public partial class t_sys_oper_roles : BaseEntity
    {
        public string oper_id { get; set; }
    }
}
