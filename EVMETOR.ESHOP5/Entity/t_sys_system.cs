using System.ComponentModel.DataAnnotations;

namespace EVMETOR.ESHOP5.Entity
{
    public partial class t_sys_system : BaseEntity
    {
        [Key]
        public string sys_var_id { get; set; }
        public string branch_no { get; set; }
        public string is_changed { get; set; }
        public string memo { get; set; }
        public string sys_inited { get; set; }
        public string sys_var_desc { get; set; }
        public string sys_var_name { get; set; }
        public string sys_var_value { get; set; }
        public string sys_ver_flag { get; set; }
    }
}
