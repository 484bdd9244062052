using System.ComponentModel.DataAnnotations;

namespace EVMETOR.ESHOP5.Entity
{
    public partial class mess_t_sys_system : BaseEntity
    {
        [Key]
        public string sys_var_id { get; set; }
        public string sys_var_name { get; set; }
        public string sys_var_value { get; set; }
    }
}
