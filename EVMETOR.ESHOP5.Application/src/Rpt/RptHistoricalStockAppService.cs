/*
 * Gives the historical stock report base class two overrides: a SQL fragment that sums each
 * quantity and amount column, and a default ORDER BY string.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using Newtonsoft.Json.Linq;
using System.Data.Entity;

namespace EVMETOR.ESHOP5.Application.Rpt {
    public partial class RptHistoricalStockAppService : BaseReportAppService<RptHistoricalStockDTO> {
        protected override string GetSumSqlString() {
            // Each SUM is aliased to the name of an RptHistoricalStockDTO property. The embedded
            // \r\n breaks only lay out the SQL text.
            return "SUM(init_qty) AS init_qty,\r\nSUM(init_amt) AS init_amt,\r\nSUM(init_amt2) AS init_amt2,\r\nSUM(pi_qty) AS pi_qty,\r\nSUM(pi_amt) AS pi_amt,\r\nSUM(so_qty) AS so_qty,\r\nSUM(so_amt) AS so_amt,\r\nSUM(mi_qty) AS mi_qty,\r\nSUM(mi_amt) AS mi_amt,\r\nSUM(mo_qty) AS mo_qty,\r\nSUM(mo_amt) AS mo_amt,\r\nSUM(pos_qty) AS pos_qty,\r\nSUM(pos_amt) AS pos_amt,\r\nSUM(pos_ret_qty) AS pos_ret_qty,\r\nSUM(pos_ret_amt) AS pos_ret_amt,\r\nSUM(oo_qty) AS oo_qty,\r\nSUM(oo_amt) AS oo_amt,\r\nSUM(settle_qty) AS settle_qty,\r\nSUM(settle_amt) AS settle_amt,\r\nSUM(settle_amt2) AS settle_amt2,\r\nSUM(avg_cost_amt) AS avg_cost_amt,\r\nSUM(avg_profit_amt) AS avg_profit_amt,  \r\nSUM(compute_settle_amt) AS compute_settle_amt,\r\nSUM(mo_cost_amt) AS mo_cost_amt,\r\nSUM(compute_settle_amt) AS compute_settle_amt ";
        }
        protected override string GetDefaultSort() {
            // Branch first, then item, both ascending, so each branch's items are listed together
            // in item-number order.
            return "branch_no asc,item_no asc";
        }

    }
}
