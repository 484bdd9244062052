using System.ComponentModel.DataAnnotations;

namespace EVMETOR.ESHOP5.Entity
{
    public partial class t_au_project_master : BaseEntity
    {
        [Key]
        public string sheet_id { get; set; }
        public string amt_type { get; set; }
        public string is_amt { get; set; }
        public string is_audited { get; set; }
        public int? max_cnt { get; set; }
        public int? real_cnt { get; set; }
        public string sheet_name { get; set; }
        public string table_name { get; set; }
        public string trans_type { get; set; }
    }
}
