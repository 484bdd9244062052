/*
 * Supplies the summed column list and default sort column for a purchase report grouped by item
 * class, as overrides of the generic purchase report base class.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Domain.Bas.Implement;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.Pur
{
    public partial class RptPurchaseItemQueryClassAppService : BasePurchaseReportAppService<RptPurchaseItemQueryClassDTO>
    {


        protected override string GetSumSqlString()
        {
            // Every figure is summed per group; profit_rate divides summed profit by summed sales
            // and yields 0 when sales sum to 0, so profit 30 on sales 120 gives 0.25.
            return @"SUM(pi_qty) AS pi_qty, SUM(return_qty) AS return_qty,
SUM(pi_amt) AS pi_amt,SUM(return_amt) AS return_amt,
SUM(give_qty) AS give_qty,SUM(sub_amt_tax) AS sub_amt_tax,
SUM(plus_amt) AS plus_amt,SUM(sub_qty) AS sub_qty,
SUM(sub_amt) AS sub_amt,SUM(sale_amt) AS sale_amt,
SUM(new_item_qty) AS new_item_qty,SUM(total_sale_qty) AS total_sale_qty,
SUM(total_sale_amt) AS total_sale_amt,SUM(profit_amt) AS profit_amt,
CASE WHEN SUM(total_sale_amt) <> 0 THEN SUM(profit_amt) / SUM(total_sale_amt) ELSE 0 END AS profit_rate";
        }

        protected override string GetDefaultSort()
        {
            return "item_clsno";
        }
    }
}
