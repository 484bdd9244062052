using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EVMETOR.ESHOP5.Entity
{
    [Table("t_cl_service_type")]
    public partial class t_cl_service_type : BaseEntity
    {
        [Key]
        public string type_no { get; set; }
        public string memo { get; set; }
        public string type_name { get; set; }
    }
}
