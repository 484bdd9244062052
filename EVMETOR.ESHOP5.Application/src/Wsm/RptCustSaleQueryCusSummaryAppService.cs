using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    /// <summary>
    /// Customer sales summary report; the base class supplies the main query and paging, this class
    /// adds the sum row, default sort, parameters and export formatting.
    /// </summary>
    public partial class RptCustSaleQueryCusSummaryAppService : BaseReportAppService<RptCustSaleQueryCusSummaryDTO>
    {
        protected override string GetSumSqlString()
        {
            // The profit_per sum is a ratio of the summed columns, not a sum of row ratios. It is
            // returned as a varchar rounded to two decimals, and '0' when SUM(sml_amt) is zero, so
            // the division never runs on zero. Example: avg_amt 25 over sml_amt 100 gives '0.25'.
            return @"SUM(sml_qty) AS sml_qty,SUM(sml_amt) AS sml_amt,
                     SUM(sub_amt_tax) AS sub_amt_tax,SUM(tax_amt) AS tax_amt,
                     SUM(real_qty) AS real_qty
                    ,SUM(sub_amt) AS sub_amt,SUM(return_qty) AS return_qty,SUM(return_amt) AS return_amt,
                     SUM(send_qty) AS send_qty,SUM(send_amt) AS send_amt,SUM(cost_amt) AS cost_amt,
                     SUM(avg_amt) AS avg_amt, 
                     case SUM(sml_amt) when 0 then '0'
                        else 
                            convert(varchar,Round(convert(float,SUM(avg_amt))/convert(float,SUM(sml_amt)),2)) end
                     as profit_per ";
        }

        protected override string GetDefaultSort()
        {
            return @"sup_no";
        }

        /// <summary>
        /// For export, profit_per is recomputed from the row amounts as a percentage string,
        /// replacing the SQL ratio. Example: avg_amt 25 and sml_amt 100 give "25.00%". Rows whose
        /// profit_per is null or empty are left unchanged.
        /// </summary>
        protected override void HandleExportDatas(List<RptCustSaleQueryCusSummaryDTO> lst)
        {
            base.HandleExportDatas(lst);
            foreach (var rptCustSaleQueryCustDTO in lst)
            {
                if (!string.IsNullOrEmpty(rptCustSaleQueryCustDTO.profit_per))
                {
                    // A null or unparseable sml_amt becomes 1 and avg_amt becomes 0. Only a real
                    // zero sml_amt reaches the "0.00%" branch.
                    decimal sml_amt = SIConverter.TryDec(rptCustSaleQueryCustDTO.sml_amt,1);
                    decimal avg_amt = SIConverter.TryDec(rptCustSaleQueryCustDTO.avg_amt,0);


                    if (sml_amt!=0)
                    {
                        rptCustSaleQueryCustDTO.profit_per = (avg_amt / sml_amt * 100).ToString("f2") + "%";
                    }
                    else
                    {
                        rptCustSaleQueryCustDTO.profit_per = "0.00%";
                    }                    
                }
            }
        }
        protected override void HandleExportSumDatas(RptCustSaleQueryCusSummaryDTO sum)
        {
            // The sum row keeps the SQL ratio, and the "p" format multiplies it by 100 with the
            // current culture. Example: "0.25" becomes 25.00 % or similar. A null profit_per (no
            // rows) stays empty; decimal.Parse throws if it is not numeric.
            var v = sum.profit_per == null ? null : decimal.Parse(sum.profit_per).ToString("p");
            sum.profit_per = v;
        }
    }
}
