using Newtonsoft.Json;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using System;

namespace EVMETOR.ESHOP5.Application.Bas.ClothProperty
{
    /// <summary>
    /// Cloth Property
    /// 货品子码**数据传输对象
    /// </summary>
    public class ItemBarcodeDTO : BaseEntityDTO
    {
        /// <summary>
        /// 货号
        /// </summary>
        public string item_no { get; set; }


        /// <summary>
        /// 子码
        /// </summary>
        public string item_barcode { get; set; }


        /// <summary>
        /// 颜色内码
        /// </summary>
        public string color_id { get; set; }


        /// <summary>
        /// 规格内码
        /// </summary>
        public string size_id { get; set; }

        /// <summary>
        /// 更新日期
        /// </summary>
        public DateTime? modify_date { get; set; }
    }
}
