using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using Newtonsoft.Json.Linq;

namespace EVMETOR.ESHOP5.Domain.Common.Implement
{
    /// <summary>
    /// 采购单的商品目录与商品参考信息
    /// </summary>
    public class POItemService : IItemService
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
    
        public List<JObject> GetItems(string type, string id, Dictionary<string, object> queryParams, string operId, string itemNo,
            int? pageIndex, int? pageSize, ref int total)
        {
            using (EvmetorRepository rep = new EvmetorRepository())
            {
                IQueryable<t_bd_item_info> query = rep.t_bd_item_info.AsNoTracking();
                string key = (id ?? string.Empty).Trim();
                if (key.Length > 0)
                {
                    switch (type)
                    {
                        case "cls":
                            query = query.Where(i => i.item_clsno.StartsWith(key));
                            break;
                        case "brand":
                            query = query.Where(i => i.item_brand == key);
                            break;
                        case "sup":
                            query = query.Where(i => i.main_supcust == key);
                            break;
                    }
                }
                string no = (itemNo ?? string.Empty).Trim();
                if (no.Length > 0)
                {
                    query = query.Where(i => i.item_no.Contains(no) || i.item_subno.Contains(no) || i.item_name.Contains(no));
                }
                total = query.Count();
                query = query.OrderBy(i => i.item_no);
                if (pageIndex.HasValue && pageSize.HasValue && pageSize.Value > 0)
                {
                    query = query.Skip(System.Math.Max(pageIndex.Value - 1, 0) * pageSize.Value).Take(pageSize.Value);
                }
                return query.ToList().Select(i => JObject.FromObject(new
                {
                    i.item_no, i.item_subno, i.item_name, i.item_clsno, i.item_brand, i.unit_no, i.item_size,
                    i.main_supcust, i.price, i.sale_price
                })).ToList();
            }
        }
    }
}
