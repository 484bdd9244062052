using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// 门店滞销分析：与仓库滞销分析同一查询，机构取仓库(trade_type 5)以外的门店
    /// </summary>
    public class RptBadsaleItemAppService : RptBadSaleItemWhAppService
    {
        protected override string GetSqlString(Dictionary<string, JToken> conditions,
            string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            return base.GetSqlString(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo)
                .Replace("WHERE trade_type = '5'", "WHERE trade_type <> '5'");
        }
    }
}
