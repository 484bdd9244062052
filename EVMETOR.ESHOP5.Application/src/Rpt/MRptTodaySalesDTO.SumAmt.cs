/*
 * Adds a computed total to the today-sales row, built from five nullable amounts defined elsewhere
 * in the class.
 */
using System;
using System.Collections.Generic;

using EVMETOR.ESHOP5.Application.Core;
using Newtonsoft.Json.Linq;
using System.Data.SqlClient;

namespace EVMETOR.ESHOP5.Application.Rpt
{

    public partial class MRptTodaySalesDTO : BasePhoneReportDTO
    {
        /// <summary>
        /// 销售金额+创建充值金额+项目充值金额+寄存金额+欠补金额
        /// </summary>
        public decimal? sum_amt
        {
            // Each missing part counts as zero, so the total is never null; e.g. sale_amt 100 with
            // the others null gives 100.
            get { return (sale_amt ?? 0) + (czcz_amt ?? 0) + (xmcz_amt ?? 0) + (jc_amt ?? 0) + (qb_amt ?? 0); }
        }

    }
}
