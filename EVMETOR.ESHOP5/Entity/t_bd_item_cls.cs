using System.ComponentModel.DataAnnotations;

namespace EVMETOR.ESHOP5.Entity
{
    public partial class t_bd_item_cls : BaseEntity
    {
        [Key]
        public string item_clsno { get; set; }
        public string cls_parent { get; set; }
        public string item_clsname { get; set; }
        public string item_flag { get; set; }
    }
}
