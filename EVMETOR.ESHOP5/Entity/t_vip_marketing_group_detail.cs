using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EVMETOR.ESHOP5.Entity
{
    public partial class t_vip_marketing_group_detail : BaseEntity
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public decimal flow_id { get; set; }
        public string filter_no { get; set; }
        public decimal group_no { get; set; }
        public string type { get; set; }
        public decimal? value_amt_from { get; set; }
        public decimal? value_amt_to { get; set; }
        public string value_list { get; set; }
        public decimal? value_num_from { get; set; }
        public decimal? value_num_to { get; set; }
        public string value_text_from { get; set; }
        public string value_text_to { get; set; }
    }
}
