using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EVMETOR.ESHOP5.Entity
{
    public partial class t_bd_base_code : BaseEntity
    {
        [Key, Column(Order = 0)]
        public string type_no { get; set; }
        [Key, Column(Order = 1)]
        public string code_id { get; set; }
        public string code_name { get; set; }
        public string code_type { get; set; }
        public string english_name { get; set; }
        public string memo { get; set; }
    }
}
