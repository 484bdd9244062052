using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EVMETOR.ESHOP5.Entity
{
    public partial class t_bd_tv_show_group : BaseEntity
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public decimal group_id { get; set; }
        public string group_name { get; set; }
        public string group_picture { get; set; }
        public string memo { get; set; }
    }
}
