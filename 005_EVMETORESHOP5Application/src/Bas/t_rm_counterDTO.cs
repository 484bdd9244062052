using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common.Extensions;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;

namespace EVMETOR.ESHOP5.Application.Bas
{
    public class RmCounterInfoDetailDTO : BaseEntityDTO
    {
        /// <summary>
        /// 柜组编码
        /// </summary>
        public string counter_id { get; set; }

        /// <summary>
        /// 柜组名称
        /// </summary>
        public string counter_name { get; set; }

        /// <summary>
        /// 状态
        /// </summary>
        public string sale_status { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        public string memo { get; set; }
    }

    public class RmCounterInfoDTO : BaseEntityDTO
    {
        /// <summary>
        /// 柜组编码
        /// </summary>
        public string counter_id { get; set; }

        /// <summary>
        /// 柜组名称
        /// </summary>
        public string counter_name { get; set; }

        /// <summary>
        /// 状态
        /// </summary>
        public string sale_status { get; set; }

        /// <summary>
        /// Read-only display text. The setter discards input so the property can still be bound or
        /// deserialized.
        /// </summary>
        public string sale_status_description
        {
            // Enum.Parse throws if sale_status is null or matches no ESaleStatus name or number.
            get
            { return ((ESaleStatus)Enum.Parse(typeof(ESaleStatus), this.sale_status)).GetEnumDescription(); }
            set { }
        }

        /// <summary>
        /// 备注
        /// </summary>
        public string memo { get; set; }
    }

    /// <summary>
    /// Tree node for the counter tree. Leaf nodes leave children null.
    /// </summary>
    public class RmCounterInfoTree
    {
        public string id { get; set; }
        public string text { get; set; }
        public List<RmCounterInfoTree> children { get; set; }
    }
}
