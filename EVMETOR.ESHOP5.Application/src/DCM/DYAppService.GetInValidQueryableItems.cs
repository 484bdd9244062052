/*
 * Builds a message listing items in the given query that carry sale_flag "2" or "3" or are
 * components of combination items whose combine_sta is "4". The component item numbers are loaded
 * first, then matched against the DistinctInnerItemInfo entries, and the matches are read once
 * into memory. Matches are grouped into labelled, comma-separated lists joined into msg. Every
 * path returns true, so callers see matches only through msg.
 */
using System;
using System.Linq;
using System.Data.Entity;
using System.Data.Common;
using System.Linq.Expressions;

using EVMETOR.ESHOP5.Application.Core;

using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Common;
using EVMETOR.Common;

namespace EVMETOR.ESHOP5.Application.DCM
{
	public partial class DYAppService : BaseFSBusinessAppService<DYMasterDTO, DYDetailDTO, DYOrderDTO, DYItemDTO, BaseBarcodeQtyDTO, t_pm_sheet_master, t_pm_sheet_detail>
	{

        protected override bool GetInValidQueryableItems(IQueryable<InnerItemInfo> items, ref string msg)
        {
            // Entries of any other InnerItemInfo type are dropped and never reported.
            var szItems = items.Where(e=> e is DistinctInnerItemInfo).Select(e => e as DistinctInnerItemInfo);

            // Joins on item_no = comb_item_no and keeps the component item_no of each qualifying
            // combination; ToList runs the query now, so the Contains below compares against an
            // in-memory list.
            var itemList = Repository.t_bd_item_info.Join(Repository.t_bd_item_combsplit,
                i => i.item_no, c => c.comb_item_no, (i, c) => new
                { i = i, c = c })
                .Where(pair => pair.i.combine_sta == "4")
                .Select(pair => pair.c.item_no).ToList();

            var checkSaleItems = szItems.Where(e => e.sale_flag == "2" || e.sale_flag == "3" || itemList.Contains(e.item_no));

            var specItems = checkSaleItems.ToList();//不要在循环里操作表格
            if(specItems.Count <= 0)
            {
                msg = string.Empty;
                return true;
            }
            string msg1 = string.Empty;
            string msg2 = string.Empty;
            string msg3 = string.Empty;
            string msg4 = string.Empty;
            msg = String.Empty;
            foreach (var item in specItems)
            {
                // The checks run in order, so an item with flag "2" that is also a component is
                // listed only under the flag "2" label.
                if (item.sale_flag == "2")
                {
                    if (String.IsNullOrWhiteSpace(msg4))
                    {
                        msg4 = "<br>已淘汰：";
                    }
                    // Each number is followed by a comma; for flag "3" items A and B this builds
                    // "<br>已停购：A,B,".
                    msg4 += String.Format("{0},", item.item_no);

                }
                else if (item.sale_flag == "3")
                {
                    if (String.IsNullOrWhiteSpace(msg3))
                    { 
                        msg3 = "<br>已停购：";
                    }
                    msg3 += String.Format("{0},", item.item_no);
                }
                else
                {
                    if (String.IsNullOrWhiteSpace(msg2))
                    {
                        msg2 = "<br>自动转换的成分商品：";
                    }
                    msg2 += String.Format("{0},", item.item_no);
                }
            }
            if (!String.IsNullOrWhiteSpace(msg1))
            {
                msg1 = msg1.Substring(0, msg1.Length - 1);
                msg += msg1 + "。";
            }
            if (!String.IsNullOrWhiteSpace(msg2))
            {
                // Drops the trailing comma and ends the group with "。". Groups appear in a fixed
                // order, whatever the input order.
                msg2 = msg2.Substring(0, msg2.Length - 1);
                msg += msg2 + "。";
            }
            if (!String.IsNullOrWhiteSpace(msg3))
            {
                msg3 = msg3.Substring(0, msg3.Length - 1);
                msg += msg3 + "。";
            }
            if (!String.IsNullOrWhiteSpace(msg4))
            {
                msg4 = msg4.Substring(0, msg4.Length - 1);
                msg += msg4 + "。";
            }
            return true;
        }
    }
}
