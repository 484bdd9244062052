using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Phone
{
       /// <summary>
    /// 菜单个性设置DTO
    /// </summary>
    public class MMenuPersonalDTO {
        /// <summary>
        /// Null id for a setting not yet stored.
        /// </summary>
        public int? id { get; set; }
       /// <summary>
        ///菜单ID
       /// </summary>
        public string menu_id { get; set; }
       /// <summary>
        ///排序
       /// </summary>
        public int sort { get; set; }
    }
}
