/*
 * Part of the JO application service that lists sheet numbers for lookup and separates queryable
 * items into valid and invalid ones. QuerySheetNoList picks a master table by sheet type, builds a
 * list of filter expressions and passes them with a sheet-number ordering and paging to
 * Repository.Query, which also reports the total. GetValidQueryableItems narrows an item query by
 * stock, bundle and sale flags. GetInValidQueryableItems applies a matching filter for rejected
 * items and turns them into a grouped message returned through msg.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace EVMETOR.ESHOP5.Application.Stm
{
    public partial class JOAppService : BaseBusinessAppService<JOMasterDTO, JODetailDTO, JOOrderDTO, JOItemDTO, BaseBarcodeQtyDTO,
            t_im_sheet_master, t_im_sheet_detail>
    {
        /// <summary>
        /// 查询单头
        /// </summary>
        /// <param name="sheetType">单头类别</param>
        /// <param name="tradeType">交易类别</param>
        /// <param name="query">查询字符</param>
        /// <param name="pageIndex">页索引</param>
        /// <param name="pageSize">页大小</param>
        public override List<object> QuerySheetNoList(string sheetType, string tradeType, string query, int? pageIndex, int? pageSize, out int total)
        {
            List<object> list = new List<object>();
            // Only "AP" and "PI" are handled; any other sheet type returns an empty list with
            // total set to 0.
            switch (sheetType)
            {
                case "AP"://采购订单
                    List<Expression<Func<t_im_sheet_master, bool>>> exprList = new List<Expression<Func<t_im_sheet_master, bool>>>();
                    // The sheet type string is matched directly against trans_no, so the filter
                    // keeps only masters of that same type.
                    exprList.Add(m => m.trans_no == sheetType);
                    //条件初始化
                    if (!string.IsNullOrEmpty(query.Trim()))
                    {
                        exprList.Add(m => m.sheet_no.Contains(query.Trim()));
                    }
                    // Only approved masters are kept, with order_status "0", "1", "3" or null; the
                    // "PI" branch below leaves out "3".
                    exprList.Add(m => m.approve_flag == "1" && (m.order_status == "0" || m.order_status == "1" || m.order_status == "3" || m.order_status == null));
                    Expression<Func<t_im_sheet_master, string>> orderbyExpression = m => m.sheet_no;
                    IQueryable<t_im_sheet_master> sheets = Repository.Query<t_im_sheet_master, string>(exprList, orderbyExpression, false, pageIndex, pageSize, out total);
                    list = Convert2SheetNoDTO(sheets);
                    break;
                case "PI"://采购入库
                    // Same filter and paging pattern as "AP", but against t_pm_sheet_master, so it
                    // uses its own expression list and ordering.
                    List<Expression<Func<t_pm_sheet_master, bool>>> exprList1 = new List<Expression<Func<t_pm_sheet_master, bool>>>();
                    exprList1.Add(m => m.trans_no == sheetType);
                    //条件初始化
                    if (!string.IsNullOrEmpty(query.Trim()))
                    {
                        exprList1.Add(m => m.sheet_no.Contains(query.Trim()));
                    }
                    exprList1.Add(m => m.approve_flag == "1" && (m.order_status == "0" || m.order_status == "1" || m.order_status == null));
                    Expression<Func<t_pm_sheet_master, string>> orderbyExpression1 = m => m.sheet_no;
                    IQueryable<t_pm_sheet_master> sheets1 = Repository.Query<t_pm_sheet_master, string>(exprList1, orderbyExpression1, false, pageIndex, pageSize, out total);
                    list = Convert2SheetNoDTO(sheets1);
                    break;
                default:
                    total = 0;
                    break;
            }
            return list;
        }

        /// <summary>
        /// 获取有效查询商品
        /// </summary>
        protected override IQueryable<InnerItemInfo> GetValidQueryableItems(IQueryable<InnerItemInfo> items)
        {
            var validItems = items;
            // An item is valid only when item_stock is "1", combine_sta is not "1" and sale_flag
            // is not "2".
            validItems = validItems.Where(e => e.item_stock == "1" && e.combine_sta != "1");
            validItems = validItems.Where(e => e.sale_flag != "2");

            return validItems;
        }

        /// <summary>
        /// 获取无效查询商品
        /// </summary>
        protected override bool GetInValidQueryableItems(IQueryable<InnerItemInfo> items, ref string msg)
        {
            var invalidItems = items;
            // && binds tighter than ||, so this reads (item_stock != "1" && combine_sta != "1") ||
            // sale_flag == "2". A bundle item with sale_flag other than "2" matches neither this
            // filter nor the valid one.
            invalidItems = invalidItems.Where(e => e.item_stock != "1" && e.combine_sta != "1" || e.sale_flag == "2");
            List<InnerItemInfo> innerItems = invalidItems.ToList();
            // With no invalid items, msg is cleared and true is returned at once.
            if (innerItems.Count <= 0)
            {
                msg = string.Empty;
                return true;
            }
            string itemNoExistErrorMessage = string.Empty;
            string itemStockErrorMessage = string.Empty;
            string timeIntervalErrorMessage = string.Empty;
            string saleErrorMessage = string.Empty;
            string limitErrorMessage = string.Empty;
            msg = "";
            foreach (var item in innerItems)
            {
                // The stock check comes first, so an item that matches both rules is listed only
                // in the stock group.
                if (item.item_stock != "1" && item.combine_sta != "1")
                {
                    if (string.IsNullOrWhiteSpace(itemStockErrorMessage))
                    {
                        itemStockErrorMessage = "<br>不管理库存并且非捆绑商品：";
                    }

                    // Each item number is followed by a comma, and the last comma is removed when
                    // the message is assembled.
                    itemStockErrorMessage += $"{item.item_no},";
                }
                else if (item.sale_flag == "2")
                {
                    if (string.IsNullOrWhiteSpace(limitErrorMessage))
                    {
                        limitErrorMessage = "<br>已淘汰：";
                    }

                    limitErrorMessage += $"{item.item_no},";
                }
            }
            if (!string.IsNullOrWhiteSpace(itemNoExistErrorMessage))
            {
                itemNoExistErrorMessage = itemNoExistErrorMessage.Substring(0, itemNoExistErrorMessage.Length - 1);
                msg += $"{itemNoExistErrorMessage}。";
            }
            // Example: items A and B in the stock group give "<br>不管理库存并且非捆绑商品：A,B。". Groups are
            // appended in a fixed order, so the stock group comes before the obsolete group.
            if (!string.IsNullOrWhiteSpace(itemStockErrorMessage))
            {
                itemStockErrorMessage = itemStockErrorMessage.Substring(0, itemStockErrorMessage.Length - 1);
                msg += $"{itemStockErrorMessage}。";
            }
            if (!string.IsNullOrWhiteSpace(timeIntervalErrorMessage))
            {
                timeIntervalErrorMessage = timeIntervalErrorMessage.Substring(0, timeIntervalErrorMessage.Length - 1);
                msg += $"{timeIntervalErrorMessage}。";
            }
            if (!string.IsNullOrWhiteSpace(saleErrorMessage))
            {
                saleErrorMessage = saleErrorMessage.Substring(0, saleErrorMessage.Length - 1);
                msg += $"{saleErrorMessage}。";
            }
            if (!string.IsNullOrWhiteSpace(limitErrorMessage))
            {
                limitErrorMessage = limitErrorMessage.Substring(0, limitErrorMessage.Length - 1);
                msg += $"{limitErrorMessage}。";
            }

            // Returns true in both paths. Only the text left in msg shows whether any invalid
            // items were found.
            return true;
        }
    }
}
