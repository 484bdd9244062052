using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using System;

namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// Master record for stock-check documents. Each approval stage (store, then area manager) has
    /// its own flag, approver code, approver name and date, so the fields of a stage change
    /// together.
    /// </summary>
    public class CRMasterDTO: Core.BaseBusinessMasterDTO
    {
        public string check_cls { get; set; }

        /// <summary>
        /// 停用标志
        /// </summary>
        public bool? isStop { get; set; }

        /// <summary>
        /// 要货分店编码
        /// </summary>
        public string branch_no { get; set; }

        /// <summary>
        /// 要货门店名称
        /// </summary>
        public string branch_name { get; set; }

        /// <summary>
        /// 要货人
        /// </summary>
        public string order_man { get; set; }

        /// <summary>
        /// 要货人名称
        /// </summary>
        public string order_manName { get; set; }

        /// <summary>
        /// 门店审核标识
        /// </summary>
        public string other_appr_flag { get; set; }

        /// <summary>
        /// 门店审核人
        /// </summary>
        public string other_appr_man { get; set; }

        /// <summary>
        /// 门店审核人名称
        /// </summary>
        public string other_appr_manName { get; set; }

        /// <summary>
        /// 门店审核日期
        /// </summary>
        public DateTime? other_appr_date { get; set; }

        /// <summary>
        /// 调配区域经理审核标识
        /// </summary>
        public string area_appr_flag { get; set; }

        /// <summary>
        /// 调配区域经理审核人
        /// </summary>
        public string area_appr_man { get; set; }

        /// <summary>
        /// 调配区域经理审核人名称
        /// </summary>
        public string area_appr_manName { get; set; }

        /// <summary>
        /// 调配区域经理审核日期
        /// </summary>
        public DateTime? area_appr_date { get; set; }

        /// <summary>
        /// 商品有效期
        /// </summary>
        public DateTime? valid_date { get; set; }

        public string db_no { get; set; }

        /// <summary>
        /// 商品(款号)
        /// </summary>
        public string item_no { get; set; }

        /// <summary>
        /// 要货数量
        /// </summary>
        public decimal? qty { get; set; }

        /// <summary>
        /// 单价
        /// </summary>
        public decimal? price { get; set; }

        /// <summary>
        /// 起始盘点序号
        /// </summary>
        public string check_no { get; set; }

        public string oper_range { get; set; }

        /// <summary>
        /// 指令编号
        /// </summary>
        public string voucher_no { get; set; }
       
    }
}
