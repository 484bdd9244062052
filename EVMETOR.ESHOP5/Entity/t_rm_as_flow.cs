using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EVMETOR.ESHOP5.Entity
{
    [Table("t_rm_as_flow")]
    public partial class t_rm_as_flow : BaseEntity
    {
        public string code_id { get; set; }
        public string flow_no { get; set; }
    }
}
