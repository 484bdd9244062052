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

    public partial class RmCounterInfoDTO : BaseEntityDTO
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

}
