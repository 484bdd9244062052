using System.Linq;
using EVMETOR.ESHOP5.Domain.Bas.Contract;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;

namespace EVMETOR.ESHOP5.Domain.Bas.Implement
{
    /// <summary>
    /// 门店服务(t_bd_branch_info)
    /// </summary>
    public class BranchService : IBranchService
    {
        /// <summary>配送中心的交易类型</summary>
        private static readonly string[] CenterTradeTypes = { "0", "6" };

        public t_bd_branch_info GetBranchInfo(string branchNo)
        {
            using (EvmetorRepository rep = new EvmetorRepository())
            {
                return rep.t_bd_branch_info.AsNoTracking().FirstOrDefault(b => b.branch_no == branchNo);
            }
        }

        public string GetIsSupVisible(string branchNo)
        {
            t_bd_branch_info branch = GetBranchInfo(branchNo);
            return branch == null || string.IsNullOrEmpty(branch.isSupVisible) ? "0" : branch.isSupVisible.Trim();
        }

        public bool IsExisits(string branchNo)
        {
            using (EvmetorRepository rep = new EvmetorRepository())
            {
                return rep.t_bd_branch_info.Any(b => b.branch_no == branchNo);
            }
        }

        public bool IsExisitsCenter(string branchNo)
        {
            using (EvmetorRepository rep = new EvmetorRepository())
            {
                return rep.t_bd_branch_info.Any(b => b.branch_no == branchNo && CenterTradeTypes.Contains(b.trade_type));
            }
        }

        public decimal? GetBranchStock(string itemNo, string branchNo)
        {
            using (EvmetorRepository rep = new EvmetorRepository())
            {
                return rep.t_im_branch_stock.Where(s => s.item_no == itemNo && s.branch_no == branchNo).Sum(s => s.stock_qty);
            }
        }
    }

    /// <summary>
    /// 商品档案服务(t_bd_item_info)
    /// </summary>
    public class ItemInfoService : IItemInfoService
    {
        public t_bd_item_info GetItemInfoById(string itemNo)
        {
            using (EvmetorRepository rep = new EvmetorRepository())
            {
                return rep.t_bd_item_info.AsNoTracking().FirstOrDefault(i => i.item_no == itemNo);
            }
        }

        public bool IsExisits(string itemNo)
        {
            using (EvmetorRepository rep = new EvmetorRepository())
            {
                return rep.t_bd_item_info.Any(i => i.item_no == itemNo);
            }
        }
    }
}
