using System.ComponentModel.DataAnnotations;

namespace EVMETOR.ESHOP5.Entity
{
    /// <summary>
    /// 会员母婴专项信息：手机端由请求体绑定后交给 POS 服务写入
    /// </summary>
    public partial class t_rm_vip_info_spec_mombaby : BaseEntity
    {
        [Key]
        public string card_id { get; set; }
    }
}
