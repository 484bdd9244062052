using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EVMETOR.ESHOP5.Entity
{
    public partial class t_rm_giftcert_sendbranch : BaseEntity
    {
        [Key, Column(Order = 0)]
        public string cert_code { get; set; }
        [Key, Column(Order = 1)]
        public string branch_no { get; set; }
    }
}
