using System.ComponentModel.DataAnnotations;

namespace EVMETOR.ESHOP5.Entity
{
    public partial class t_bd_size_code : BaseEntity
    {
        [Key]
        public string size_id { get; set; }
        public string memo { get; set; }
        public string size_name { get; set; }
        public int? sort_no { get; set; }
    }
}
