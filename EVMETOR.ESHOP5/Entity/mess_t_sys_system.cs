using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EVMETOR.ESHOP5.Entity
{
    [Table("mess_t_sys_system")]
    public partial class mess_t_sys_system : BaseEntity
    {
        [Key]
        public string sys_var_id { get; set; }
        public string sys_var_name { get; set; }
        public string sys_var_value { get; set; }
    }
}
