using System.ComponentModel.DataAnnotations;

namespace EVMETOR.ESHOP5.Entity
{
    public partial class t_cl_service_type : BaseEntity
    {
        [Key]
        public string type_no { get; set; }
        public string memo { get; set; }
        public string type_name { get; set; }
    }
}
