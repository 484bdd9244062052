using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Adm
{
    /// <summary>
    /// msgNum is a string, so callers format or parse the count themselves.
    /// </summary>
    public class TipModDTO
    {
        /// <summary>
        /// 菜单ID
        /// </summary>
        public string menuID { get; set; }
        /// <summary>
        /// 菜单名称
        /// </summary>
        public string menuName { get; set; }
        /// <summary>
        /// 菜单地址
        /// </summary>
        public string menuUrl { get; set; }
        /// <summary>
        /// 是否允许显示数目
        /// </summary>
        public bool isShowNum { get; set; }
        /// <summary>
        /// 信息条数
        /// </summary>
        public string msgNum { get; set; }
    }
}
