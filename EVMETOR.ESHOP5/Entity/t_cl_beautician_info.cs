using System.ComponentModel.DataAnnotations;

namespace EVMETOR.ESHOP5.Entity
{
    public partial class t_cl_beautician_info : BaseEntity
    {
        [Key]
        public string beautician_no { get; set; }
        public string beautician_name { get; set; }
        public string branch_no { get; set; }
        public string memo { get; set; }
        public string status { get; set; }
        public string type_no { get; set; }
    }
}
