using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EVMETOR.ESHOP5.Entity
{
    [Table("t_rm_giftcert_sendbranch")]
    public partial class t_rm_giftcert_sendbranch : BaseEntity
    {
        public string branch_no { get; set; }
        public string cert_code { get; set; }
    }
}
