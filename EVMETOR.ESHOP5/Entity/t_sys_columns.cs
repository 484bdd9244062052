using System.ComponentModel.DataAnnotations;

namespace EVMETOR.ESHOP5.Entity
{
    public partial class t_sys_columns : BaseEntity
    {
        [Key]
        public string col_id { get; set; }
        public string col_name { get; set; }
        public string col_visible { get; set; }
    }
}
