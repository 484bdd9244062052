namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// 会员类型DTO
    /// </summary>
    public class CardTypeDTO
    {
        /// <summary>
        /// 类型编号
        /// </summary>
        public string id { get; set; }

        /// <summary>
        /// 类型名称
        /// </summary>
        public string name { get; set; }

        /// <summary>
        /// 父级ID
        /// </summary>
        public string pid { get; set; }
    }
}
