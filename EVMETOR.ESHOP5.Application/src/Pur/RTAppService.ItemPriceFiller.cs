/*
 * Copies per-item prices from four lookup lists held on the ItemPriceFiller instance onto an
 * InnerItemInfo, matching list entries to p by item_no. A list is read only when it is non-null
 * and non-empty. If a list is null or empty, the matching field on p keeps its current value. The
 * lists must therefore be filled before FillPrices is called.
 */
using Microsoft.CSharp.RuntimeBinder;
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.Pur.Contract;
using EVMETOR.ESHOP5.Domain.Pur.Implement;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Linq;
using System.Runtime.CompilerServices;

namespace EVMETOR.ESHOP5.Application.Pur
{
    public partial class RTAppService : PurchaseBusinessAppService<RTMasterDTO, RTDetailDTO, RTOrderDTO, RTItemDTO, BaseBarcodeQtyDTO, t_pm_sheet_master, t_pm_sheet_detail>
    {
        private sealed partial class ItemPriceFiller
        {
            public void FillPrices(InnerItemInfo p)
            {
                decimal? price;
                Func<PriceDTON, bool> func4;
                if (this.priceLst != null && (this.priceLst.Count > 0))
                {
                    // First throws InvalidOperationException when no entry has p.item_no, so each
                    // non-empty list must hold an entry for every item passed in. When several
                    // entries match, the earliest one wins; the same holds for the three lookups
                    // below.
                    p.price = new decimal?(this.priceLst.First<PriceDTO>(delegate (PriceDTO s)
                    {
                        return s.item_no == p.item_no;
                    }).price);
                }
                if ((this.salePriceLst != null) && (this.salePriceLst.Count > 0))
                {
                    p.sale_price = new decimal?(this.salePriceLst.First<PriceDTO>(delegate (PriceDTO s)
                    {
                        return s.item_no == p.item_no;
                    }).price);
                }
                if ((this.costPriceList != null) && (this.costPriceList.Count > 0))
                {
                    p.cost_price = new decimal?(this.costPriceList.First<PriceDTO>(delegate (PriceDTO s)
                    {
                        return s.item_no == p.item_no;
                    }).price);
                }
                if ((this.pfPriceLst != null) && (this.pfPriceLst.Count > 0))
                {
                    func4 = delegate (PriceDTON s) {
                        return s.item_no == p.item_no;
                    };
                    // Unlike price, sale_price and cost_price, pf_price is overwritten only when
                    // the matched entry's price has a value. A null price leaves whatever
                    // p.pf_price held before.
                    if ((price = this.pfPriceLst.First<PriceDTON>(func4).price).HasValue)
                    {
                        p.pf_price = price;
                    }
                }
            }
        }
    }
}
