using System;
using System.ComponentModel.DataAnnotations;

namespace EVMETOR.ESHOP5.Entity
{
    public partial class t_bd_vip_tag : BaseEntity
    {
        [Key]
        public string tag_id { get; set; }
        public string memo { get; set; }
        public DateTime? oper_date { get; set; }
        public string oper_id { get; set; }
        public string tag_name { get; set; }
    }
}
