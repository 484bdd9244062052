using System.ComponentModel.DataAnnotations;

namespace EVMETOR.ESHOP5.Entity
{
    public partial class t_bd_supcust_cls : BaseEntity
    {
        [Key]
        public string supcust_clsno { get; set; }
        public string supcust_cls_parent { get; set; }
        public string supcust_clsname { get; set; }
        public string supcust_flag { get; set; }
    }
}
