/*
 * Adds the total and default-sort overrides for a member sale detail report. The grand total adds
 * up sale_qty and sale_money, and rows are ordered by sale_money from highest down.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Vip.Contract;
using EVMETOR.ESHOP5.Domain.Vip.Implement;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// 会员销售明细查询
    /// </summary>
    public partial class RptVipPlusSaleVipDetailAppService : BaseReportAppService<RptVipPlusSaleVipDetailDTO>
    {
        /// <summary>
        /// Member-setting service field of the partial class.
        /// </summary>
        private IVipSettingService _sysVipSet = null;
         
        /// <summary>
        /// 获取总计的sql字符串
        /// </summary>
        /// <returns></returns>
        protected override string GetSumSqlString()
        {
            // Adds up the sale_qty and sale_money aliases from the report query for the totals
            // row.
            return "SUM(sale_qty) AS sale_qty,SUM(sale_money) AS sale_money";
        }


        /// <summary>
        /// 获取默认的排序
        /// </summary>
        /// <returns></returns>
        protected override string GetDefaultSort()
        {
            return "sale_money desc";
        }

    }

}
