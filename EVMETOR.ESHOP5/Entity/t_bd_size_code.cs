using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EVMETOR.ESHOP5.Entity
{
    [Table("t_bd_size_code")]
    public partial class t_bd_size_code : BaseEntity
    {
        [Key]
        public string size_id { get; set; }
        public string memo { get; set; }
        public string size_name { get; set; }
        public int? sort_no { get; set; }
    }
}
