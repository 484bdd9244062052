/*
 * Builds one page of item rows for a combine/split sheet item picker. Items are filtered by an
 * optional text match and, for type "+" or "-", by combine_sta, then fetched a page at a time and
 * ordered by item_no. The page is left-joined to the branch's barcode stock rows. Retail, cost and
 * untaxed cost prices and the unit are then copied onto each row from the price service's list for
 * that branch.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Entity.Code;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace EVMETOR.ESHOP5.Application.Stm
{
    public partial class CSAppService : BaseSheetAppService<CSMasterDTO, CSDetailDTO, CSOrderDTO, t_im_comb_split_master, t_im_comb_split_detail>
    {
        public List<CSDetailDTO> QuerySheetNoList(string type, string tradeType, string branchNo, string query, int? pageIndex, int? pageSize, out int total)
        {
            var result = new List<CSDetailDTO>();

            var whereLambda = new List<Expression<Func<t_bd_item_info, bool>>>();
            // A blank or all-whitespace query adds no text filter; otherwise an item matches when
            // its number, sub-number or name contains the trimmed text.
            if (!string.IsNullOrEmpty(query.Trim()))
            {
                whereLambda.Add(m => m.item_no.Contains(query.Trim())
                                     || m.item_subno.Contains(query.Trim())
                                     || m.item_name.Contains(query.Trim()));
            }
            // Any other type adds no combine_sta filter, so only the text filter applies.
            if ("+".Equals(type))
            {
                whereLambda.Add(m => m.combine_sta == "3");
            }
            else if ("-".Equals(type))
            {
                whereLambda.Add(m => m.combine_sta == "2");
            }

            var item = Repository.Query(whereLambda, m => m.item_no, false, pageIndex, pageSize, out total);

            // A left join keeps items that have no stock row for this branch.
            var list_item = (from i in item
                             join barcode in Repository.t_im_barcode_stock
                                 on new { i.item_no, branch_no = branchNo } equals new { barcode.item_no, barcode.branch_no } into leftB
                             from stock in leftB.DefaultIfEmpty()
                             select new CSDetailDTO
                             {
                                 item_no = i.item_no,
                                 item_name = i.item_name,
                                 item_subno = i.item_subno,
                                 item_size = i.item_size,
                                 stock_type = i.stock_type
                             }).ToList();
            // One price lookup covers every item on the page instead of one call per row.
            var priceLst = _priceSrv.GetItemPriceBase(item.Select(p => p.item_no).ToList(), branchNo, "0");

            list_item.ForEach(p =>
            {
                t_im_itempricenow_local pDTO = priceLst.Find(x => x.item_no == p.item_no);
                // Rows with no price entry keep their default price and unit values.
                if (pDTO != null)
                {
                    p.sale_price = pDTO.retail_price;
                    p.cost_price = pDTO.cost_price;
                    p.nocontax_cost_price = pDTO.nocontax_cost_price;
                    // sale_amount starts equal to the retail price.
                    p.sale_amount = pDTO.retail_price;
                    p.unit = pDTO.unit;
                }
            });
            result.AddRange(list_item);
            return result;
        }
    }
}
