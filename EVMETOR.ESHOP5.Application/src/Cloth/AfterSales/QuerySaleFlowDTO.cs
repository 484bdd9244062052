using Newtonsoft.Json;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using System.ComponentModel.DataAnnotations;

namespace EVMETOR.ESHOP5.Application.Cloth.AfterSales
{
    /// <summary>
    /// DTO class
    /// QuerySaleFlowDTO 销售查询档
    /// </summary>
    public class QuerySaleFlowDTO : BaseEntityDTO
    {               

        /// <summary>
        /// 销售流水号 
        /// &lmm: c=24
        /// &widget: textbox
        /// </summary>
        public string flow_no {get; set;}

    
        /// <summary>
        /// 货号  
        /// &lmm: c=32
        /// &widget: textbox
        /// </summary>
        public string item_no {get; set;}

    
        /// <summary>
        /// 子码  
        /// &lmm: c=32
        /// &widget: textbox
        /// </summary>
        public string item_barcode {get; set;}

    
        /// <summary>
        /// 品名  
        /// &lmm: c=128
        /// &widget: textbox
        /// </summary>
        public string item_name {get; set;}

    
        /// <summary>
        /// 花式  
        /// &lmm: c=2
        /// &widget: textbox
        /// </summary>
        public string color_id {get; set;}

        /// <summary>
        /// Display name for color_id; it carries no length or widget tags like the other fields.
        /// </summary>
        public string color_name { get; set; }

    
        /// <summary>
        /// 码号  
        /// &lmm: c=8 
        /// &widget: textbox
        /// </summary>
        public string size_id {get; set;}

        /// <summary>
        /// Display name for size_id; it carries no length or widget tags like the other fields.
        /// </summary>
        public string size_name { get; set; }
    }
}
