using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Bas.ClothProperty
{
    /// <summary>
    /// ClothProperty
    /// 颜色组详细信息传输对象
    /// </summary>
    public class ClothColorGroupDetailDTO:BaseEntityDTO
    {
        /// <summary>
        /// 颜色组ID
        /// </summary>
        public string color_group_id { get; set; }
        /// <summary>
        /// 颜色组名称
        /// </summary>
        public string color_group_name { get; set; }
        /// <summary>
        /// 排序号
        /// </summary>
        public int? sort_no { get; set; }

        /// <summary>
        /// 颜色ID
        /// </summary>
        public string color_id { get; set; }
        /// <summary>
        /// 颜色名称
        /// </summary>
        public string color_name { get; set; }
    }
}
