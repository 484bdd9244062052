using System.Collections.Generic;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.DCM
{
    /// <summary>
    /// 补货跟踪报表的门店选择：与补货跟踪状态报表相同的门店范围
    /// </summary>
    public partial class RptReplenishTraceAppService
    {
        public List<BranchDTO> QueryBranchById(string id, string loginTradeType, string tradeType, string filterTradeType, string clsNo,
            string branchNo, bool isArea, string areaNo, string currentOperId, string chainStoreType = "0")
        {
            return new RptReplenishTraceStateAppService().QueryBranchById(id, loginTradeType, tradeType, filterTradeType, clsNo,
                branchNo, isArea, areaNo, currentOperId, chainStoreType);
        }

        public List<BranchDTO> QueryBranches(string loginBranchNo, string loginTradeType, bool isArea, string areaNo, string clsNo,
            string contrainTradeTypes, string filterTradeTypes, string query, int? pageIndex, int? pageSize, out int total,
            string currentOperId, string chainStoreType = "0")
        {
            return new RptReplenishTraceStateAppService().QueryBranches(loginBranchNo, loginTradeType, isArea, areaNo, clsNo,
                contrainTradeTypes, filterTradeTypes, query, pageIndex, pageSize, out total, currentOperId, chainStoreType);
        }
    }
}
