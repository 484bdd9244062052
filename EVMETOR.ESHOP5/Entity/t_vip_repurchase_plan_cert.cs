using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EVMETOR.ESHOP5.Entity
{
    [Table("t_vip_repurchase_plan_cert")]
    public partial class t_vip_repurchase_plan_cert : BaseEntity
    {
        public string cert_code { get; set; }
        public string plan_no { get; set; }
        public decimal? send_num { get; set; }
    }
}
