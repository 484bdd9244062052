/*
 * Builds item-picker lists for a TV show item set. It selects items by category-code prefix, brand
 * or main supplier, then applies a shared keyword filter and a sale_flag filter, removes duplicate
 * rows, and sorts and pages the result. LoadSelectItems drives the flow. type picks one of the
 * three GetItemsBy* methods, each of which starts from GetItemsByBaseWhere, and the composed
 * IQueryable runs only in Convert2ItemDTO and the final Count. When dicQueryParams holds a "sort"
 * key, sorting and paging happen in memory after every distinct match is loaded. The file also
 * maps show-set rows to list and detail DTOs, lists open branches, and inserts or updates a system
 * setting with raw SQL.
 */
using EVMETOR.ESHOP5.Application;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using EVMETOR.ESHOP5.PublicComponent;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Text;

namespace EVMETOR.ESHOP5.Application
{
    public partial class ItemTVShowSetAppService : BaseInfoAppService<ItemShowListDTO, ItemShowDTO, t_bd_tv_show_item>
    {

        /// <summary>
        /// Left-joins each show item to t_bd_item_info on item_no by using GroupJoin followed by
        /// SelectMany over DefaultIfEmpty. A show item with no item info row still yields one list
        /// row. A show item whose item_no matches several info rows yields one row per match.
        /// </summary>
        protected override IQueryable<ItemShowListDTO> CreateBaseEntityDTO(IQueryable<t_bd_tv_show_item> entities)
        {
            return entities.GroupJoin(Repository.t_bd_item_info,
                i => i.item_no, b => b.item_no, (i, tempa) => new
                {
                    i,
                    tempa
                })
                .SelectMany(T => T.tempa.DefaultIfEmpty(),
          (a, item) => new ItemShowListDTO
          {

              group_id= a.i.group_id,
              item_no = a.i.item_no,
              item_name=item.item_name

          })
                ;
        }

        /// <summary>
        /// The detail projection fills only item_no, so every other ItemShowDTO member keeps its
        /// default value.
        /// </summary>
        protected override IQueryable<ItemShowDTO> CreateBaseDetailEntityDTO(IQueryable<t_bd_tv_show_item> entities)
        {
            return entities
                .Select
                (i =>
                new ItemShowDTO
                {
                    item_no = i.item_no,

                });
        }

        protected override Expression<Func<ItemShowListDTO, object>> CreateDefaultOrderByExpression()
        {
            // List DTOs are ordered by item_no when no other ordering is given.
            return t => t.item_no;
        }

        private List<Expression<Func<t_bd_tv_show_item, object>>> GetDetailUpdateProperties()
        {
            // Holds a single property expression, item_no.
            return new List<Expression<Func<t_bd_tv_show_item,object>>>() {
                e=>e.item_no
            };
        }



        /// <summary>
        /// 查询
        /// </summary>
        /// <param name="type">类型</param>
        /// <param name="id">查询Id</param>
        /// <param name="stockNo">库存编号</param>
        /// <param name="dicQueryParams">查询参数</param>
        /// <param name="currentOperId">操作人</param>
        /// <param name="currentBranchNo"></param>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <param name="total">总数</param>
        /// <returns></returns>
        public List<ItemTVBaseDTO> LoadSelectItems(string type, string id, string stockNo,
            Dictionary<string, object> dicQueryParams, string currentOperId, string currentBranchNo,
            int? pageIndex, int? pageSize, out int total)
        {
            // If no row survives the filters, the caller gets this empty list and total stays 0.
            List<ItemTVBaseDTO> dataObj = new List<ItemTVBaseDTO>();
            total = 0;

            IQueryable<InnerItemInfo> items = null;

            // Only "cls", "brand" and "supply" assign items. In each case id is matched against a
            // different item column.
            switch (type)
            {
                case "cls":
                    items = GetItemsByClsNo(id, stockNo, dicQueryParams, currentOperId, currentBranchNo);
                    break;

                case "brand":
                    items = GetItemsByBrandNo(id, stockNo, dicQueryParams, currentOperId, currentBranchNo);
                    break;

                case "supply":
                    items = GetItemsBySupplyNo(id, stockNo, dicQueryParams, currentOperId, currentBranchNo);
                    break;
            }

            // Without paging, the result is capped by the system setting pop_pagesize_set, which
            // defaults to "200". A value of zero or less means no cap.
            if (pageIndex == null || pageSize == null)
            {
                string pageSizeSetVal = base._sysSetSrv.GetSystemValByVarId("pop_pagesize_set", "200");
                if (Convert.ToInt32(pageSizeSetVal) > 0)
                {
                    // The cap is applied before de-duplication. For example, with a setting of
                    // "50", the first 50 raw rows by item_no are taken, and Distinct can then
                    // leave fewer than 50 rows.
                    items = items.OrderBy(p => p.item_no).Take(Convert.ToInt32(pageSizeSetVal));
                }
            }

            //对重复的商品进行处理，聚合（由于返回的集合中的数据可能会重复，所以去重，不然会造成分页时对应的数据和查询条件的数相同但是数据不同的情况）
            IQueryable<DistinctInnerItemInfo> distItems = DistinctQueryableItems(items);

            // distItems itself stays unpaged, so the later Count covers every distinct match and
            // not just one page.
            IQueryable<DistinctInnerItemInfo> distItemsDalTmp1 = distItems;

            //分页
            if (pageIndex != null && pageSize != null)
            {
                // With no sort key, paging runs in the database. pageIndex is 1-based: pageIndex 3
                // with pageSize 20 skips 40 rows and takes 20.
                if (!dicQueryParams.ContainsKey("sort"))
                {
                    distItemsDalTmp1 = distItems.OrderBy(i => i.item_no).Skip(pageSize.Value * (pageIndex.Value - 1)).Take(pageSize.Value);
                }
                else
                {
                    // With a sort key, the query is only ordered here and is loaded whole. The
                    // requested sort works on the converted DTOs, so paging must wait until after
                    // that in-memory sort.
                    distItemsDalTmp1 = distItems.OrderBy(i => i.item_no);
                }
            }

            //获得dal层的数据
            List<ItemTVBaseDTO> distItemsDalResults = Convert2ItemDTO(distItemsDalTmp1);

            //根据传递的参数进行排序
            if (dicQueryParams.ContainsKey("sort"))
            {
                Func<ItemTVBaseDTO, object> keySelector = null;

                #region 排序逻辑

                // A null "sort" value becomes "", which leaves keySelector unset. The "order"
                // value is read through dynamic ToObject<string>(), so it must be an object
                // offering that method, such as a JSON token. Only "asc" gives ascending order;
                // any other value, null included, sorts descending.
                string sort_key = dicQueryParams["sort"] != null ? Convert.ToString(dicQueryParams["sort"]) : "";
                bool sort_type = (dicQueryParams["order"] != null ? ((dynamic)dicQueryParams["order"]).ToObject<string>() : "") == "asc";

                if (!string.IsNullOrEmpty(sort_key))
                {
                    // Column names outside this list fall back to item_no.
                    switch (sort_key)
                    {
                        case "item_no":
                            keySelector = e => e.item_no;
                            break;
                        case "item_subno":
                            keySelector = e => e.item_subno;
                            break;
                        case "item_name":
                            keySelector = e => e.item_name;
                            break;
                        case "unit_no":
                            keySelector = e => e.unit_no;
                            break;
                        case "item_size":
                            keySelector = e => e.item_size;
                            break;
                        case "item_rem":
                            keySelector = e => e.item_rem;
                            break;
                        case "price":
                            keySelector = e => e.price;
                            break;
                        case "stock_qty":
                            keySelector = e => e.stock_qty;
                            break;
                        default:
                            keySelector = e => e.item_no;
                            break;
                    }
                }

                if (sort_type)
                {
                    // This sort runs in memory over the full distinct result list.
                    distItemsDalResults = distItemsDalResults.OrderBy(keySelector).ToList();
                }
                else
                {
                    distItemsDalResults = distItemsDalResults.OrderByDescending(keySelector).ToList();
                }
                #endregion

                if (pageIndex != null && pageSize != null)
                {
                    // Paging uses the same formula as the database branch. For example, 55 sorted
                    // rows with pageSize 20 and pageIndex 3 leave the last 15.
                    distItemsDalResults = distItemsDalResults.Skip(pageSize.Value * (pageIndex.Value - 1)).Take(pageSize.Value).ToList();
                }
            }
            //获取总数
            if (distItemsDalResults != null && distItemsDalResults.Count > 0)
            {
                // When paging is used, total counts all matching distinct rows, not only this page.
                total = (pageIndex != null && pageSize != null) ? distItems.Count() : distItemsDalResults.Count;
                // total is assigned only inside this block. A page past the last one therefore
                // returns an empty list with total 0, even though matching rows exist.
                dataObj.AddRange(distItemsDalResults);
            }

            return dataObj;
        }

        /// <summary>
        /// 通过类别查询满足条件的商品
        /// </summary>
        /// <param name="id"></param>
        /// <param name="stockNo">库存编号</param>
        /// <param name="dicQueryParams">查询参数</param>
        /// <param name="curOperId">操作人</param>
        /// <param name="curBranchNo">操作人所属门店</param>
        /// <returns></returns>

        protected IQueryable<InnerItemInfo> GetItemsByClsNo(string id, string stockNo,
            Dictionary<string, object> dicQueryParams, string curOperId, string curBranchNo)
        {
            IQueryable<InnerItemInfo> items;

            // Category selection is a prefix match on item_clsno.
            items = GetItemsByBaseWhere(stockNo, dicQueryParams, curOperId, curBranchNo);
            //根据id筛选查询出存在的商品集合
            if (!string.IsNullOrEmpty(id.Trim()))
            {
                // The trimmed id is compared with the same number of leading characters of
                // item_clsno. For example, id "01" matches category codes "0101" and "0102" but
                // not "1001".
                items = items.Where(i => i.item_clsno.Substring(0, id.Trim().Length) == id.Trim());
            }

            return items;
        }
        /// <summary>
        /// 通过品牌查询满足条件的商品
        /// </summary>
        /// <param name="id"></param>
        /// <param name="stockNo">库存编号</param>
        /// <param name="dicQueryParams">查询参数</param>
        /// <param name="curOperId">操作人</param>
        /// <param name="curBranchNo">操作人所属门店</param>
        /// <returns></returns>

        protected IQueryable<InnerItemInfo> GetItemsByBrandNo(string id, string stockNo,
            Dictionary<string, object> dicQueryParams, string curOperId, string curBranchNo)
        {

            IQueryable<InnerItemInfo> items;

            // A blank or whitespace-only id leaves the base query unfiltered by brand.
            items = GetItemsByBaseWhere(stockNo, dicQueryParams, curOperId, curBranchNo);
            //根据id筛选查询出存在的商品集合
            if (!string.IsNullOrEmpty(id.Trim()))
            {
                //判断数据库数据是否前面6位都是同个品牌的数据
                string brand_one_level_6bit = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");

                // When brand_one_level_6bit is "1", the brand must equal id exactly. Any other
                // value makes id a prefix of item_brand.
                if ("1".Equals(brand_one_level_6bit))
                {
                    items = items.Where(i => i.item_brand == id);
                }
                else
                {
                    // Here id is used untrimmed, although the emptiness check above trims it. With
                    // id "12", brands "12" and "1205" match.
                    items = items.Where(i => i.item_brand.Substring(0, id.Length) == id);
                }
            }

            return items;
        }
        /// <summary>
        /// 通过供应商查询满足条件的商品
        /// </summary>
        /// <param name="id"></param>
        /// <param name="stockNo">库存编号</param>
        /// <param name="dicQueryParams">查询参数</param>
        /// <param name="curOperId">操作人</param>
        /// <param name="curBranchNo">操作人所属门店</param>
        /// <returns></returns>
        protected IQueryable<InnerItemInfo> GetItemsBySupplyNo(string id, string stockNo,
            Dictionary<string, object> dicQueryParams, string curOperId, string curBranchNo)
        {
            IQueryable<InnerItemInfo> items;

            items = GetItemsByBaseWhere(stockNo, dicQueryParams, curOperId, curBranchNo);
            //根据id筛选查询出存在的商品集合
            if (!string.IsNullOrEmpty(id.Trim()))
            {
                // Supplier selection requires main_supcust to equal the untrimmed id exactly, with
                // no prefix matching.
                items = items.Where(i => i.main_supcust == id);
            }

            return items;
        }
        /// <summary>
        /// 通过传递参数查询满足条件的商品列表
        /// </summary>
        /// <param name="stockNo"></param>
        /// <param name="dicQueryParams">查询参数</param>
        /// <param name="curOperId"></param>
        /// <param name="curBranchNo"></param>
        /// <returns></returns>
        private IQueryable<InnerItemInfo> GetItemsByBaseWhere(string stockNo,
          Dictionary<string, object> dicQueryParams, string curOperId, string curBranchNo)
        {
            // Missing keys become "", because the empty-string default goes through
            // Convert.ToString.
            string itemNo = Convert.ToString(dicQueryParams.ContainsKey("itemNo") ? dicQueryParams["itemNo"] : "");
            string filterItemNoType = Convert.ToString(dicQueryParams.ContainsKey("filterItemNoType") ? dicQueryParams["filterItemNoType"] : "");
            string requirePlace = Convert.ToString(dicQueryParams.ContainsKey("requirePlace") ? dicQueryParams["requirePlace"] : "");

            IQueryable<InnerItemInfo> items;

            // Any non-empty requirePlace switches to the place-aware item source. That path is
            // called without exactMatch, so it also uses substring matching.
            if (string.IsNullOrEmpty(requirePlace))
            {
                items = GetLikeQueryableItemsWithItemNameQuery(stockNo, curOperId, itemNo);
            }
            else
            {
                items = GetLikeQueryableItemsWithItemNameAndPlaceQuery(stockNo, curOperId, itemNo);
            }

            if (!string.IsNullOrEmpty(filterItemNoType))
            {
                // This excludes each item whose combine_sta occurs inside filterItemNoType. For
                // example, "12" excludes combine_sta values "1", "2" and "12".
                items = items.Where(i => !filterItemNoType.Contains(i.combine_sta));
            }

            items = GetValidQueryableItems(items);

            // Each returned expression is applied as its own Where, so all of them must hold
            // (logical AND).
            var exprList = CreateSelectItemWhereExpr(dicQueryParams);

            if (exprList != null && exprList.Count > 0)
            {
                foreach (var expr in exprList)
                {
                    items = items.Where(expr);
                }
            }

            return items;
        }
        /// <summary>
        /// 得到满足条件的商品列表
        /// </summary>
        /// <param name="curOperId"></param>
        /// <param name="stockNo"></param>
        /// <param name="itemNo"></param>
        /// <returns></returns>
        private IQueryable<InnerItemInfo> GetLikeQueryableItemsWithItemNameQuery(string stockNo, string curOperId, string itemNo)
        {
            IQueryable<InnerItemInfo> items;

            // Loads the unfiltered item source for the stock and operator, before any keyword
            // narrowing.
            items = GetAllQueryableItems(stockNo, curOperId);

            // The keyword is trimmed, and a null, empty or whitespace-only itemNo returns the
            // source unfiltered.
            string queryText = !string.IsNullOrEmpty(itemNo) && !string.IsNullOrWhiteSpace(itemNo.Trim()) ? itemNo.Trim() : "";

            if (string.IsNullOrEmpty(queryText) || string.IsNullOrWhiteSpace(queryText.Trim()))
            {
                return items;
            }

            // Matches the keyword as a substring of any of six fields. For example, "690" finds an
            // item whose barcode is "6901234" even if its number and name do not contain it.
            // item_no and item_subno are searched without a null guard, while the others are
            // checked for null first.
            items = items.Where(
                i => i.item_no.Contains(queryText)
                    || i.item_subno.Contains(queryText)
                    || i.item_supcust != null && i.item_supcust.Contains(queryText)
                    || i.item_rem != null && i.item_rem.Contains(queryText)
                    || i.item_barcode != null && i.item_barcode.Contains(queryText)
                    || i.item_name != null && i.item_name.Contains(queryText)
            );

            return items;
        }
        /// <summary>
        /// 得到满足条件的商品列表
        /// </summary>
        /// <param name="curOperId"></param>
        /// <param name="stockNo"></param>
        /// <param name="itemNo"></param>
        /// <param name="exactMatch">是否精确匹配</param>
        /// <returns></returns>
        private IQueryable<InnerItemInfo> GetLikeQueryableItemsWithItemNameAndPlaceQuery(string stockNo, string curOperId, string itemNo, bool exactMatch = false)
        {
            IQueryable<InnerItemInfo> items;

            // The place-aware source feeds the same keyword handling as the plain source.
            items = GetAllQueryableItemsWithPlaces(stockNo, curOperId);
            string queryText = !string.IsNullOrEmpty(itemNo) && !string.IsNullOrWhiteSpace(itemNo.Trim()) ? itemNo.Trim() : "";

            if (string.IsNullOrEmpty(queryText) || string.IsNullOrWhiteSpace(queryText.Trim()))
            {
                return items;
            }

            //是否精确匹配
            if (exactMatch)
            {
                // Exact mode compares trimmed column values with the trimmed keyword. A stored
                // item_no of "A1 " therefore matches the keyword "A1".
                items = items.Where(
                   i => i.item_no.Trim() == queryText ||
                        i.item_subno != null && i.item_subno.Trim() == queryText ||
                        i.item_supcust != null && i.item_supcust.Trim() == queryText ||
                        i.item_rem != null && i.item_rem.Trim() == queryText ||
                        i.item_barcode != null && i.item_barcode.Trim() == queryText ||
                        i.item_name.Trim() == queryText
                       );
            }
            else
            {
                // Unlike the plain query, this one guards item_subno against null but not
                // item_name.
                items = items.Where(
                   i => i.item_no.Contains(queryText)
                       || i.item_subno != null && i.item_subno.Contains(queryText)
                       || i.item_supcust != null && i.item_supcust.Contains(queryText)
                       || i.item_rem != null && i.item_rem.Contains(queryText)
                       || i.item_barcode != null && i.item_barcode.Contains(queryText)
                       || i.item_name.Contains(queryText)
                   );
            }
            return items;
        }
        /// <summary>
        /// 聚合商品库存
        /// </summary>
        /// <param name="items"></param>
        /// <returns></returns>
        private IQueryable<DistinctInnerItemInfo> DistinctQueryableItems(IQueryable<InnerItemInfo> items)
        {
            // Distinct compares the whole projection, including place, price and stock fields. The
            // same item_no therefore stays repeated when, for example, it sits in two places or
            // has different stock rows.
            return items.Select(i =>
                   new DistinctInnerItemInfo
                   {
                       item_no = i.item_no,
                       item_name = i.item_name,
                       item_subno = i.item_subno,
                       item_size = i.item_size,
                       item_price = i.item_price,
                       item_rem = i.item_rem,
                       item_supcust = i.item_supcust,
                       item_clsno = i.item_clsno,
                       item_brand = i.item_brand,
                       unit_no = i.unit_no,
                       pro_code1 = i.pro_code1,
                       pro_code2 = i.pro_code2,
                       pro_code3 = i.pro_code3,
                       pro_code4 = i.pro_code4,
                       pro_code5 = i.pro_code5,
                       pro_code6 = i.pro_code6,
                       pro_code7 = i.pro_code7,
                       pro_code8 = i.pro_code8,
                       pro_code9 = i.pro_code9,
                       valid_days = i.valid_days,
                       main_supcust = i.main_supcust,
                       purchase_spec = i.purchase_spec,
                       shipment_spec = i.shipment_spec,
                       purchase_tax = i.purchase_tax,
                       sale_tax = i.sale_tax,
                       combine_sta = i.combine_sta,
                       item_stock = i.item_stock,
                       status = i.status,
                       try_flag = i.try_flag,
                       stock_type = i.stock_type,
                       branch_no = i.branch_no,
                       sale_flag = i.sale_flag,
                       product_area = i.product_area,

                       price = i.price,
                       base_price = i.base_price,
                       sale_price = i.sale_price,
                       vip_price = i.vip_price,
                       scheme_price = i.scheme_price,
                       vip_price2 = i.vip_price2,
                       vip_price3 = i.vip_price3,
                       vip_price4 = i.vip_price4,
                       vip_price5 = i.vip_price5,
                       base_price1 = i.base_price1,
                       base_price2 = i.base_price2,
                       base_price3 = i.base_price3,
                       base_price4 = i.base_price4,
                       base_price5 = i.base_price5,
                       base_price6 = i.base_price6,
                       base_price7 = i.base_price7,
                       base_price8 = i.base_price8,

                       stock_qty = i.stock_qty,
                       avg_cost = i.avg_cost,
                       not_sale_days = i.not_sale_days,

                       place_no = i.place_no,
                       place_name = i.place_name

                   }).Distinct();
        }

        /// <summary>
        /// 获取有效商品
        /// </summary>
        /// <param name="items"></param>
        /// <returns></returns>
        private IQueryable<InnerItemInfo> GetValidQueryableItems(IQueryable<InnerItemInfo> items)
        {
            return items;
        }


        private List<Expression<Func<InnerItemInfo, bool>>> CreateSelectItemWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            #region 参数具体值的获取

            string tradeType = dicQueryParams.ContainsKey("TradeType") ? SIConverter.TryStr((dynamic)dicQueryParams["TradeType"]) : "0";
            bool isBranchLeague = dicQueryParams.ContainsKey("IsBranchLeague") ? bool.Parse(SIConverter.TryStr((dynamic)dicQueryParams["IsBranchLeague"], "false")) : false;
            string branchHeader = dicQueryParams.ContainsKey("BranchHeader") ? SIConverter.TryStr((dynamic)dicQueryParams["BranchHeader"]) : "0000";
            //当前登录机构编号
            string currentBranchNo = dicQueryParams.ContainsKey("CurrentBranchNo") ? SIConverter.TryStr((dynamic)dicQueryParams["CurrentBranchNo"]) : "";

            #endregion

            // Only one condition is produced, and it removes items whose sale_flag is "2" or "3".
            // The values read above do not affect it.
            var exprList = new List<Expression<Func<InnerItemInfo, bool>>>();

            exprList.Add(t => t.sale_flag != "2" && t.sale_flag != "3");

            return exprList;
        }

        #region 商品浏览-电视商品管理

        #endregion


        /// <summary>
        /// 获取下属门店
        /// </summary>
        /// <returns></returns>
        public List<BranchDTO> QueryBranchs()
        {
            // Returns branches whose IsClose is not "1" and whose trade_type is not "5". Each is
            // reduced to branch_no and branch_name as id and name, and the query runs immediately.
            var list = Repository.t_bd_branch_info.Where(
                b => b.IsClose != "1" && b.trade_type != "5"                //这个地方加上trade_type，限制总部不进入 
                ).
                Select(b => new BranchDTO { id = b.branch_no, name = b.branch_name }).ToList();

            return list;
        }


        /// <summary>
        /// 设置系统设置参数
        /// </summary>
        /// <param name="sys_var_id"></param>
        /// <param name="sys_var_value"></param>
        /// <returns></returns>
        public bool SetSystemValue(string sys_var_id, string sys_var_value)
        {
            bool result = true;
            try
            {
                EvmetorRepository Repository = new EvmetorRepository();
                var sql = string.Empty;


                // This is an insert-or-update keyed on sys_var_id, and a null id or value is
                // stored as "". The count runs on a new EvmetorRepository, while the write goes
                // through base.Repository.
                sql = "SELECT count(1) " +
                       "FROM t_sys_system " +
                       "WHERE sys_var_id =@sys_var_id";

                // A COUNT query always returns exactly one row, so First finds a value even when
                // the key is absent.
                var value = Repository.Database.SqlQuery<int>(sql.ToString(),
                    new System.Data.SqlClient.SqlParameter("@sys_var_id", sys_var_id ?? "")).ToList().First();

                //没有当前key时候
                if (Convert.ToInt16(value) <= 0)
                {
                    // A new setting row gets an empty sys_var_name.
                    sql = @"Insert into t_sys_system (sys_var_id, sys_var_value,sys_var_name) values (@sys_var_id, @sys_var_value,'')";
                }
                else
                {
                    sql = @"Update t_sys_system set sys_var_value = @sys_var_value WHERE sys_var_id =@sys_var_id";
                    // Only the update path clears the HttpRuntime cache. It removes both the
                    // "Model_"-prefixed key and the bare sys_var_id; an insert leaves the cache
                    // untouched.
                    System.Web.HttpRuntime.Cache.Remove("Model_" + sys_var_id);
                    System.Web.HttpRuntime.Cache.Remove(sys_var_id);
                }
                base.Repository.Database.ExecuteSqlCommand(sql,
                    new System.Data.SqlClient.SqlParameter("@sys_var_id", sys_var_id ?? ""),
                    new System.Data.SqlClient.SqlParameter("@sys_var_value", sys_var_value ?? ""));
            }
            catch (Exception ex)
            {
                throw ex;
            }

            // result is never changed from true. Any failure leaves the method as an exception
            // instead of as a false return.
            return result;
        }

    }
}
