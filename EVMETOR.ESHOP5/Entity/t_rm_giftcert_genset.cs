using System.ComponentModel.DataAnnotations;

namespace EVMETOR.ESHOP5.Entity
{
    public partial class t_rm_giftcert_genset : BaseEntity
    {
        [Key]
        public string cert_code { get; set; }
        public string gen_type { get; set; }
    }
}
