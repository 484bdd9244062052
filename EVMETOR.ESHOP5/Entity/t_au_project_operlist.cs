using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EVMETOR.ESHOP5.Entity
{
    public partial class t_au_project_operlist : BaseEntity
    {
        [Key, Column(Order = 0)]
        public string sheet_id { get; set; }
        [Key, Column(Order = 1)]
        public int au_id { get; set; }
        [Key, Column(Order = 2)]
        public string oper_id { get; set; }
        public decimal? check_amt { get; set; }
    }
}
