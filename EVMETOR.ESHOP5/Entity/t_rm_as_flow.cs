using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EVMETOR.ESHOP5.Entity
{
    public partial class t_rm_as_flow : BaseEntity
    {
        [Key, Column(Order = 0)]
        public string flow_no { get; set; }
        [Key, Column(Order = 1)]
        public string code_id { get; set; }
    }
}
