using System;
using System.ComponentModel.DataAnnotations;

namespace EVMETOR.ESHOP5.Entity
{
    public partial class t_bd_price_feature_code : BaseEntity
    {
        [Key]
        public string price_feature_id { get; set; }
        public string memo { get; set; }
        public DateTime oper_date { get; set; }
        public string oper_id { get; set; }
        public string price_feature_name { get; set; }
    }
}
