using System.ComponentModel.DataAnnotations;

namespace EVMETOR.ESHOP5.Entity
{
    public partial class t_bd_item_place : BaseEntity
    {
        [Key]
        public string place_no { get; set; }
        public string place_name { get; set; }
        public string status { get; set; }
    }
}
