using System.ComponentModel.DataAnnotations;

namespace EVMETOR.ESHOP5.Entity
{
    public partial class t_vip_marketing_group_items : BaseEntity
    {
        [Key]
        public string filter_no { get; set; }
        public string brief_desc { get; set; }
        public int category { get; set; }
        public string english_name { get; set; }
        public string filter_name { get; set; }
        public string memo { get; set; }
        public int sequence { get; set; }
    }
}
