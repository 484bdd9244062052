using System.ComponentModel.DataAnnotations;

namespace EVMETOR.ESHOP5.Entity
{
    public partial class t_wx_relevance_info : BaseEntity
    {
        [Key]
        public long awardorder_id { get; set; }
        public string item_no { get; set; }
        public string shopid { get; set; }
    }
}
