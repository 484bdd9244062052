using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EVMETOR.ESHOP5.Entity
{
    [Table("t_wx_relevance_info")]
    public partial class t_wx_relevance_info : BaseEntity
    {
        [Key]
        public long awardorder_id { get; set; }
        public string item_no { get; set; }
        public string shopid { get; set; }
    }
}
