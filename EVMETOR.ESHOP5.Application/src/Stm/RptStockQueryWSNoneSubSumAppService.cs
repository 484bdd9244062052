/*
 * Supplies the stock query report's summary SQL and default ordering to its base report service: a
 * select list summing each stock quantity, amount, in-transit and purchase column, and the
 * branch_no sort column.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
namespace EVMETOR.ESHOP5.Application.Stm
{
    public partial class RptStockQueryWSNoneSubSumAppService : BaseReportAppService<RptStockQueryWSDTO>
    {
        private ISysSettingService _sysSetSrv = new SysSettingService();
        protected override string GetSumSqlString()
        {
            // Each sum keeps its source column name as its alias, so SUM(stock_qty) comes back as
            // stock_qty, matching the detail rows' column names.
            return @"SUM(stock_qty) AS stock_qty,SUM(jcstock_qty) AS jcstock_qty,SUM(large_qty) AS large_qty,
SUM(stock_amt) AS stock_amt,SUM(jcstock_amt) AS jcstock_amt,SUM(stock_in) AS stock_in,
SUM(stock_sale) AS stock_sale,SUM(stock_base) AS stock_base,SUM(nottax_amt) AS nottax_amt,
SUM(dcm_otw_qty) AS dcm_otw_qty,SUM(pi_otw_qty) AS pi_otw_qty,SUM(sum_stock_qty) AS sum_stock_qty,
SUM(total_pi_qty) AS total_pi_qty, SUM(total_pi_time) AS total_pi_time";
        }

        protected override string GetDefaultSort()
        {
            // The returned text is a bare column name with no ASC or DESC direction.
            return "branch_no";
        }
    }
}
