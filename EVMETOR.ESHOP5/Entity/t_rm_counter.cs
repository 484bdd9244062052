using System.ComponentModel.DataAnnotations;

namespace EVMETOR.ESHOP5.Entity
{
    public partial class t_rm_counter : BaseEntity
    {
        [Key]
        public string counter_id { get; set; }
        public string counter_name { get; set; }
        public string memo { get; set; }
        public string sale_status { get; set; }
    }
}
