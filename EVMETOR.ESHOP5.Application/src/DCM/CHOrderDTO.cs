using EVMETOR.ESHOP5.Common;
using System;

namespace EVMETOR.ESHOP5.Application.DCM
{
    /// <summary>
    /// 盘点台帐-添加单据-Order
    /// </summary>
    public class CHOrderDTO
    {
        /// <summary>
        /// 添加
        /// </summary>
        public string sheet_no { get; set; }

        /// <summary>
        /// 审核
        /// </summary>
        public bool approved { get; set; }

        /// <summary>
        /// 门店名称
        /// </summary>
        public string branch_name { get; set; }

        /// <summary>
        /// 部门名称
        /// </summary>
        public string d_branch_name { get; set; }

        /// <summary>
        /// 供应商名称
        /// </summary>
        public string sup_name { get; set; }

        /// <summary>
        /// 金额
        /// </summary>
        [Newtonsoft.Json.JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? sheet_amt { get; set; }

        /// <summary>
        /// 操作员
        /// </summary>
        public string oper_name { get; set; }

        /// <summary>
        /// 添加日期
        /// </summary>
        [Newtonsoft.Json.JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? oper_date { get; set; }

        /// <summary>
        /// 单据状态
        /// </summary>
        public string order_status { get; set; }

        /// <summary>
        /// 审核
        /// </summary>
        public string confirm_manName { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        public string memo { get; set; }


    }
}
