using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EVMETOR.ESHOP5.Entity
{
    [Table("t_rm_giftcert_genset")]
    public partial class t_rm_giftcert_genset : BaseEntity
    {
        [Key]
        public string cert_code { get; set; }
        public string gen_type { get; set; }
    }
}
