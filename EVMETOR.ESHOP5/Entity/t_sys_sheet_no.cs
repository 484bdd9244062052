using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EVMETOR.ESHOP5.Entity
{
    [Table("t_sys_sheet_no")]
    public partial class t_sys_sheet_no : BaseEntity
    {
        [Key]
        public string sheet_id { get; set; }
        public string sheet_name { get; set; }
    }
}
