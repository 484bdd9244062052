using System.ComponentModel.DataAnnotations;

namespace EVMETOR.ESHOP5.Entity
{
    public partial class t_sys_customer : BaseEntity
    {
        [Key]
        public string name { get; set; }
        public string acct_no { get; set; }
        public string address { get; set; }
        public string tel { get; set; }
    }
}
