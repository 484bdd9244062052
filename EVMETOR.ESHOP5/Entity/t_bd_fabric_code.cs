using System;
using System.ComponentModel.DataAnnotations;

namespace EVMETOR.ESHOP5.Entity
{
    public partial class t_bd_fabric_code : BaseEntity
    {
        [Key]
        public string fabric_id { get; set; }
        public string fabric_name { get; set; }
        public string memo { get; set; }
        public DateTime oper_date { get; set; }
        public string oper_id { get; set; }
    }
}
