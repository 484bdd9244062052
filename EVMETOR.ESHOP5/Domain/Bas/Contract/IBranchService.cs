using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Domain.Bas.Contract
{
    /// <summary>
    /// 门店服务(t_bd_branch_info)
    /// </summary>
    public interface IBranchService
    {
        /// <summary>按门店号取门店，不存在时返回 null</summary>
        t_bd_branch_info GetBranchInfo(string branchNo);
        /// <summary>门店是否可见供应商信息("1" 可见)，门店不存在时为 "0"</summary>
        string GetIsSupVisible(string branchNo);
        /// <summary>门店是否存在</summary>
        bool IsExisits(string branchNo);
        /// <summary>门店是否为配送中心(交易类型 "0" 或 "6")</summary>
        bool IsExisitsCenter(string branchNo);
        /// <summary>商品在门店(仓库)的库存数量，无库存记录时为 null</summary>
        decimal? GetBranchStock(string itemNo, string branchNo);
    }

    /// <summary>
    /// 商品档案服务(t_bd_item_info)
    /// </summary>
    public interface IItemInfoService
    {
        /// <summary>按商品编码取商品，不存在时返回 null</summary>
        t_bd_item_info GetItemInfoById(string itemNo);
        /// <summary>商品是否存在</summary>
        bool IsExisits(string itemNo);
    }
}
