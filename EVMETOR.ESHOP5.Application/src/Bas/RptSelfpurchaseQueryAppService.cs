/*
 * Sets up the self-purchased item query report on BaseReportAppService: a default sort by item_no
 * and an empty string for the summary SQL.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.Application.Bas
{
    /// <summary>
    /// 自进商品查询
    /// </summary>
    public partial class RptSelfpurchaseQueryAppService : BaseReportAppService<RptSelfpurchaseQueryDTO>
    {
        protected override string GetSumSqlString()
        {
            return "";
        }

        protected override string GetDefaultSort()
        {
            return "item_no";
        }

    }
}
