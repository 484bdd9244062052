/*
 * Manages self-purchase permission requests, each a master row (supplier, branch, memo, approval
 * state) with detail rows of items and a sup_rate. Read methods join masters to supplier and
 * branch names, or details to item data. The item picker chains deferred filters: text search, a
 * category, brand or supplier filter, sale_flag, and removal of items the branch already prices
 * from the supplier or already self-purchases. Insert and Modify parse "master" and "detail" from
 * a JSON dictionary, build entities, stamp them, validate them, then save in one transaction.
 * Delete and Approve check stored approval flags before running raw SQL or a stored procedure, and
 * report failures through the ref error string.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Common;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.Pur;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Bas.Contract;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Pur.Contract;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Data.Entity;
using System.Text;
using EVMETOR.ESHOP5.Domain.Pur.Implement;
using EVMETOR.ESHOP5.Domain.Bas.Implement;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Common;


namespace EVMETOR.ESHOP5.Application.Bas
{
    /// <summary>
    /// 自采允许申请表-应用逻辑
    /// 使用的辅助服务:
    /// 1、SheetNoService 单据编号服务
    /// 2、SysSettingService 系统设置服务
    /// </summary>
    public partial class SelfpurchaseAppAppService : BaseAppService
    {
        /// <summary>
        /// Sheet number service; BeforeInsert calls it to give each new request its sp_no.
        /// </summary>
        private ISheetNoService _sheetNoSrv;
        /// <summary>
        /// Settings service, read in the constructor and again on item lookups ("pop_pagesize_set",
        /// "brand_one_level_6bit").
        /// </summary>
        private ISysSettingService _sysSetSrv;
        private IOperGrantService _operGrant;
        /// <summary>
        /// Operator service; DealRelativeSupplyInfo uses it to load a supplier's operator and to
        /// check whether that operator is blocked.
        /// </summary>
        private IOperService _operSrv;
        /// <summary>
        /// Base code service; it supplies the distribution modes that turn a supplier's sale_way
        /// code into a display name.
        /// </summary>
        private IBaseCodeService _bcSrv;
        /// <summary>
        /// Supplier service, created in the field initializer rather than in the constructor;
        /// QuerySupplyById and IsExistsSupcust both read through it.
        /// </summary>
        private ISupplyService _supSrv = new SupplyService();

        /// <summary>
        /// Item service used by both detail validations to check that an item exists and to read
        /// its combine_sta and item_stock.
        /// </summary>
        private IItemInfoService _item;

        /// <summary>
        /// Day range read once from settings in the constructor. A later change to the setting is
        /// not seen by an existing instance.
        /// </summary>
        private int _queryDayRange;

        /// <summary>
        /// Read-only view of the day range the constructor loaded.
        /// </summary>
        public int QueryDayRange
        {
            get
            {
                return _queryDayRange;
            }
        }

        private IBranchService _branch = new BranchService();

        /// <summary>
        /// True only when the "new_item_app" setting equals "1".
        /// </summary>
        private bool _new_item_app;
        /// <summary>
        /// Read-only view of the flag loaded in the constructor.
        /// </summary>
        public bool New_item_app
        {
            get
            {
                return _new_item_app;
            }
        }

        /// <summary>
        /// 单据应用服务构造函数
        /// </summary>
        public SelfpurchaseAppAppService()
        {
            this._sysSetSrv = new SysSettingService();
            this._operGrant = new OperGrantService();
            this._sheetNoSrv = new SheetNoService();
            this._operSrv = new OperService();
            this._bcSrv = new BaseCodeService();
            // Settings are read once per service instance, so a new instance is needed to pick up
            // changed values.
            this._queryDayRange = _sysSetSrv.ReportQueryDayRange();
            _item = new ItemInfoService();
            // The default "0" applies when the setting is absent, so any value other than "1",
            // including a missing one, gives false.
            this._new_item_app = _sysSetSrv.GetSystemValByVarId("new_item_app", "0") == "1";
        }

        #region 1 数据访问接口

        /// <summary>
        /// 加载主表和明细表的数据
        /// </summary>
        /// <param name="orderBy"></param>
        /// <param name="asc"></param>
        /// <param name="total"></param>
        /// <returns></returns>
        public List<SelfpurchaseAppDTO> LoadData(
            List<System.Linq.Expressions.Expression<Func<SelfpurchaseAppDTO, bool>>> whereExpressions,
            int? pageIndex, int? pageSize,
            System.Linq.Expressions.Expression<Func<SelfpurchaseAppDTO, object>> orderBy, bool? asc, out int total)
        {
            // The joined DTO query covers every master row. Filters are applied to the DTO, so
            // predicates can test supcust_name and branch_name as well as master columns.
            IQueryable<SelfpurchaseAppDTO> baseDto = this.CreateBaseEntityDTO(Repository.Set<t_bd_selfpurchase_master>().AsQueryable());
            IQueryable<SelfpurchaseAppDTO> dto = this.CreateEntityDTO(baseDto, whereExpressions);
            // The count runs after filtering and before paging, so total is the number of all
            // matching requests, not the size of the returned page.
            total = dto.Count();
            // The defaults are sp_no ascending. A caller's orderBy or asc replaces each default on
            // its own.
            System.Linq.Expressions.Expression<Func<SelfpurchaseAppDTO, object>> realOrderBy = this.CreateDefaultOrderByExpression();
            bool realAsc = this.IsAscOrderBy();

            if (orderBy != null)
            {
                realOrderBy = orderBy;
            }
            if (asc != null)
            {
                realAsc = asc.Value;
            }
            if (pageIndex != null && pageSize != null)
            {
                // pageIndex counts from 1. For example, pageIndex 3 with pageSize 20 skips 40 rows
                // and takes the next 20.
                return (realAsc ? dto.OrderBy(realOrderBy) : dto.OrderByDescending(realOrderBy)).Skip(pageSize.Value * (pageIndex.Value - 1)).Take(pageSize.Value).ToList();
            }
            else
            {
                // If either paging value is missing, the whole sorted result is returned.
                return (realAsc ? dto.OrderBy(realOrderBy) : dto.OrderByDescending(realOrderBy)).ToList();
            }
        }
        /// <summary>
        /// 有序性判断
        /// </summary>
        /// <returns></returns>
        protected virtual bool IsAscOrderBy()
        {
            // Derived classes can override this to change the default direction LoadData uses when
            // asc is null.
            return true;
        }

        /// <summary>
        /// 默认的排序字段表达式
        /// </summary>
        /// <returns></returns>
        protected System.Linq.Expressions.Expression<Func<SelfpurchaseAppDTO, object>> CreateDefaultOrderByExpression()
        {
            System.Linq.Expressions.Expression<Func<SelfpurchaseAppDTO, object>> orderByExpression = t => t.sp_no;
            return orderByExpression;
        }

        /// <summary>
        /// 申请单主表转为 DTO(带供应商、机构名称)
        /// </summary>
        protected IQueryable<SelfpurchaseAppDTO> CreateBaseEntityDTO(IQueryable<t_bd_selfpurchase_master> masters)
        {
            // Both joins are left joins, so a request whose supplier or branch row is missing
            // still appears, with a null supcust_name or branch_name.
            return from m in masters
                   join s in Repository.t_bd_supcust_info on m.supcust_no equals s.supcust_no into sups
                   from s in sups.DefaultIfEmpty()
                   join b in Repository.t_bd_branch_info on m.branch_no equals b.branch_no into branches
                   from b in branches.DefaultIfEmpty()
                   select new SelfpurchaseAppDTO
                   {
                       sp_no = m.sp_no, sp_memo = m.sp_memo, supcust_no = m.supcust_no, supcust_name = s.sup_name, approve_flag = m.approve_flag,
                       branch_no = m.branch_no, branch_name = b.branch_name, oper_id = m.oper_id, oper_date = m.oper_date,
                       confirm_id = m.confirm_id, confirm_date = m.confirm_date
                   };
        }

        /// <summary>
        /// 申请单的商品明细(带商品档案信息)
        /// </summary>
        protected IQueryable<SelfpurchaseAppDetailDTO> CreateBaseDetailEntityDTO(IQueryable<t_bd_selfpurchase_master> masters)
        {
            // Details are an inner join, so a request with no detail rows yields nothing here.
            // Items are a left join, so a detail with an unknown item_no still appears with null
            // item fields.
            return from m in masters
                   join d in Repository.t_bd_selfpurchase_detail on m.sp_no equals d.sp_no
                   join i in Repository.t_bd_item_info on d.item_no equals i.item_no into items
                   from i in items.DefaultIfEmpty()
                   select new SelfpurchaseAppDetailDTO
                   {
                       sp_no = d.sp_no, item_no = d.item_no, sup_rate = d.sup_rate, item_subno = i.item_subno, item_name = i.item_name,
                       unit_no = i.unit_no, item_size = i.item_size
                   };
        }

        /// <summary>
        /// 按单号取申请单，不存在时为 null
        /// </summary>
        public SelfpurchaseAppDTO GetMasterDTO(string spNo)
        {
            // Goes through the same supplier and branch joins as LoadData. Returns null when no
            // request has this number.
            return CreateBaseEntityDTO(Repository.t_bd_selfpurchase_master.Where(m => m.sp_no == spNo)).FirstOrDefault();
        }

        /// <summary>
        /// 选择商品转为采购选择商品 DTO(按同名属性)
        /// </summary>
        protected List<POItemDTO> Convert2ItemDTO(IQueryable<DistinctInnerItemInfo> items)
        {
            // ToList runs the query first, so MapTo works in memory on loaded rows rather than
            // inside the database query.
            return items.ToList().Select(i => MapTo<POItemDTO>(i)).ToList();
        }

        /// <summary>
        /// Combines every predicate with AND by chaining Where calls. An empty list returns the
        /// base query unchanged; the list itself must not be null.
        /// </summary>
        protected IQueryable<SelfpurchaseAppDTO> CreateEntityDTO(IQueryable<SelfpurchaseAppDTO> baseDto, List<System.Linq.Expressions.Expression<Func<SelfpurchaseAppDTO, bool>>> exps)
        {
            IQueryable<SelfpurchaseAppDTO> rlt = baseDto;
            foreach (var predicate in exps)
            {
                rlt = rlt.Where(predicate);
            }
            return rlt;
        }
        /// <summary>
        /// 按条件获取自采申请单
        /// </summary>
        /// <param name="lstWhere">查询条件的条件表达式列表</param>
        /// <returns>申请单明细列表</returns>
        public List<SelfpurchaseAppDetailDTO> QueryEntity(List<Expression<Func<t_bd_selfpurchase_master, bool>>> lstWhere)
        {
            // Null expressions are dropped, but lstWhere itself must not be null. The remaining
            // filters narrow the master set before it is expanded into detail rows.
            List<Expression<Func<t_bd_selfpurchase_master, bool>>> lstClearNull = lstWhere.Where(e => null != e).ToList();
            IQueryable<t_bd_selfpurchase_master> query = Repository.Set<t_bd_selfpurchase_master>().AsQueryable();
            foreach (var itm in lstClearNull)
            {
                query = query.Where(itm);
            }
            // Returns one row per detail line, not per request. Modify uses this to learn a
            // request's current items before replacing them.
            IQueryable<SelfpurchaseAppDetailDTO> baseDtos = this.CreateBaseDetailEntityDTO(query);
            List<SelfpurchaseAppDetailDTO> lstDtos = baseDtos.ToList();
            return lstDtos;
        }

        /// <summary>
        /// 加载弹出商品
        /// </summary>
        /// <param name="id"></param>
        /// <param name="total"></param>
        /// <returns></returns>
        public virtual List<POItemDTO> LoadSelectItems(string type, string id, string stockNo, Dictionary<string, object> dicQueryParams, string currentOperId, string currentBranchNo, int? pageIndex, int? pageSize, out int total)
        {
            List<POItemDTO> result = new List<POItemDTO>();
            total = 0;
            IQueryable<InnerItemInfo> query = null;
            // Only "cls", "brand" and "supply" pick a query builder. Each builder starts from the
            // shared filters in GetItemsByBaseWhere and adds its own filter on id.
            switch (type)
            {
                case "cls":
                    query = GetItemsByClsNo(id, stockNo, dicQueryParams, currentOperId, currentBranchNo);
                    break;
                case "brand":
                    query = GetItemsByBrandNo(id, stockNo, dicQueryParams, currentOperId, currentBranchNo);
                    break;
                case "supply":
                    query = GetItemsBySupplyNo(id, stockNo, dicQueryParams, currentOperId, currentBranchNo);
                    break;
            }
            // Without paging, the "pop_pagesize_set" setting (default "200") caps the rows,
            // ordered by item_no. A value of 0 or less leaves the query uncapped.
            if (!pageIndex.HasValue || !pageSize.HasValue)
            {
                string maxCount = _sysSetSrv.GetSystemValByVarId("pop_pagesize_set", "200");
                if (Convert.ToInt32(maxCount) > 0)
                {
                    query = query.OrderBy(p => p.item_no).Take(Convert.ToInt32(maxCount));
                }
            }

            // The cap above is applied before Distinct, so the list can hold fewer distinct rows
            // than the cap.
            IQueryable<DistinctInnerItemInfo> distQueryable = DistinctQueryableItems(query);
            IQueryable<DistinctInnerItemInfo> distQueryableResult = distQueryable;
            if (pageIndex.HasValue && pageSize.HasValue)
            {
                // With paging, the distinct set is ordered by item_no and cut the same 1-based way
                // as LoadData.
                distQueryableResult = distQueryable.OrderBy(i => i.item_no).Skip(pageSize.Value * (pageIndex.Value - 1)).Take(pageSize.Value);
            }
            List<POItemDTO> items = Convert2ItemDTO(distQueryableResult);
            if (items != null && items.Count > 0)
            {
                // total is the number of rows actually returned, so with paging it never exceeds
                // pageSize.
                total = items.Count;
                result.AddRange(items);
            }
            return result;
        }
        /// <summary>
        /// 根据类别获取商品
        /// </summary>
        /// <param name="id"></param>
        /// <param name="dicQueryParams"></param>
        /// <returns></returns>
        protected virtual IQueryable<InnerItemInfo> GetItemsByClsNo(string id, string stockNo, Dictionary<string, object> dicQueryParams, string curOperId, string curBranchNo)
        {
            IQueryable<InnerItemInfo> query = GetItemsByBaseWhere(stockNo, dicQueryParams, curOperId, curBranchNo);
            // A blank id adds no category filter. A null id throws on Trim.
            if (!string.IsNullOrEmpty(id.Trim()))
            {
                // Prefix match on the category code. For example, id "01" keeps item_clsno "0101"
                // and "0102" but not "0201".
                query = query.Where(i => i.item_clsno.Substring(0, id.Trim().Length) == id.Trim());
            }
            return query;
        }
        /// <summary>
        /// 根据品牌获取商品
        /// </summary>
        /// <param name="id"></param>
        /// <param name="dicQueryParams"></param>
        /// <returns></returns>
        protected virtual IQueryable<InnerItemInfo> GetItemsByBrandNo(string id, string stockNo, Dictionary<string, object> dicQueryParams, string curOperId, string curBranchNo)
        {
            IQueryable<InnerItemInfo> query = GetItemsByBaseWhere(stockNo, dicQueryParams, curOperId, curBranchNo);
            if (!string.IsNullOrEmpty(id.Trim()))
            {
                // With "brand_one_level_6bit" set to "1" the brand must match exactly. Otherwise
                // it is a prefix match like the category filter.
                string oneLevelFlag = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                if ("1".Equals(oneLevelFlag))
                {
                    query = query.Where(i => i.item_brand == id.Trim());
                }
                else
                {
                    query = query.Where(i => i.item_brand.Substring(0, id.Trim().Length) == id.Trim());
                }
            }

            return query;
        }
        /// <summary>
        /// 根据供应商编号获取商品
        /// </summary>
        /// <param name="id"></param>
        /// <param name="dicQueryParams"></param>
        /// <returns></returns>
        protected virtual IQueryable<InnerItemInfo> GetItemsBySupplyNo(string id, string stockNo, Dictionary<string, object> dicQueryParams, string curOperId, string curBranchNo)
        {
            IQueryable<InnerItemInfo> query = GetItemsByBaseWhere(stockNo, dicQueryParams, curOperId, curBranchNo);
            if (!string.IsNullOrEmpty(id.Trim()))
            {
                // Exact match on the item's main_supcust after trimming the id.
                query = query.Where(i => i.main_supcust == id.Trim());
            }
            return query;
        }
        /// <summary>
        /// 共享基础查询
        /// </summary>
        /// <param name="dicQueryParams"></param>
        /// <returns></returns>
        protected virtual IQueryable<InnerItemInfo> GetItemsByBaseWhere(string stockNo, Dictionary<string, object> dicQueryParams, string curOperId, string curBranchNo)
        {
            // Missing keys become "", because Convert.ToString of the "" fallback is "". An empty
            // branchNo or supcust_no then matches only rows whose own value is "".
            string branchNo = Convert.ToString(dicQueryParams.ContainsKey("branchNo") ? dicQueryParams["branchNo"] : "");
            string supcust_no = Convert.ToString(dicQueryParams.ContainsKey("supcust_no") ? dicQueryParams["supcust_no"] : "");
            string queryText = Convert.ToString(dicQueryParams.ContainsKey("itemNo") ? dicQueryParams["itemNo"] : "");
            string filterItemNoType = Convert.ToString(dicQueryParams.ContainsKey("filterItemNoType") ? dicQueryParams["filterItemNoType"] : "");
            // All filters below stack on the text search. The query stays deferred until
            // LoadSelectItems materializes it.
            IQueryable<InnerItemInfo> query = this.GetLikeQueryableItemsWithItemNameQuery(stockNo, curOperId, queryText);
            if (!string.IsNullOrEmpty(filterItemNoType))
            {
                // filterItemNoType is used as a string of codes. An item is dropped when its
                // combine_sta occurs inside it; for example, "12" drops combine_sta "1" and "2".
                query = query.Where(i => !filterItemNoType.Contains(i.combine_sta));
            }
            // Extension point for derived classes; here it returns the query unchanged.
            query = GetValidQueryableItems(query);
            // The list always holds the sale_flag filter, so the loop below always adds at least
            // one condition.
            var itemQueryWheres = CreateSelectItemWhereExpr(dicQueryParams);
            if (itemQueryWheres != null && itemQueryWheres.Count > 0)
            {
                foreach (Expression<Func<InnerItemInfo, bool>> where in itemQueryWheres)
                {
                    query = query.Where(where);
                }
            }
            // Drops items that already have a branch price row for this branch and supplier.
            var supItem = Repository.t_pc_branch_price.Where(t => t.branch_no == branchNo && t.supcust_no == supcust_no);
            query = query.Where(item => !supItem.Any(s => s.item_no == item.item_no));
            // Also drops items already listed for this branch in t_bd_item_self with status "1".
            var ItemSelf = Repository.t_bd_item_self.Where(b => b.branch_no == branchNo && b.status == "1");
            query = query.Where(item => !ItemSelf.Any(s => s.item_no == item.item_no));
            return query;
        }
        /// <summary>
        /// 派生类共同的基础查询
        /// </summary>
        /// <param name="items"></param>
        /// <returns></returns>
        protected virtual IQueryable<InnerItemInfo> GetValidQueryableItems(IQueryable<InnerItemInfo> items)
        {
            // Identity hook that derived classes can override to add their own item conditions.
            return items;
        }
        /// <summary>
        /// 核心where条件
        /// </summary>
        /// <param name="dicQueryParams"></param>
        /// <returns></returns>
        protected List<Expression<Func<InnerItemInfo, bool>>> CreateSelectItemWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            // Passes the parameters through, but the base builder does not read them.
            return CreateBaseWhereExpr(dicQueryParams);
        }
        /// <summary>
        /// 根据查询参数创建where表达式信息
        /// </summary>
        /// <param name="dicQueryParams">查询参数</param>
        /// <returns>where表达式列表</returns>
        private List<Expression<Func<InnerItemInfo, bool>>> CreateBaseWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            List<Expression<Func<InnerItemInfo, bool>>> result = new List<Expression<Func<InnerItemInfo, bool>>>();
            // The only condition: sale_flag must be neither "2" nor "3". A null sale_flag passes
            // only if the database comparison treats it as not equal.
            result.Add(t => t.sale_flag != "2" && t.sale_flag != "3");
            return result;
        }
        /// <summary>
        /// 根据查询条件获取商品列表（去重后）
        /// </summary>
        /// <param name="items">查询条件</param>
        /// <returns>商品列表（去重后）</returns>
        protected virtual IQueryable<DistinctInnerItemInfo> DistinctQueryableItems(IQueryable<InnerItemInfo> items)
        {
            // Copies every listed column. Distinct compares the whole projection, so rows of the
            // same item_no that differ in any column, such as branch_no, stock_qty or place_no,
            // stay separate.
            var distItems = items.Select(
              i => new DistinctInnerItemInfo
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
              });
            // Distinct runs in the database as part of the deferred query.
            return distItems.Distinct();
        }
        /// <summary>
        /// 根据商品编号获取商品列表
        /// </summary>
        /// <param name="stockNo">仓库编号</param>
        /// <param name="itemNo">商品编号</param>
        /// <returns>商品列表（与商品相关的某些信息为空）</returns>
        protected virtual IQueryable<InnerItemInfo> GetLikeQueryableItemsWithItemNameQuery(string stockNo, string curOperId, string itemNo)
        {
            // Starts from the full item source for the warehouse and operator; only the text
            // filter is added here.
            IQueryable<InnerItemInfo> items = GetAllQueryableItems(stockNo, curOperId);
            // A null, empty or whitespace-only search becomes "", and the next check then returns
            // every item.
            var queryText = !string.IsNullOrEmpty(itemNo) && !string.IsNullOrWhiteSpace(itemNo.Trim()) ? itemNo.Trim() : "";
            if (string.IsNullOrEmpty(queryText) || string.IsNullOrWhiteSpace(queryText.Trim()))
            {
                return items;
            }
            // Substring match on item_no or on any non-empty code, barcode or name. For example,
            // "123" matches item_no "A1234" or a barcode containing "123".
            return items.Where(i => i.item_no.Contains(queryText) ||
                       ((i.item_subno != null && !string.IsNullOrEmpty(i.item_subno)) && i.item_subno.Contains(queryText)) ||
                       ((i.item_supcust != null && !string.IsNullOrEmpty(i.item_supcust)) && i.item_supcust.Contains(queryText)) ||
                       ((i.item_rem != null && !string.IsNullOrEmpty(i.item_rem)) && i.item_rem.Contains(queryText)) ||
                       ((i.item_barcode != null && !string.IsNullOrEmpty(i.item_barcode)) && i.item_barcode.Contains(queryText)) ||
                       ((i.item_name != null && !string.IsNullOrEmpty(i.item_name)) && i.item_name.Contains(queryText)));
        }
        /// <summary>
        /// 根据商品编号获取商品列表
        /// </summary>
        /// <param name="stockNo">仓库编号</param>
        /// <param name="itemNo">商品编号</param>
        /// <param name="exactMatch">是否精确查找</param>
        /// <returns>商品列表（与商品相关的某些信息为空）</returns>
        protected virtual IQueryable<InnerItemInfo> GetLikeQueryableItemsWithItemNameAndPlaceQuery(string stockNo, string curOperId, string itemNo, bool exactMatch = false)
        {
            // Same search as the method above, but over the item source that includes place data,
            // with an optional exact match.
            IQueryable<InnerItemInfo> items = GetAllQueryableItemsWithPlaces(stockNo, curOperId);
            var queryText = !string.IsNullOrEmpty(itemNo) && !string.IsNullOrWhiteSpace(itemNo.Trim()) ? itemNo.Trim() : "";
            if (string.IsNullOrEmpty(queryText) || string.IsNullOrWhiteSpace(queryText.Trim()))
            {
                return items;
            }
            if (exactMatch)
            {
                // Exact mode compares each trimmed column with the trimmed search text. For
                // example, " 123 " matches an item_no of "123 " but not "1234".
                return items.Where(i => i.item_no.Trim() == queryText || (i.item_subno != null && !string.IsNullOrEmpty(i.item_subno) && i.item_subno.Trim() == queryText) ||
                            (i.item_supcust != null && !string.IsNullOrEmpty(i.item_supcust) && i.item_supcust.Trim() == queryText) ||
                            (i.item_rem != null && !string.IsNullOrEmpty(i.item_rem) && i.item_rem.Trim() == queryText) ||
                            (i.item_barcode != null && !string.IsNullOrEmpty(i.item_barcode) && i.item_barcode.Trim() == queryText) ||
                            (i.item_name != null && !string.IsNullOrEmpty(i.item_name) && i.item_name.Trim() == queryText));
            }
            else
            {
                // Non-exact mode is the same substring search as
                // GetLikeQueryableItemsWithItemNameQuery.
                return items.Where(i => i.item_no.Contains(queryText) ||
                            ((i.item_subno != null && !string.IsNullOrEmpty(i.item_subno)) && i.item_subno.Contains(queryText)) ||
                            ((i.item_supcust != null && !string.IsNullOrEmpty(i.item_supcust)) && i.item_supcust.Contains(queryText)) ||
                            ((i.item_rem != null && !string.IsNullOrEmpty(i.item_rem)) && i.item_rem.Contains(queryText)) ||
                            ((i.item_barcode != null && !string.IsNullOrEmpty(i.item_barcode)) && i.item_barcode.Contains(queryText)) ||
                            ((i.item_name != null && !string.IsNullOrEmpty(i.item_name)) && i.item_name.Contains(queryText)));
            }
        }

        /// <summary>
        /// 根据供应商编号查询供应商对象
        /// </summary>
        /// <param name="id"></param>
        /// <param name="supDTO">供应商对象</param>
        /// <param name="msg">异常消息</param>
        /// <returns>查询个数</returns>
        public int QuerySupplyById(string id, string currentBranchNo, out SupplyDTO supDTO, ref string msg)
        {
            // Returns 0 on error (with msg set, except for a blank id), 1 when one supplier is
            // resolved into supDTO, or the count of candidates when several remain. supDTO is null
            // on every path that returns 0.
            supDTO = null;
            // A blank id returns 0 without setting msg. A null id throws on Trim.
            if (string.IsNullOrEmpty(id.Trim()))
            {
                return 0;
            }
            // The service may return several rows for one id; each later branch handles that case.
            List<t_bd_supcust_info> sups = _supSrv.GetSupplies(id);
            if (sups == null || sups.Count == 0)
            {
                msg = string.Format("供应商【{0}】不存在！", id);
                return 0;
            }

            // The visibility result is not used by the checks below.
            branchIsSupVisible(currentBranchNo);
            // With exactly one match, a frozen or joint-venture supplier gets its own message.
            // With several matches, such suppliers are only filtered out below.
            if (sups.Count == 1)
            {
                t_bd_supcust_info sup = sups.First();
                if (_supSrv.CheckIsFrozenBussiness(sup))
                {
                    msg = string.Format("供应商【{0}】已被冻结业务，禁止发生任何业务！", sup.supcust_no);
                    return 0;
                }

                if (_supSrv.CheckIsJointVenture(sup))
                {
                    msg = string.Format("供应商【{0}】属于联营类型，禁止发生采购业务！", sup.supcust_no);
                    return 0;
                }
            }

            // Example: three matches, one frozen and one joint venture, leave one normal supplier,
            // which is filled in and 1 is returned.
            List<t_bd_supcust_info> normalSups = sups.Where(e => !_supSrv.CheckIsJointVenture(e) && !_supSrv.CheckIsFrozenBussiness(e)).ToList();
            if (normalSups.Count == 0)
            {
                msg = "没有符合条件的供应商！";
                return 0;
            }

            supDTO = new SupplyDTO();
            if (normalSups.Count == 1)
            {
                t_bd_supcust_info sup = normalSups.First();
                supDTO.id = sup.supcust_no;
                supDTO.name = sup.sup_name;
                supDTO.pay_flag = sup.pay_flag;
                supDTO.check_out_flag = sup.check_out_flag;
                supDTO.check_out_date = sup.check_out_date;
                supDTO.check_out_day = sup.check_out_day;
                DealRelativeSupplyInfo(sup, supDTO);
                return 1;
            }
            // When several normal suppliers remain, an exact supcust_no match wins. For example,
            // with "01" and "012" left and id "01", "01" is chosen.
            t_bd_supcust_info mustGet = normalSups.FirstOrDefault(p => p.supcust_no == id);
            if (mustGet != null)
            {
                supDTO.id = mustGet.supcust_no;
                supDTO.name = mustGet.sup_name;
                supDTO.pay_flag = mustGet.pay_flag;
                supDTO.check_out_flag = mustGet.check_out_flag;
                supDTO.check_out_date = mustGet.check_out_date;
                supDTO.check_out_day = mustGet.check_out_day;
                DealRelativeSupplyInfo(mustGet, supDTO);
                return 1;
            }
            // Still ambiguous: the count is returned, and supDTO is a new SupplyDTO with no fields
            // filled.
            return normalSups.Count;
        }
        /// <summary>
        /// 处理关联的供应商信息
        /// </summary>
        /// <param name="sup"></param>
        /// <param name="supDTO"></param>
        private void DealRelativeSupplyInfo(t_bd_supcust_info sup, SupplyDTO supDTO)
        {
            // The supplier's operator is copied only when oper_id is set and the operator is not
            // blocked; otherwise those fields stay empty.
            if (sup.oper_id != null && !string.IsNullOrEmpty(sup.oper_id.Trim()))
            {
                var supOper = _operSrv.GetOperator(sup.oper_id);
                if (!_operSrv.CheckIsBlockUp(supOper))
                {
                    supDTO.oper_id = supOper.oper_id;
                    supDTO.oper_name = supOper.oper_name;
                }
            }
            if (!string.IsNullOrEmpty(sup.sale_way))
            {
                supDTO.sale_way = sup.sale_way;
                var codes = _bcSrv.GetSupplyDistModes();
                // code_id is trimmed before the comparison but sale_way is not. A sale_way that
                // matches no code leaves sale_way_name empty.
                var code = codes.FirstOrDefault(e => e.code_id.Trim() == sup.sale_way);
                if (code != null)
                {
                    supDTO.sale_way_name = code.code_name;
                }
            }
        }

        /// <summary>
        /// Returns true for "" or "0000" without a query. For any other branch, it returns true
        /// only when that branch row has isSupVisible "1".
        /// </summary>
        public bool branchIsSupVisible(string currentBranchNo)
        {
            bool isSupVisible = true;

            if (currentBranchNo != "" && currentBranchNo != "0000")
            {
                // Counts matching branch rows after loading them. No match, including an unknown
                // branch, gives false.
                var branchsupflag = Repository.t_bd_branch_info.Where(e => e.isSupVisible == "1" && e.branch_no == currentBranchNo).ToList().Count();
                if (branchsupflag <= 0)
                {
                    isSupVisible = false;
                }
            }

            return isSupVisible;
        }
        #endregion

        #region 4 新增

        /// <summary>
        /// 插入应用层新增逻辑
        /// data = {master,detail}
        /// </summary>
        /// <returns></returns>
        public virtual SelfpurchaseAppDTO Insert(Dictionary<string, JToken> data, string operId, string operName, string branchNo, string branchName, ref string error)
        {
            // A null data throws to the caller, because this check is outside the try block.
            if (data == null)
                throw new ArgumentNullException(nameof(data));

            try
            {
                // A missing "master" or "detail" key throws here. The catch block turns that into
                // a null result and an error message.
                SelfpurchaseAppDTO mstDto = data["master"].ToObject<SelfpurchaseAppDTO>();
                List<SelfpurchaseAppDetailDTO> details = data["detail"].ToObject<List<SelfpurchaseAppDetailDTO>>();
                // The sp_no taken from the DTO is replaced in BeforeInsert, so a client-supplied
                // number is not kept.
                var master = this.CreateEntity(mstDto, operId);
                var detailAdd = this.CreateDetails(mstDto, details, operId);
                // Detail and master inserts share this transaction. Any exception disposes it
                // without Commit.
                using (var tran = Repository.Database.BeginTransaction())
                {
                    // Stamping runs before validation, so the checks see the final sp_no, operator
                    // and sup_rate values.
                    this.BeforeInsert(master, detailAdd, operId, operName, branchNo, branchName);

                    if (!ValidateBeforeInsert(master, detailAdd, operId, operName, branchNo, branchName, ref error))
                    {
                        tran.Rollback();
                        return null;
                    }
                    // Details are saved before the master. Both saves are committed together, or
                    // not at all.
                    if (detailAdd != null && detailAdd.Count > 0)
                    {
                        Repository.Add<t_bd_selfpurchase_detail>(detailAdd);
                        Repository.Save();
                    }
                    Repository.Add<t_bd_selfpurchase_master>(master);
                    Repository.Save();

                    tran.Commit();
                }
                // The request is reloaded after commit so the result carries supplier and branch
                // names.
                mstDto = this.GetMasterDTO(master.sp_no);
                return mstDto;
            }
            catch (Exception ex)
            {
                // Every exception, including a failed save, gives null with the exception message
                // in error.
                error = ex.Message;
                return null;
            }
        }
        /// <summary>
        /// 创建自采允许申请表实体对象
        /// </summary>
        /// <param name="dto">传入数据</param>
        /// <param name="operId">当前用户名</param>
        /// <returns></returns>
        protected t_bd_selfpurchase_master CreateEntity(SelfpurchaseAppDTO dto, string operId)
        {
            // approve_flag and the confirm fields are copied from the DTO as sent. oper_id and
            // oper_date come from the caller and the clock, and Before* sets them again.
            t_bd_selfpurchase_master master = new t_bd_selfpurchase_master()
            {
                sp_no = dto.sp_no,
                sp_memo = dto.sp_memo,
                supcust_no = dto.supcust_no,
                approve_flag = dto.approve_flag,
                branch_no = dto.branch_no,
                confirm_id = dto.confirm_id,
                confirm_date = dto.confirm_date,
                oper_id = operId,
                oper_date = DateTime.Now
            };
            return master;
        }
        /// <summary>
        /// 创建自采允许申请单明细表实体对象
        /// </summary>
        /// <param name="mstDto"></param>
        /// <param name="operId"></param>
        /// <returns></returns>
        protected List<t_bd_selfpurchase_detail> CreateDetails(SelfpurchaseAppDTO mstDto, List<SelfpurchaseAppDetailDTO> details,
string operId)
        {
            // details must not be null. sup_rate is copied as is and may still be null; Before*
            // sets a null rate to 0.
            List<t_bd_selfpurchase_detail> lst = new List<t_bd_selfpurchase_detail>();
            foreach (SelfpurchaseAppDetailDTO item in details)
            {
                lst.Add(new t_bd_selfpurchase_detail()
                {
                    sp_no = mstDto.sp_no,
                    item_no = item.item_no,
                    sup_rate = item.sup_rate
                });
            }
            return lst;
        }
        /// <summary>
        /// 执行插入前的逻辑
        /// </summary>
        /// <param name="master">主表实体对象</param>
        /// <param name="details">明细表实体对象</param>
        /// <returns></returns>
        protected void BeforeInsert(t_bd_selfpurchase_master master, List<t_bd_selfpurchase_detail> details, string operId, string operName, string branchNo, string branchName)
        {
            // Passes the prefix "SP" and the caller's branch to the sheet number service. The
            // number is set on the master first so the loop below can copy it to each detail.
            master.sp_no = _sheetNoSrv.GetSheetNo("SP", branchNo);
            master.oper_id = operId;
            master.oper_date = DateTime.Now;
            details.ForEach(v =>
            {
                v.sp_no = master.sp_no;
                // A null sup_rate becomes 0.00, so stored detail rows never hold a null rate.
                v.sup_rate = v.sup_rate == null ? 0.00M : v.sup_rate;
            });
        }

        /// <summary>
        /// 插入之前的验证
        /// </summary>
        /// <returns></returns>
        protected bool ValidateBeforeInsert(t_bd_selfpurchase_master master, List<t_bd_selfpurchase_detail> details, string operId, string operName, string branchNo, string branchName, ref string message)
        {
            // 供应商是否可用
            if (!IsExistsSupcust(master.supcust_no, operId, branchNo, ref message))
                return false;
            // ----明细验证----
            if (!ValidateBeforeDetails(details, ref message))
                return false;
            // The supplier check runs first; the first failure stops validation and leaves its
            // message in message.
            return true;
        }

        /// <summary>
        /// 明细数据验证
        /// </summary>
        /// <param name="details"></param>
        /// <param name="message"></param>
        /// <returns></returns>
        private bool ValidateBeforeDetails(List<t_bd_selfpurchase_detail> details, ref string message)
        {
            // Stops at the first bad item. Each item must exist, have combine_sta "0" and have
            // item_stock "1". An empty list passes.
            foreach (var detail in details)
            {
                if (!_item.IsExisits(detail.item_no))
                {
                    message = string.Format("商品[{0}]不存在或已停止使用!", detail.item_no);
                    return false;
                }
                // The item is read only after IsExisits succeeds, so the attribute checks below
                // run on a loaded item.
                t_bd_item_info item = _item.GetItemInfoById(detail.item_no);
                if (item.combine_sta != "0")
                {
                    message = string.Format("商品[{0}]为捆绑/组合商品，不能转换为自采商品!", detail.item_no);
                    return false;
                }
                if (item.item_stock != "1")
                {
                    message = string.Format("商品[{0}]为不管库存商品，不能转换为自采商品!", detail.item_no);
                    return false;
                }
            }
            return true;
        }

        private bool IsExistsSupcust(string supplyNo, string operId, string branchNo, ref string msg)
        {
            // A blank number fails with a message. A null number throws on Trim, and Insert or
            // Modify catches it as an error.
            if (string.IsNullOrEmpty(supplyNo.Trim()))
            {
                msg = "供应商编号为空!";
                return false;
            }
            t_bd_supcust_info sup = this._supSrv.GetSupply(supplyNo.Trim());
            if (sup == null)
            {
                msg = string.Format("供应商[{0}]不存在!", supplyNo.Trim());
                return false;
            }
            // Operator id "1001" skips the branch check. Every other operator needs the supplier's
            // branch_grant to equal the caller's branch.
            if (operId != "1001" && sup.branch_grant != branchNo)
            {
                msg = string.Format("供应商[{0}]不属于当前机构，不能进行自采操作!", supplyNo.Trim());
                return false;
            }
            return true;
        }
        #endregion

        #region 5 修改

        /// <summary>
        /// 修改
        /// data = {master,detail}
        /// </summary>
        /// <returns></returns>
        public virtual SelfpurchaseAppDTO Modify(Dictionary<string, JToken> data, string operId, string operName, string branchNo, string branchName, ref string error)
        {
            if (data == null)
                throw new ArgumentNullException(nameof(data));

            try
            {
                // Same parsing as Insert. Here the DTO's sp_no is kept, because BeforeModify does
                // not replace it, and it selects the request to update.
                SelfpurchaseAppDTO mstDto = data["master"].ToObject<SelfpurchaseAppDTO>();
                List<SelfpurchaseAppDetailDTO> details = data["detail"].ToObject<List<SelfpurchaseAppDetailDTO>>();
                var master = this.CreateEntity(mstDto, operId);
                var detailAdd = this.CreateDetails(mstDto, details, operId);
                using (var tran = Repository.Database.BeginTransaction())
                {
                    // Refreshes the operator and time and copies sp_no to the new details;
                    // validation then repeats the insert checks.
                    this.BeforeModify(master, detailAdd, operId, operName, branchNo, branchName);

                    if (!ValidateBeforeModify(master, detailAdd, operId, operName, branchNo, branchName, ref error))
                    {
                        tran.Rollback();
                        return null;
                    }
                    // Loads the stored detail rows for this sp_no and turns them back into detail
                    // entities, so they can be removed before the new list is added.
                    var detailDel = this.CreateDetails(mstDto, this.QueryEntity(new List<Expression<Func<t_bd_selfpurchase_master, bool>>>() { e => e.sp_no == master.sp_no }), operId);
                    if (detailDel != null && detailDel.Count > 0)
                    {
                        // Old details are removed and saved before new ones are added. A request
                        // sent with an empty detail list ends up with no details.
                        Repository.Remove<t_bd_selfpurchase_detail>(detailDel);
                        Repository.Save();
                    }
                    if (detailAdd != null && detailAdd.Count > 0)
                    {
                        Repository.Add<t_bd_selfpurchase_detail>(detailAdd);
                        Repository.Save();
                    }
                    // Only these columns are written. approve_flag, confirm_id and confirm_date
                    // keep their stored values whatever the client sends.
                    var properties = new List<Expression<Func<t_bd_selfpurchase_master, object>>>();
                    properties.Add(e => e.branch_no);
                    properties.Add(e => e.sp_no);
                    properties.Add(e => e.sp_memo);
                    properties.Add(e => e.oper_id);
                    properties.Add(e => e.oper_date);
                    properties.Add(e => e.supcust_no);
                    Repository.UpdateProperties<t_bd_selfpurchase_master>(master, properties);
                    Repository.Save();

                    tran.Commit();
                }
                // Reloaded after commit, as in Insert, so the result carries joined names.
                mstDto = this.GetMasterDTO(master.sp_no);
                return mstDto;
            }
            catch (Exception ex)
            {
                error = ex.Message;
                return null;
            }
        }

        /// <summary>
        /// 执行修改前的逻辑
        /// </summary>
        /// <param name="master">主表实体对象</param>
        /// <param name="details">明细表实体对象</param>
        /// <returns></returns>
        protected void BeforeModify(t_bd_selfpurchase_master master, List<t_bd_selfpurchase_detail> details, string operId, string operName, string branchNo, string branchName)
        {
            // Unlike BeforeInsert, no new number is taken; only the operator and time change.
            master.oper_date = DateTime.Now;
            master.oper_id = operId;
            details.ForEach(v =>
            {
                v.sp_no = master.sp_no;
                v.sup_rate = v.sup_rate == null ? 0.00M : v.sup_rate;
            });
        }
        /// <summary>
        /// 修改之前的验证
        /// </summary>
        /// <returns></returns>
        protected bool ValidateBeforeModify(t_bd_selfpurchase_master master, List<t_bd_selfpurchase_detail> details, string operId, string operName, string branchNo, string branchName, ref string message)
        {
            // 供应商是否可用
            if (!IsExistsSupcust(master.supcust_no, operId, branchNo, ref message))
                return false;
            // ----明细验证----
            if (!ValidateBeforeDetails(details, ref message))
                return false;

            // Same two checks as ValidateBeforeInsert, in the same order.
            return true;
        }
        #endregion

        #region 6 删除
        /// <summary>
        /// 删除
        /// data = {master,detail}
        /// </summary>
        /// <returns></returns>
        public virtual bool Delete(Dictionary<string, JToken> data, string operId, string operName, string branchNo, string branchName, ref string error)
        {
            if (data == null)
                throw new ArgumentNullException(nameof(data));

            try
            {
                // Here "master" is an array of requests, unlike the single object used by Insert
                // and Modify.
                List<SelfpurchaseAppDTO> dtos = data["master"].ToObject<List<SelfpurchaseAppDTO>>();
                // Only sp_no is kept from each DTO; nothing else is needed for the deletes.
                var masters = CreateEntityForDelete(dtos);

                using (var tran = Repository.Database.BeginTransaction())
                {
                    // The check reads the stored flags and throws when a request is approved. The
                    // catch block returns false with that message.
                    if (!ValidateBeforeDelete(dtos, operId, operName, branchNo, branchName, ref error))
                    {
                        tran.Rollback();
                        return false;
                    }
                    foreach (var item in masters)
                    {
                        // Each request's details are deleted before its master, all inside one
                        // transaction. Requests are processed in the order sent.
                        string deleteDetailSql = GetDeleteDetailSql(item.sp_no);
                        // sp_no is bound to @p0 as a parameter value.
                        Repository.Database.ExecuteSqlCommand(deleteDetailSql, item.sp_no);

                        string deleteMasterSql = GetDeleteMasterSql(item.sp_no);
                        Repository.Database.ExecuteSqlCommand(deleteMasterSql, item.sp_no);
                    }
                    tran.Commit();
                }
                return true;
            }
            catch (Exception ex)
            {
                error = ex.Message;
                return false;
            }
        }

        protected string GetDeleteDetailSql(string sheetNo)
        {
            string tblName = typeof(t_bd_selfpurchase_detail).Name;
            string sql = string.Format("DELETE FROM {0} WHERE sp_no=@p0", tblName);
            return sql;
        }
        /// <summary>
        /// 先看派生类有没有
        /// </summary>
        /// <param name="sheetNo"></param>
        /// <returns></returns>
        protected virtual string GetDeleteMasterSql(string sheetNo)
        {
            // Same pattern as the detail SQL. The method is virtual, so derived classes can
            // replace the statement.
            string tblName = typeof(t_bd_selfpurchase_master).Name;
            string sql = string.Format("DELETE FROM {0} WHERE sp_no=@p0", tblName);
            return sql;
        }
        /// <summary>
        /// Builds keys only; the entities are never attached, only read for sp_no.
        /// </summary>
        protected List<t_bd_selfpurchase_master> CreateEntityForDelete(List<SelfpurchaseAppDTO> dtos)
        {
            List<t_bd_selfpurchase_master> lst = new List<t_bd_selfpurchase_master>();
            dtos.ForEach(v =>
            {
                lst.Add(new t_bd_selfpurchase_master()
                {
                    sp_no = v.sp_no
                });
            });
            return lst;
        }

        /// <summary>
        /// 删除之前的验证
        /// </summary>
        /// <returns></returns>
        protected bool ValidateBeforeDelete(List<SelfpurchaseAppDTO> masters, string operId, string operName, string branchNo, string branchName, ref string message)
        {
            // Flags are read from the database, not from the posted DTOs. Numbers with no stored
            // row are ignored.
            var spNos = masters.Select(x => x.sp_no).ToList();
            var storedFlags = Repository.t_bd_selfpurchase_master.Where(x => spNos.Contains(x.sp_no)).Select(x => x.approve_flag).ToList();
            foreach (var flag in storedFlags)
            {
                // A single approved request makes the whole batch fail, so nothing is deleted.
                if (flag == "1")
                {
                    throw new Exception("状态为[同意]的申请不能删除！");
                }
            }
            // message is never set here; rejection happens by throwing.
            return true;
        }
        #endregion

        #region 7 审核

        /// <summary>
        /// 修改审核状态
        /// data = {master,detail}
        /// </summary>
        /// <param name="data"></param>
        /// <param name="operId"></param>
        /// <param name="operName"></param>
        /// <param name="branchNo"></param>
        /// <param name="branchName"></param>
        /// <param name="error"></param>
        /// <returns></returns>
        public virtual bool Approve(Dictionary<string, JToken> data, string operId, string operName, string branchNo, string branchName, ref string error)
        {
            if (data == null)
                throw new ArgumentNullException(nameof(data));

            try
            {
                List<SelfpurchaseAppDTO> dtos = data["master"].ToObject<List<SelfpurchaseAppDTO>>();
                // A missing "Approve" key throws and returns false with the message. true means
                // approve, false means reject.
                bool approve= data["Approve"].ToObject<bool>();
                // Approval sets approve_flag "1" and rejection "2"; confirm_id is the caller and
                // confirm_date is now.
                var masters = CreateEntityForApprove(dtos, operId, approve);

                using (var tran = Repository.Database.BeginTransaction())
                {
                    // The check throws on a request that is already "1" or "2", and returns false
                    // with message set when a detail item fails.
                    if (!ValidateBeforeApprove(dtos, operId, operName, branchNo, branchName, ref error))
                    {
                        tran.Rollback();
                        return false;
                    }
                    foreach (var master in masters)
                    {
                        if (approve)
                        {//审核客户端特有逻辑
                            // Only approval runs the stored procedure, before the flag update.
                            // Rejection changes the flags only.
                            string approveSql = GetApproveMasterSql(master);
                            // sp_no binds to @p0 and confirm_id to @p1 in the procedure call.
                            Repository.Database.ExecuteSqlCommand(approveSql, master.sp_no, master.confirm_id);
                        }

                        var properties = new List<Expression<Func<t_bd_selfpurchase_master, object>>>();
                        // First throws when the request no longer exists. The catch block then
                        // returns false without committing.
                        var m = Repository.t_bd_selfpurchase_master.Where(x => x.sp_no == master.sp_no).First();
                        properties.Add(e => e.confirm_id);
                        properties.Add(e => e.confirm_date);
                        properties.Add(e => e.approve_flag);
                        m.confirm_id = master.confirm_id;
                        m.confirm_date = master.confirm_date;
                        m.approve_flag = master.approve_flag;
                        // Only the three approval columns are written on the loaded row, and each
                        // request is saved on its own within the shared transaction.
                        Repository.UpdateProperties<t_bd_selfpurchase_master>(m, properties);
                        Repository.Save();
 
                    }
                    tran.Commit();
                }

                return true;
            }
            catch (Exception ex)
            {//Err msg
                error = ex.Message;
                return false;
            }
        }

        protected List<t_bd_selfpurchase_master> CreateEntityForApprove(List<SelfpurchaseAppDTO> dtos, string operId, bool approve)
        {
            List<t_bd_selfpurchase_master> lst = new List<t_bd_selfpurchase_master>();
            dtos.ForEach(v =>
            {
                // sp_no comes from the DTO, while the approval values depend only on the caller,
                // the clock and the approve flag.
                lst.Add(new t_bd_selfpurchase_master()
                {
                    sp_no = v.sp_no,
                    confirm_id = operId,
                    confirm_date = DateTime.Now,
                    approve_flag = approve ? "1" : "2"
                });
            });
            return lst;
        }

        protected bool ValidateBeforeApprove(List<SelfpurchaseAppDTO> masters, string operId, string operName, string branchNo, string branchName, ref string message)
        {
            var lstSpLst = masters.Select(x => x.sp_no).ToList();
            // Only requests whose stored flag is neither "1" nor "2" may change state. Example: a
            // batch of three with one already rejected throws, and none is processed.
            var storedFlags = Repository.t_bd_selfpurchase_master.Where(x => lstSpLst.Contains(x.sp_no)).Select(x => x.approve_flag).ToList();
            foreach (var flag in storedFlags)
            {
                if (flag == "1")
                {
                    throw new Exception("状态为[同意]的申请不能修改状态！");
                }
                else if (flag == "2")
                {
                    throw new Exception("状态为[不同意]的申请不能修改状态！");
                }
            }
            List<t_bd_selfpurchase_detail> lst = new List<t_bd_selfpurchase_detail>();
            // Detail rows for all listed requests are read through a separately created
            // EvmetorRepository rather than the service's Repository.
            EvmetorRepository sr = new EvmetorRepository();
            var q = sr.t_bd_selfpurchase_detail.Where(x => lstSpLst.Contains(x.sp_no));
            // With no details the list stays empty and validation passes.
            if (q.Any())
                lst = q.ToList();

            // Same item rules as the insert checks, but each message also names the request's
            // sp_no.
            if (!ValidateBeforeDetailsForApprove(lst, ref message))
                return false;
            return true;
        }

        private bool ValidateBeforeDetailsForApprove(List<t_bd_selfpurchase_detail> details, ref string message)
        {
            // Stops at the first bad detail; each item must exist, have combine_sta "0" and have
            // item_stock "1".
            foreach (var detail in details)
            {
                if (!_item.IsExisits(detail.item_no))
                {
                    message = string.Format("申请{0}的明细商品[{1}]不存在或已停止使用!", detail.sp_no, detail.item_no);
                    return false;
                }
                t_bd_item_info item = _item.GetItemInfoById(detail.item_no);
                if (item.combine_sta != "0")
                {
                    message = string.Format("申请{0}的明细商品[{1}]为捆绑/组合商品，不能转换为自采商品!", detail.sp_no, detail.item_no);
                    return false;
                }
                if (item.item_stock != "1")
                {
                    message = string.Format("申请{0}的明细商品[{1}]为不管库存商品，不能转换为自采商品!", detail.sp_no, detail.item_no);
                    return false;
                }
            }
            return true;
        }

        protected virtual string GetApproveMasterSql(t_bd_selfpurchase_master master)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(@"
				Exec pr_Approve_SelfpurchaseItem @sp_no = @p0,@oper_id = @p1;
			");
            return sb.ToString();
        }
        #endregion

    }


}
