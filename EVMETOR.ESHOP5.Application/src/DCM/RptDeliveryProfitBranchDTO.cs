using System.Web;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using JALVINO.Mall.Service;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using System.Transactions;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Domain.Admin;
using EVMETOR.ESHOP5.Domain.DCM;
using EVMETOR.ESHOP5.Domain.DCM.Implement;
using Newtonsoft.Json.Linq;

namespace EVMETOR.ESHOP5.Application.DCM
{
    /// <summary>
    /// 配送毛利统计（按小组）DTO
    /// </summary>
    public class RptDeliveryProfitBranchDTO : BaseReportDTO
    {
        /// <summary>
        /// 总仓编码
        /// </summary>
        public string branch_no { get; set; }
        /// <summary>
        /// 总仓名称
        /// </summary>
        public string branch_name { get; set; }
        /// <summary>
        /// 出库数量
        /// </summary>
        public decimal? mo_qty { get; set; }
        /// <summary>
        /// 出库成本金额
        /// </summary>
        public decimal? mo_costamt { get; set; }
        /// <summary>
        /// 出库金额
        /// </summary>
        public decimal? mo_amt { get; set; }
        /// <summary>
        /// 出库成本毛利
        /// </summary>
        public decimal? mo_costprofit { get; set; }
        /// <summary>
        /// 出库成本毛利%
        /// </summary>
        public decimal? mo_costrate { get; set; }
        /// <summary>
        /// 退回数量
        /// </summary>
        public decimal? mi_qty { get; set; }
        /// <summary>
        /// 退回金额
        /// </summary>
        public decimal? mi_amt { get; set; }
    }
}
