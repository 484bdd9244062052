using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EVMETOR.ESHOP5.Entity
{
    [Table("t_rm_counter")]
    public partial class t_rm_counter : BaseEntity
    {
        [Key]
        public string counter_id { get; set; }
        public string counter_name { get; set; }
        public string memo { get; set; }
        public string sale_status { get; set; }
    }
}
