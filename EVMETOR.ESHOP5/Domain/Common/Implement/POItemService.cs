using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;

namespace EVMETOR.ESHOP5.Domain.Common.Implement
{
    /// <summary>
    /// 单据商品的参考信息
    /// </summary>
    public class POItemService
    {
        private readonly IPriceService _priceSrv = new PriceService();

        /// <summary>
        /// 商品在门店的参考进价、售价与库存；withOtherStore 为 true 时附带各门店库存
        /// </summary>
        public ReferenceInfoDTO GetItemStockPrice(string itemNo, string branchNo, bool withOtherStore = false)
        {
            ReferenceInfoDTO dto = new ReferenceInfoDTO { item_no = itemNo, isOtherStore = withOtherStore };
            using (EvmetorRepository rep = new EvmetorRepository())
            {
                t_bd_item_info item = rep.t_bd_item_info.AsNoTracking().FirstOrDefault(i => i.item_no == itemNo);
                if (item != null)
                {
                    dto.item_subno = item.item_subno;
                    dto.item_name = item.item_name;
                    dto.main_supcust = item.main_supcust;
                }
                List<t_im_branch_stock> stocks = withOtherStore
                    ? rep.t_im_branch_stock.AsNoTracking().Where(s => s.item_no == itemNo).ToList()
                    : rep.t_im_branch_stock.AsNoTracking().Where(s => s.item_no == itemNo && s.branch_no == branchNo).ToList();
                dto.stock_qty = stocks.Where(s => s.branch_no == branchNo).Sum(s => s.stock_qty);
                if (withOtherStore)
                {
                    dto.StoreStock = stocks.Where(s => s.branch_no != branchNo).ToList();
                    dto.other_stock = dto.StoreStock.Sum(s => s.stock_qty);
                }
            }
            List<string> itemNos = new List<string> { itemNo };
            PriceDTO inPrice = _priceSrv.GetItemPriceBase(itemNos, branchNo, "0").FirstOrDefault();
            PriceDTO salePrice = _priceSrv.GetItemPriceBase(itemNos, branchNo, "2").FirstOrDefault();
            dto.price = inPrice == null ? null : inPrice.price;
            dto.sale_price = salePrice == null ? null : salePrice.price;
            return dto;
        }
    }
}
