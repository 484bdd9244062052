using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EVMETOR.ESHOP5.Entity
{
    [Table("t_rm_vip_storedinfo")]
    public partial class t_rm_vip_storedinfo : BaseEntity
    {
        [Key]
        public string server_no { get; set; }
        public string branch_no { get; set; }
        public string server_name { get; set; }
    }
}
