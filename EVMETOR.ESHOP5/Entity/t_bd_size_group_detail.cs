using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EVMETOR.ESHOP5.Entity
{
    public partial class t_bd_size_group_detail : BaseEntity
    {
        [Key, Column(Order = 0)]
        public string size_group_id { get; set; }
        [Key, Column(Order = 1)]
        public string size_id { get; set; }
        public int? sort_no { get; set; }
    }
}
