using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EVMETOR.ESHOP5.Entity
{
    public partial class t_vip_marketing_group_master : BaseEntity
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public decimal flow_id { get; set; }
        public string brief_desc { get; set; }
        public string english_name { get; set; }
        public string group_name { get; set; }
        public string group_type { get; set; }
        public DateTime? modify_date { get; set; }
        public string modify_id { get; set; }
    }
}
