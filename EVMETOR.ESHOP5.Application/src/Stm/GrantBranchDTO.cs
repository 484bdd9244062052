using System.Collections.Generic;

namespace EVMETOR.ESHOP5.Application.Sys
{
    /// <summary>
    /// 操作员可查看单据的门店(门店编号前四位)
    /// </summary>
    public class GrantBranchDTO
    {
        public List<string> grantBraList { get; set; }
    }
}
