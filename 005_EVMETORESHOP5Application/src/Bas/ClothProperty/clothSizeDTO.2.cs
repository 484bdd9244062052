using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Bas.ClothProperty
{
    /// <summary>
    /// 尺码 DTO
    /// </summary>
    public  class ClothSizeDTO :BaseEntityDTO
    {
        /// <summary>
        /// 尺码编码
        /// </summary>
        public string size_id { get; set; }

        /// <summary>
        /// 尺码名称
        /// </summary>
        public string size_name { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        public string memo { get; set; }

        /// <summary>
        /// 排序号
        /// </summary>
        public int? sort_no { get; set; }
    }
}
