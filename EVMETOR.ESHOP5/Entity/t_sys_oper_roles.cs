using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EVMETOR.ESHOP5.Entity
{
    public partial class t_sys_oper_roles : BaseEntity
    {
        [Key, Column(Order = 0)]
        public string oper_id { get; set; }
        [Key, Column(Order = 1)]
        public string role_id { get; set; }
    }
}
