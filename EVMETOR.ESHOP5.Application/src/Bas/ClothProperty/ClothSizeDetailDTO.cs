using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Bas.ClothProperty
{
    /// <summary>
    /// Cloth Property
    /// 规格  DTO类
    /// </summary>
    public class ClothSizeDetailDTO : BaseEntityDTO
    {
        /// <summary>
        /// 规格名称
        /// </summary>
        public string size_name { get; set; }
        /// <summary>
        /// 规格ID
        /// </summary>
        public string size_id { get; set; }
        /// <summary>
        /// 备注
        /// </summary>
        public string memo { get; set; }
        /// <summary>
        /// 留序号
        /// </summary>
        public int? sort_no { get; set; }
    }
}
