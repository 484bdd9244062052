/*
 * Supplies the aggregate column list and the default sort key, card_id, for the detail variant of
 * the item commission report, whose rows are RptVipFenxiaoTichengQueryItemTichengDetailDTO.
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
    public partial class RptVipFenxiaoTichengQueryItemTichengDetailAppService : BaseReportAppService<RptVipFenxiaoTichengQueryItemTichengDetailDTO>
    {

        protected override string GetSumSqlString()
        {
            // Unlike the non-detail report, no deduct_rate total is produced; only quantity, sale
            // amount and the three deduction amount columns are summed.
            return "SUM(sale_qty) AS sale_qty, SUM(sale_amt) AS sale_amt,\r\nsum(up_father1_deduct_amt) as up_father1_deduct_amt,\r\nsum(up_father2_deduct_amt) as up_father2_deduct_amt,\r\nSUM(deduct_amt) AS deduct_amt";
        }

        protected override string GetDefaultSort()
        {
            return "card_id";
        }



    }
}
