/*
 * Supplies the SQL aggregate column list and the default sort key, card_id, for a report whose
 * rows are RptVipFenxiaoTichengQueryItemTichengDTO, as overrides of the generic report base class.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using EVMETOR.ESHOP5.Domain.Vip.Contract;
using EVMETOR.ESHOP5.Domain.Vip.Implement;
using EVMETOR.ESHOP5.Domain.Pur.Contract;
using EVMETOR.ESHOP5.Domain.Pur.Implement;
using EVMETOR.ESHOP5.Entity;
using System.Data.SqlClient;

namespace EVMETOR.ESHOP5.Application.Pur
{
    public partial class RptVipFenxiaoTichengQueryItemTichengAppService : BaseReportAppService<RptVipFenxiaoTichengQueryItemTichengDTO>
    {

        protected override string GetSumSqlString()
        {
            // deduct_rate is recomputed from the summed columns instead of being summed: totals of
            // sale_amt 200 and deduct_amt 10 give 0.05, and a sale_amt total of zero yields 1
            // instead of a division by zero.
            return "SUM(sale_qty) AS sale_qty, SUM(sale_amt) AS sale_amt,\r\nSUM(deduct_amt) AS deduct_amt,\r\nsum(up_father1_deduct_amt) as up_father1_deduct_amt,\r\nsum(up_father2_deduct_amt) as up_father2_deduct_amt,\r\n(case  when SUM(sale_amt)=0 then 1 else SUM(deduct_amt)/SUM(sale_amt) end) as  deduct_rate";
        }

        protected override string GetDefaultSort()
        {
            return "card_id";
        }



    }
}
