using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using System;
using System.Collections.Generic;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// 会员标签业务DTO
    /// </summary>
    public class VipLabelYDTO : BaseEntityDTO
    {
        /// <summary>
        /// 标签key
        /// </summary>
        public string tag_key { get; set; }
        /// <summary>
        /// 标签ID 
        /// </summary>
        [ExcelColumn("标签ID", 1)]
        public string tag_id { get; set; }
        /// <summary>
        /// 标签名称
        /// </summary>
        [ExcelColumn("标签名称", 2)]
        public string tag_name { get; set; }

        /// <summary>
        /// 操作员
        /// </summary>
        public string oper_id { get; set; }

        /// <summary>
        /// 操作日期
        /// </summary>
        [ExcelColumn("操作日期", 3)]
        public DateTime? oper_date { get; set; }

        /// <summary>
        /// 备注说明
        /// </summary>
        [ExcelColumn("备注说明", 4)]
        public string memo { get; set; }


        /// <summary>
        /// 标签明细
        /// </summary>
        public List<VipLabelTDTO> detail { get; set; }
    }

    /// <summary>
    /// 表体业务DTO
    /// </summary>
    public class VipLabelTDTO : BaseEntityDTO
    {
        /// <summary>
        /// 标签ID 
        /// </summary>
        public string tag_id { get; set; }
        /// <summary>
        /// 标签名称
        /// </summary>
        public string tag_name { get; set; }

        /// <summary>
        /// 备注说明
        /// </summary>
        public string memo { get; set; }
    }

}
