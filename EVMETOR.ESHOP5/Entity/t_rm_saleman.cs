using System.ComponentModel.DataAnnotations;

namespace EVMETOR.ESHOP5.Entity
{
    public partial class t_rm_saleman : BaseEntity
    {
        [Key]
        public string sale_id { get; set; }
        public string branch_no { get; set; }
        public string sale_name { get; set; }
        public string sale_status { get; set; }
    }
}
