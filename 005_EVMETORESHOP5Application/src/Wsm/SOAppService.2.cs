using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    public partial class SOAppService : BaseFSBusinessAppService<SOMasterDTO, SODetailDTO, SOOrderDTO, SOItemDTO, BaseBarcodeQtyDTO, t_wm_sheet_master, t_wm_sheet_detail>
    {
        #region 扫描表头

        /// <summary>
        /// Scan rows use the same base filter as imported rows.
        /// </summary>
        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateScanWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            return CreateBaseWhereExpr(dicQueryParams);
        }

        /// <summary>
        /// A positive fixed amount with bFreshItem overrides sub_amt. decFreshAmt &gt; 0 is false
        /// for null, so a null amount always takes the else path.
        /// </summary>
        protected override void FreshDeatil(SODetailDTO d, bool bFreshItem = false, decimal? decFreshAmt = null, bool bFreshWgt = false)
        {
            d.sub_amt = (d.valid_price ?? 0) * (d.real_qty ?? 0);
            if (bFreshItem && decFreshAmt > 0 && decFreshAmt != null)
            {
                d.sub_amt = decFreshAmt;
                // With bFreshWgt the quantity is kept and the price derived from the amount, e.g.
                // 30 over 2 units gives price 15. Otherwise the price is kept and the quantity
                // derived. A zero divisor yields 0 instead of throwing.
                if (bFreshWgt)
                {
                    d.valid_price = d.real_qty == 0 ? 0 : d.sub_amt / d.real_qty;
                }
                else
                {
                    d.real_qty = d.valid_price == 0 ? 0 : d.sub_amt / d.valid_price;
                }
            }
            else
            {
                d.sub_amt = d.real_qty * d.valid_price;
            }

        }

        /// <summary>
        /// Same rules as FreshDeatil, applied to item rows.
        /// </summary>
        protected override void FreshItem(SOItemDTO d, bool bFreshItem = false, decimal? decFreshAmt = null, bool bFreshWgt = false)
        {

            d.sub_amt = (d.valid_price ?? 0) * (d.real_qty ?? 0);
            if (bFreshItem && decFreshAmt > 0 && decFreshAmt != null)
            {
                d.sub_amt = decFreshAmt;
                if (bFreshWgt)
                {
                    d.valid_price = d.real_qty == 0 ? 0 : d.sub_amt / d.real_qty;
                }
                else
                {
                    d.real_qty = d.valid_price == 0 ? 0 : d.sub_amt / d.valid_price;
                }
            }
            else
            {
                d.sub_amt = d.real_qty * d.valid_price;
            }
        }

        /// <summary>
        /// 刷扫描明细属性
        /// </summary>
        /// <param name="d"></param>
        protected override void RefreshScanDetailDTO(SODetailDTO d)
        {
            // A null spec counts as 1, but a spec of 0 throws DivideByZeroException.
            d.large_qty = (d.real_qty ?? 0) / (d.spec ?? 1);
            d.total_qty = (d.real_qty ?? 0);
            d.sub_amt = (d.valid_price ?? 0) * (d.real_qty ?? 0);
            // Sale, original and cost amounts include the gift units (send_qty), while sub_amt
            // covers real_qty only.
            d.sale_amt = (d.sale_price ?? 0) * ((d.real_qty ?? 0) + (d.send_qty ?? 0));
            // Prices are tax-inclusive. With sub_amt 113 and tax 0.13, tax_amt is 13 and
            // untaxed_income is 100.
            d.tax_amt = (d.sub_amt ?? 0) * (d.tax ?? 0) / (1 + (d.tax ?? 0));
            d.orgi_amt = (d.orgi_price ?? 0) * ((d.real_qty ?? 0) + (d.send_qty ?? 0));
            d.send_amt = (d.valid_price ?? 0) * (d.send_qty ?? 0);
            d.untaxed_income = (d.sub_amt ?? 0) / (1 + (d.tax ?? 0));
            d.cost_amt = (d.cost_price ?? 0) * ((d.real_qty ?? 0) + (d.send_qty ?? 0));
            d.cost_price = (d.cost_price ?? 0);
        }
        #endregion

        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateImportDataWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            return CreateBaseWhereExpr(dicQueryParams);
        }

        /// <summary>
        /// 刷货品明细属性
        /// </summary>
        /// <param name="d"></param>
        protected override void RefreshItemDTO(SOItemDTO d)
        {
            // Same formulas as RefreshScanDetailDTO, applied to item rows.
            d.large_qty = (d.real_qty ?? 0) / (d.spec ?? 1);
            d.total_qty = (d.real_qty ?? 0);
            d.sub_amt = (d.valid_price ?? 0) * (d.real_qty ?? 0);
            d.sale_amt = (d.sale_price ?? 0) * ((d.real_qty ?? 0) + (d.send_qty ?? 0));
            d.tax_amt = (d.sub_amt ?? 0) * (d.tax ?? 0) / (1 + (d.tax ?? 0));
            d.orgi_amt = (d.orgi_price ?? 0) * ((d.real_qty ?? 0) + (d.send_qty ?? 0));
            d.send_amt = (d.valid_price ?? 0) * (d.send_qty ?? 0);
            d.untaxed_income = (d.sub_amt ?? 0) / (1 + (d.tax ?? 0));
            d.cost_amt = (d.cost_price ?? 0) * ((d.real_qty ?? 0) + (d.send_qty ?? 0));
            d.cost_price = (d.cost_price ?? 0);
        }

        protected override void RefreshImportDetailDTO(SODetailDTO d)
        {
            d.large_qty = (d.real_qty ?? 0) / (d.spec ?? 1);
            d.sub_amt = (d.valid_price ?? 0) * (d.real_qty ?? 0);
            d.sale_amt = (d.sale_price ?? 0) * ((d.real_qty ?? 0) + (d.send_qty ?? 0));
            d.tax_amt = (d.sub_amt ?? 0) * (d.tax ?? 0) / (1 + (d.tax ?? 0));
            d.total_qty = (d.real_qty ?? 0) * (d.send_qty ?? 0);
            d.orgi_amt = (d.orgi_price ?? 0) * ((d.real_qty ?? 0) + (d.send_qty ?? 0));
            d.send_amt = (d.send_qty ?? 0) * (d.valid_price ?? 0);
            d.untaxed_income = (d.sub_amt ?? 0) / (1 + (d.tax ?? 0));
        }
    }
}
