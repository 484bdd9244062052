using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Bas.ClothProperty
{
    /// <summary>
    /// 尺码组 DTO
    /// </summary>
    public  class ClothSizeGroupDTO :BaseEntityDTO
    {
        /// <summary>
        /// 尺码组编码
        /// </summary>
        public string size_group_id { get; set; }

        /// <summary>
        /// 尺码组名称
        /// </summary>
        public string size_group_name { get; set; }

        /// <summary>
        /// 排序号
        /// </summary>
        public int? sort_no { get; set; }
    }
}
