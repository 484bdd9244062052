using System.ComponentModel.DataAnnotations;

namespace EVMETOR.ESHOP5.Entity
{
    public partial class t_bd_size_group : BaseEntity
    {
        [Key]
        public string size_group_id { get; set; }
        public string size_group_name { get; set; }
        public int? sort_no { get; set; }
    }
}
