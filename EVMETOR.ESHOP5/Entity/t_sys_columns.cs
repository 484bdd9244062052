using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EVMETOR.ESHOP5.Entity
{
    [Table("t_sys_columns")]
    public partial class t_sys_columns : BaseEntity
    {
        [Key]
        public string col_id { get; set; }
        public string col_name { get; set; }
        public string col_visible { get; set; }
    }
}
