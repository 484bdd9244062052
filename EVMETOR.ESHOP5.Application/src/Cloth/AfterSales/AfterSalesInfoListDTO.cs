using Newtonsoft.Json;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using System;
using System.ComponentModel.DataAnnotations;

namespace EVMETOR.ESHOP5.Application.Cloth.AfterSales
{
    /// <summary>
    /// DTO class
    /// AfterSalesInfoListDTO 售后
    /// </summary>
    public class AfterSalesInfoListDTO : BaseEntityDTO
    {


        /// <summary>
        /// 销售流水号 
        /// &lmm: c=24
        /// &widget: textbox
        /// </summary>
        public string flow_no { get; set; }


        /// <summary>
        /// 不良类型
        /// &lmm: c=4
        /// &widget: textbox
        /// </summary>
        public string code_id { get; set; }

        /// <summary>
        /// 不良类型名称
        /// &lmm: c=32
        /// &widget: textbox
        /// </summary>
        public string code_name { get; set; }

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
        /// 子码
        /// &lmm: c=32
        /// &widget: textbox
        /// </summary>
        public string item_barcode { get; set; }

        /// <summary>
        /// 花色
        /// &lmm: c=32
        /// &widget: textbox
        /// </summary>
        public string color_name { get; set; }

        /// <summary>
        /// 尺码
        /// &lmm: c=32
        /// &widget: textbox
        /// </summary>
        public string size_name { get; set; }

        /// <summary>
        /// 售后经手人  
        /// &lmm: c=15
        /// &widget: textbox
        /// </summary>
        public string as_oper { get; set; }


        /// <summary>
        /// 联系电话  
        /// &lmm: c=15
        /// &widget: textbox
        /// </summary>
        public string as_tel { get; set; }


        /// <summary>
        /// 售后日期  
        /// &lmm: d:0
        /// &widget: dateselect(format:'yyyy/mm/dd')
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? as_date { get; set; }


        /// <summary>
        /// 售后费用  
        /// &lmm: d:0
        /// &widget: textbox
        /// </summary>
        public decimal? as_amt { get; set; }


        /// <summary>
        /// 操作工号  
        /// &lmm: c=6
        /// &widget: textbox
        /// </summary>
        public string oper_id { get; set; }

        /// <summary>
        /// 操作员
        /// &lmm: c=32
        /// &widget: textbox
        /// </summary>
        public string oper_name { get; set; }

        /// <summary>
        /// 操作日期  
        /// &lmm: d:0
        /// &widget: textbox
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? oper_date { get; set; }


        /// <summary>
        /// 售后信息  
        /// &lmm: c=256
        /// &widget: textbox
        /// </summary>
        public string as_info { get; set; }


        /// <summary>
        /// 备注  
        /// &lmm: c=256
        /// &widget: textbox
        /// </summary>
        public string memo { get; set; }
    }
}
