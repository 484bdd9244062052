using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Bas.ClothProperty
{
    /// <summary>
    /// 颜色编码DTO
    /// </summary>
    public class ClothColorDetailDTO : BaseEntityDTO
    {
        /// <summary>颜色名称
        /// 
        /// </summary>
        public string color_name { get; set; }

        /// <summary>颜色编码
        /// 
        /// </summary>
        public string color_id { get; set; }

        /// <summary>备注
        /// 
        /// </summary>
        public string memo { get; set; }
    }
}
