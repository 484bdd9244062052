/*
 * Gives the new-item sales monitoring report item_no as its default sort column.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// 新品销售监控表
    /// </summary>
    public partial class RptNewItemSaleSummaryAppService : BaseReportAppService<RptNewItemSaleSummaryDTO>
    {


        protected override string GetDefaultSort()
        {
            return "item_no";
        }

    }
}
