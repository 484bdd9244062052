using System;
using System.ComponentModel.DataAnnotations;
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Cloth.AfterSales
{
    /// <summary>
    /// DTO class for t_rm_as_flow(售后档跟踪表)
    /// </summary>
    public  class AsFlowDTO
    {
        
       
        /// <summary>
        /// 集团号
        /// &lmm: d32,0
        /// &widget: textbox
        /// </summary>
        public decimal com_no { get; set; }
    
        /// <summary>
        /// 销售流水号
        /// &lmm: c24
        /// &widget: textbox
        /// </summary>
        public string flow_no { get; set; }
    
        /// <summary>
        /// 不良类型
        /// &lmm: c4
        /// &widget: textbox
        /// </summary>
        public string code_id { get; set; }
    
        /// <summary>
        /// 售后费用
        /// &lmm: d32,2
        /// &widget: textbox
        /// </summary>
        public decimal? as_amt { get; set; }
    
        /// <summary>
        /// 操作工号
        /// &lmm: c6
        /// &widget: textbox
        /// </summary>
        public string oper_id { get; set; }
    
        /// <summary>
        /// 操作日期
        /// &lmm: d16,0
        /// &widget: textbox
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? oper_date { get; set; }
    
        /// <summary>
        /// 操作备注
        /// &lmm: c256
        /// &widget: textbox
        /// </summary>
        public string memo { get; set; }
    
    } 
}
