using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EVMETOR.ESHOP5.Entity
{
    public partial class t_sys_grid_pattern : BaseEntity
    {
        [Key, Column(Order = 0)]
        public string grid_flag { get; set; }
        [Key, Column(Order = 1)]
        public string oper_id { get; set; }
        public string grid_pattern { get; set; }
    }
}
