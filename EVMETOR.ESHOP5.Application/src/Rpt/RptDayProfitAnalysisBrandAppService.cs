/*
 * Sets the daily brand profit report's default ordering to branch number first, then operation
 * date.
 */
using EVMETOR.ESHOP5.Application.Core;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    public partial class RptDayProfitAnalysisBrandAppService : BaseReportAppService<RptDayProfitAnalysisBrandDTO>
    {

        protected override string GetDefaultSort()
        {
            return "branch_no,oper_date";
        }

    }
}
