/*
 * Gives the goods sales quantity report a SQL fragment of column sums and a default sort on sold
 * quantity, by overriding the shared report service base.
 */
using System; using System.Collections.Generic; using System.Linq; using System.Text; using System.Threading.Tasks; using System.Web;
using System.Data.SqlClient;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.Net.Http.Headers;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Rpt {
    public partial class RptGoodSalesQtyAppService : BaseReportAppService<RptGoodSalesQtyDTO> {
        protected override string GetSumSqlString() {
            // avg_rate is worked out from the totals, not summed: profit 30 over sales 120 gives
            // 0.25, and total sales of 0 give 0 instead of a division error.
            return "SUM(sale_qty) AS sale_qty,SUM(stock_qty) AS stock_qty,SUM(sale_amt) AS sale_amt,SUM(avg_costamt) AS avg_costamt,SUM(avg_profitamt) AS avg_profitamt,(case SUM(sale_amt) when 0 then 0 else SUM(avg_profitamt)/SUM(sale_amt) end) AS avg_rate";
        }
        protected override string GetDefaultSort() {
            // Largest sale_qty first.
            return "sale_qty desc";
        }
    }
}
