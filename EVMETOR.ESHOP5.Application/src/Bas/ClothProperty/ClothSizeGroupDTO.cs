using EVMETOR.ESHOP5.Application.Core;
using System;

namespace EVMETOR.ESHOP5.Application.Bas.ClothProperty
{
    /// <summary>
    /// 规格组信息传输对象
    /// </summary>
    public class ClothSizeGroupDTO : BaseEntityDTO
    {
        /// <summary>
        /// 规格组ID
        /// </summary>
        public string size_group_id { get; set; }

        /// <summary>
        /// 规格组名称
        /// </summary>
        public string size_group_name { get; set; }
        /// <summary>
        /// 排序号
        /// </summary>
        public Int32? sort_no { get; set; }
    }
}
