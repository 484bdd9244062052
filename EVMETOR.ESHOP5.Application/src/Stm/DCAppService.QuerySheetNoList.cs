/*
 * Lists sheet numbers for a lookup and narrows item queries for this part of DCAppService.
 * QuerySheetNoList picks the table from the sheet type: im sheet masters for "AP" and pm sheet
 * masters for "PI". It builds a list of filter expressions and passes them to Repository.Query
 * with sheet_no as the sort key and the paging values. Repository.Query fills total, and
 * Convert2SheetNoDTO shapes the rows. CreateBaseWhereExpr builds item filters, and
 * GetValidQueryableItems narrows the item query that the base class hands in.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace EVMETOR.ESHOP5.Application.Stm
{
    public partial class DCAppService
        : EVMETOR.ESHOP5.Application.Core.BaseBusinessAppService<DCMasterDTO, DCDetailDTO, DCOrderDTO, DCItemDTO, EVMETOR.ESHOP5.Application.Core.BaseBarcodeQtyDTO, EVMETOR.ESHOP5.Entity.t_im_sheet_master, EVMETOR.ESHOP5.Entity.t_im_sheet_detail>
    {
        private List<Expression<Func<EVMETOR.ESHOP5.Application.Core.InnerItemInfo, bool>>> CreateBaseWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            //过滤数量是否小于1
            bool filterQty = false;
            // A missing key leaves the stock filter off. A null value converts to false, and a
            // value Convert.ToBoolean cannot parse throws.
            if (dicQueryParams.ContainsKey("stockQtyGreaterThanZero"))
            {
                filterQty = Convert.ToBoolean(dicQueryParams["stockQtyGreaterThanZero"]);
            }

            List<Expression<Func<EVMETOR.ESHOP5.Application.Core.InnerItemInfo, bool>>> dicWhereExprs = new List<Expression<Func<EVMETOR.ESHOP5.Application.Core.InnerItemInfo, bool>>>();


            // ToList runs this item lookup now, while the filters are built. The lambda below then
            // captures a fixed in-memory list of item numbers rather than a deferred query.
            var itemList = Repository.t_bd_item_info.Where(i => i.item_day_clear == "1" && i.stock_type != "P").Select(i => i.item_no).ToList();

            dicWhereExprs.Add(t => itemList.Contains(t.item_no));
            
            if (filterQty)
            {
                // A null stock_qty counts as 0, so items with no stock value are dropped whenever
                // the filter is on.
                dicWhereExprs.Add(t => (t.stock_qty ?? 0) > 0);
            }
            return dicWhereExprs;
        }

        #region 根据单据类型查询单据号

        /// <summary>
        /// 根据单据类型查询单据号
        /// </summary>
        /// <param name="sheetType"></param>
        /// <param name="tradeType"></param>
        /// <param name="query"></param>
        /// <returns></returns>
        public override List<dynamic> QuerySheetNoList(string sheetType, string tradeType, string query, int? pageIndex, int? pageSize, out int total)
        {
            List<dynamic> dtoList = new List<dynamic>();
            IQueryable<EVMETOR.ESHOP5.Entity.t_im_sheet_master> queryList = null;
            IQueryable<EVMETOR.ESHOP5.Entity.t_pm_sheet_master> queryListPm = null;

            switch (sheetType)
            {
                case "AP":        //正常的入库
                    {
                        List<Expression<Func<EVMETOR.ESHOP5.Entity.t_im_sheet_master, bool>>> whereExprs = new List<Expression<Func<EVMETOR.ESHOP5.Entity.t_im_sheet_master, bool>>>();

                        //类型
                        whereExprs.Add(s => s.trans_no == sheetType);

                        //单据号
                        if (!string.IsNullOrEmpty(query.Trim()))
                        {
                            whereExprs.Add(s => (s.sheet_no).Contains(query.Trim()));
                        }

                        //审核和在执行的单据显示
                        whereExprs.Add(s => s.approve_flag == "1" && (s.order_status == "0" || s.order_status == "1" || s.order_status == "3" || s.order_status == null));

                        // All expressions in whereExprs are handed over together, so a row must
                        // pass each one. total receives the count reported by Repository.Query.
                        queryList = Repository.Query(whereExprs, s => s.sheet_no, false, pageIndex, pageSize, out total);

                        dtoList = Convert2SheetNoDTO(queryList);
                        return dtoList;
                    }

                case "PI":          //采购订单入库
                    {
                        List<Expression<Func<EVMETOR.ESHOP5.Entity.t_pm_sheet_master, bool>>> whereExprs = new List<Expression<Func<EVMETOR.ESHOP5.Entity.t_pm_sheet_master, bool>>>();

                        //类型
                        whereExprs.Add(s => s.trans_no == sheetType);

                        //单据号
                        if (!string.IsNullOrEmpty(query.Trim()))
                        {
                            whereExprs.Add(s => (s.sheet_no).Contains(query.Trim()));
                        }

                        //审核和在执行的单据显示
                        whereExprs.Add(s => s.approve_flag == "1" && (s.order_status == "0" || s.order_status == "1" || s.order_status == null));

                        queryListPm = Repository.Query(whereExprs, s => s.sheet_no, false, pageIndex, pageSize, out total);

                        dtoList = Convert2SheetNoDTO(queryListPm);
                        return dtoList;
                    }

                // Unknown sheet types still have to set the out parameter, so they return zero
                // with an empty list.
                default:
                    {
                        total = 0;
                        return dtoList;
                    }
            }

                    
        }
        #endregion

        #region 获取有权限的商品
        /// <summary>
        /// Each Where narrows the previous one. An item is kept only if item_stock is "1",
        /// combine_sta is not "1" and sale_flag is not "2".
        /// </summary>
        protected override IQueryable<EVMETOR.ESHOP5.Application.Core.InnerItemInfo> GetValidQueryableItems(IQueryable<Application.Core.InnerItemInfo> items)
        {
            IQueryable<EVMETOR.ESHOP5.Application.Core.InnerItemInfo> query = items;

            //正常商品才显示
            query = query.Where(e => e.item_stock == "1" && e.combine_sta != "1");

            //促销商品的商品标识不等于2的
            query = query.Where(e => e.sale_flag != "2");

            return query;
        }

        #endregion
    }
}
