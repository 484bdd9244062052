using Newtonsoft.Json;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using System;
using System.ComponentModel.DataAnnotations;

namespace EVMETOR.ESHOP5.Application.Bas
{
    /// <summary>
    /// DTO class
    /// 自采主档
    /// </summary>
    public class SelfpurchaseAppDTO : BaseEntityDTO
    {
        /// <summary>
        /// 单号
        /// &lmm: c=32
        /// &widget: textbox
        /// </summary>
        public string sp_no { get; set; }

        /// <summary>
        /// 备注
        /// &lmm: c=256
        /// &widget: textbox
        /// </summary>
        public string sp_memo { get; set; }

        /// <summary>
        /// 供应商
        /// &lmm: c=8
        /// &widget: textbox
        /// </summary>
        public string supcust_no { get; set; }

        /// <summary>
        /// 供应商名称
        /// &lmm: c=64
        /// &widget: textbox
        /// </summary>
        public string supcust_name { get; set; }

        /// <summary>
        /// 审核标志
        /// &lmm: c=1
        /// &widget: textbox
        /// </summary>
        public string approve_flag { get; set; }

        /// <summary>
        /// 机构编码
        /// &lmm: c=6
        /// &widget: textbox
        /// </summary>
        public string branch_no { get; set; }

        /// <summary>
        /// 机构名称
        /// &widget: textbox
        /// </summary>
        public string branch_name { get; set; }

        /// <summary>
        /// 操作员
        /// &lmm: c=6
        /// &widget: textbox
        /// </summary>
        public string oper_id { get; set; }

        /// <summary>
        /// 录单日期
        /// &lmm: Time
        /// &widget: textbox
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? oper_date { get; set; }

        /// <summary>
        /// 复核员
        /// &lmm: c=6
        /// &widget: textbox
        /// </summary>
        public string confirm_id { get; set; }

        /// <summary>
        /// 复核日期
        /// &lmm: Time
        /// &widget: textbox
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? confirm_date { get; set; }
    }
}
