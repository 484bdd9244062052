using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Phone.Vip
{
    /// <summary>
    /// Member profile row. The date fields are preformatted yyyy-mm-dd strings built by SQL.
    /// </summary>
    public class MVipInfoDTO : BasePhoneReportDTO
    {
        /// <summary>
        /// 会员卡号
        /// </summary>
        public string card_id { get; set; }
        /// <summary>
        /// 会员名称
        /// </summary>
        public string vip_name { get; set; }
        /// <summary>
        /// 会员电话
        /// </summary>
        public string vip_tel { get; set; }
        /// <summary>
        /// 会员类型
        /// </summary>
        public string type_name { get; set; }
        /// <summary>
        /// 生日
        /// </summary>
        public string birthday { get; set; }
        /// <summary>
        /// 最后消费日期
        /// </summary>
        public string latest_consum_date { get; set; }
        /// <summary>
        /// 会员标签
        /// </summary>
        public string  vip_tag { get; set; }
        /// <summary>
        /// 母亲姓名
        /// </summary>
        public string  mother_name { get; set; }
        /// <summary>
        /// 预产期
        /// </summary>
        public string pre_birthdate { get; set; }
        /// <summary>
        /// 婴儿姓名
        /// </summary>
        public string baby_name { get; set; }
        /// <summary>
        /// 婴儿生日
        /// </summary>
        public string baby_birthday { get; set; }
        /// <summary>
        /// 开卡日期
        /// </summary>
        public string  oper_date { get; set; }
        /// <summary>
        /// 生日类型
        /// </summary>
        public string birth_flag { get; set; }
        /// <summary>
        /// 婴儿性别
        /// </summary>
        public string baby_sex { get; set; }
        /// <summary>
        /// 尿布品牌
        /// </summary>
        public string diaper_brand { get; set; }
    }
}
