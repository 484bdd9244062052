using Newtonsoft.Json;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using System.ComponentModel.DataAnnotations;

namespace EVMETOR.ESHOP5.Application.Bas
{
    /// <summary>
    /// DTO class
    /// </summary>
    public class SelfpurchaseInfoDTO : BaseEntityDTO
    {
        /// <summary>
        /// 货号
        /// &lmm: c=32
        /// &widget: textbox
        /// </summary>
        public string item_no { get; set; }

        /// <summary>
        /// 品名
        /// &lmm: c=128
        /// &widget: textbox
        /// </summary>
        public string item_name { get; set; }

        /// <summary>
        /// 货号6+3
        /// &lmm: c=128
        /// &widget: textbox
        /// </summary>
        public string item_subno { get; set; }

        /// <summary>
        /// 备注
        /// &lmm: c=512
        /// &widget: textbox
        /// </summary>
        public string item_rem { get; set; }

        /// <summary>
        /// 单位
        /// &lmm: c=6
        /// &widget: textbox
        /// </summary>
        public string unit_no { get; set; }

        /// <summary>
        /// 采购供应商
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
        /// 配送方式
        /// &lmm: c=1
        /// &widget: textbox
        /// </summary>
        public string sale_wayname { get; set; }

        /// <summary>
        /// 供应商让利系数
        /// &lmm: d
        /// &widget: textbox
        /// </summary>
        public decimal? sup_rate { get; set; }

        /// <summary>
        /// 类型
        /// &lmm: c=6
        /// &widget: textbox
        /// </summary>
        public string item_clsno { get; set; }

        /// <summary>
        /// 类型名称
        /// &lmm: c=32
        /// &widget: textbox
        /// </summary>
        public string item_clsname { get; set; }

        /// <summary>
        /// 品牌
        /// &lmm: c=6
        /// &widget: textbox
        /// </summary>
        public string item_brand { get; set; }

        /// <summary>
        /// 品牌名称
        /// &lmm: c=32
        /// &widget: textbox
        /// </summary>
        public string item_brandname { get; set; }

        /// <summary>
        /// 编码
        /// &lmm: c=6
        /// &widget: textbox
        /// </summary>
        public string branch_no { get; set; }

        /// <summary>
        /// 机构名称
        /// &lmm: c=32
        /// &widget: textbox
        /// </summary>
        public string branch_name { get; set; }
    }
}
