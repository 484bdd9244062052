using System;
using System.ComponentModel.DataAnnotations;

namespace EVMETOR.ESHOP5.Entity
{
    public partial class t_bd_age_group : BaseEntity
    {
        [Key]
        public string age_id { get; set; }
        public string age_name { get; set; }
        public string memo { get; set; }
        public DateTime oper_date { get; set; }
        public string oper_id { get; set; }
    }
}
