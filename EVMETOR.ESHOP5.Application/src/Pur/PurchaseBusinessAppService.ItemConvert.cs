/*
 * Maps an item number to the number of a combined item whose split rows list it as a component,
 * and returns the input unchanged when no such item exists.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.PublicComponent;

namespace EVMETOR.ESHOP5.Application.Pur
{
    /// <summary>
    /// 进销存进货相关业务
    /// </summary>
    /// <typeparam name="TMasterDTO"></typeparam>
    /// <typeparam name="TDetailDTO"></typeparam>
    /// <typeparam name="TOrderDTO"></typeparam>
    /// <typeparam name="TItemDTO"></typeparam>
    /// <typeparam name="TBarcodeDTO"></typeparam>
    /// <typeparam name="TMaster"></typeparam>
    /// <typeparam name="TDetail"></typeparam>
    public abstract partial class PurchaseBusinessAppService<TMasterDTO, TDetailDTO, TOrderDTO, TItemDTO, TBarcodeDTO, TMaster, TDetail> :
        BaseFSBusinessAppService<TMasterDTO, TDetailDTO, TOrderDTO, TItemDTO, TBarcodeDTO, TMaster, TDetail>
        where TMasterDTO : BaseBusinessMasterDTO
        where TDetailDTO : BaseFSBusinessDetailDTO, new()
        where TItemDTO : BaseItemDTO
        where TBarcodeDTO : BaseBarcodeQtyDTO
        where TMaster : BaseBusinessMaster, new()
        where TDetail : BaseBusinessDetail
    {

        /// <summary>
        /// Virtual, so derived purchase services can replace the lookup; the input doubles as the
        /// fallback result.
        /// </summary>
        public virtual string ItemConvert(string itemNo)
        {
            //1、查询商品编码是否为组合编码如果不是直接返回商品编码
            string resultNo = itemNo;
            // Joins items to split rows on the combined item number, keeps items with combine_sta
            // "4" that have a split row naming itemNo, and collects those items' own numbers. For
            // example, a split row linking combined item A to component B makes B map to A.
            List<string> itemList = Repository.t_bd_item_info
                                              .Join(Repository.t_bd_item_combsplit, i => i.item_no, c => c.comb_item_no, (i, c) => new { i, c })
                                              .Where(h => h.i.combine_sta == "4" && h.c.item_no == itemNo).Select(h => h.i.item_no).ToList();
            // When several items match, the query applies no ordering, so which one First() picks
            // is not fixed.
            if (itemList.Any())
            {
                //2、根据组合编码查询组合详情，改为详情中拆分的商品编码(取第一个)
                resultNo = itemList.First();
            }
            return resultNo;
        }

    }
}
