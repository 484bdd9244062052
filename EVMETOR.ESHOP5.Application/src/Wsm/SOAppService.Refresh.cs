/*
 * Recomputes the derived quantity and amount fields of sales-sheet scan details, item lines and
 * imported details from their stored quantities, prices and tax rate, overwriting whatever those
 * fields held. Each method counts a missing input as zero, except spec, which counts as one. The
 * three methods share their formulas but differ in which quantities make up total_qty and in
 * whether cost fields are set.
 */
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
        /// 刷扫描明细属性
        /// </summary>
        /// <param name="d"></param>
        protected override void RefreshScanDetailDTO(SODetailDTO d)
        {
            d.large_qty = (d.real_qty ?? 0) / (d.spec ?? 1);
            d.total_qty = (d.real_qty ?? 0);
            // sub_amt must be set before tax_amt and untaxed_income, because both read it. It
            // covers real_qty only, while the sale, original and cost amounts below also include
            // send_qty.
            d.sub_amt = (d.valid_price ?? 0) * (d.real_qty ?? 0);
            d.sale_amt = (d.sale_price ?? 0) * ((d.real_qty ?? 0) + (d.send_qty ?? 0));
            // The price is treated as tax-inclusive: with sub_amt 113 and tax 0.13, tax_amt is 13
            // and untaxed_income below is 100.
            d.tax_amt = (d.sub_amt ?? 0) * (d.tax ?? 0) / (1 + (d.tax ?? 0));
            d.orgi_amt = (d.orgi_price ?? 0) * ((d.real_qty ?? 0) + (d.send_qty ?? 0));
            d.send_amt = (d.valid_price ?? 0) * (d.send_qty ?? 0);
            d.untaxed_income = (d.sub_amt ?? 0) / (1 + (d.tax ?? 0));
            d.cost_amt = (d.cost_price ?? 0) * ((d.real_qty ?? 0) + (d.send_qty ?? 0));
            // Writes zero back to the DTO when cost_price is null.
            d.cost_price = (d.cost_price ?? 0);
        }
        #endregion

        /// <summary>
        /// 刷货品明细属性
        /// </summary>
        /// <param name="d"></param>
        protected override void RefreshItemDTO(SOItemDTO d)
        {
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
            // Unlike the scan and item refresh, total_qty here adds send_qty, and no cost fields
            // are recomputed.
            d.total_qty = (d.real_qty ?? 0) + (d.send_qty ?? 0);
            d.orgi_amt = (d.orgi_price ?? 0) * ((d.real_qty ?? 0) + (d.send_qty ?? 0));
            d.send_amt = (d.send_qty ?? 0) * (d.valid_price ?? 0);
            d.untaxed_income = (d.sub_amt ?? 0) / (1 + (d.tax ?? 0));
        }
    }
}
