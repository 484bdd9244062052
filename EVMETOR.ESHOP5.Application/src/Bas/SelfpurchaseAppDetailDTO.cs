using Newtonsoft.Json;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using System.ComponentModel.DataAnnotations;

namespace EVMETOR.ESHOP5.Application.Bas
{
    /// <summary>
    /// DTO class
    /// 自采申请单动态表
    /// </summary>
    public class SelfpurchaseAppDetailDTO : BaseEntityDTO
    {
        /// <summary>
        /// 单号
        /// &lmm: c=32
        /// &widget: textbox
        /// </summary>
        public string sp_no { get; set; }

        /// <summary>
        /// 货号
        /// &lmm: c=32
        /// &widget: textbox
        /// </summary>
        public string item_no { get; set; }

        /// <summary>
        /// 供应商让利系数
        /// &lmm: d
        /// &widget: textbox
        /// </summary>
        public decimal? sup_rate { get; set; }

        /// <summary>
        /// 货号6+3
        /// &lmm: c=128
        /// &widget: textbox
        /// </summary>
        public string item_subno { get; set; }

        /// <summary>
        /// 品名
        /// &lmm: c=128
        /// &widget: textbox
        /// </summary>
        public string item_name { get; set; }

        /// <summary>
        /// 单位
        /// &lmm: c=6
        /// &widget: textbox
        /// </summary>
        public string unit_no { get; set; }

        /// <summary>
        /// 规格
        /// &lmm: c=32
        /// &widget: textbox
        /// </summary>
        public string item_size { get; set; }
    }
}
