using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// 会员预产期DTO
    /// </summary>
    public class RptVipPreBirthQueryDTO : BaseReportDTO
    {
        /// <summary>
        /// 卡类型
        /// </summary>
        public string type_name { get; set; }

        /// <summary>
        /// 卡号
        /// </summary>
        public string card_id { get; set; }

        /// <summary>
        /// 会员名称
        /// </summary>
        public string vip_name { get; set; }

        /// <summary>
        /// 专柜号
        /// </summary>
        public string branch_no { get; set; }

        /// <summary>
        /// 专柜名称
        /// </summary>
        public string branch_name { get; set; }

        /// <summary>
        /// 母亲姓名
        /// </summary>
        public string mother_name { get; set; }

        /// <summary>
        /// 预产期
        /// </summary>
        public string pre_birthdate { get; set; }

        /// <summary>
        /// 手机号
        /// </summary>
        public string mobile { get; set; }
    }
}
