using System.ComponentModel.DataAnnotations;

namespace EVMETOR.ESHOP5.Entity
{
    public partial class t_sys_sheet_no : BaseEntity
    {
        [Key]
        public string sheet_id { get; set; }
        public string sheet_name { get; set; }
    }
}
