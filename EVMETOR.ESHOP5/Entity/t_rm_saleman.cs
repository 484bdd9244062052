using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EVMETOR.ESHOP5.Entity
{
    [Table("t_rm_saleman")]
    public partial class t_rm_saleman : BaseEntity
    {
        [Key]
        public string sale_id { get; set; }
        public string branch_no { get; set; }
        public string sale_name { get; set; }
        public string sale_status { get; set; }
    }
}
