using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EVMETOR.ESHOP5.Entity
{
    public partial class t_ts_plan_template : BaseEntity
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public decimal flow_id { get; set; }
        public string ts_plan_no { get; set; }
        public string template_no { get; set; }
        public string template_name { get; set; }
        public string table_name { get; set; }
        public int sort_no { get; set; }
    }
}
