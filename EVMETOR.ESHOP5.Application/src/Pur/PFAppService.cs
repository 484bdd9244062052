/*
 * Supplies the PF-sheet overrides that PFBusinessAppService calls: the query filters for entering,
 * scanning and selecting items, price filling, import column mapping, item-to-DTO mapping and item
 * validation. The master entity is t_pf_sheet_master and the detail entity is t_pf_sheet_detail.
 * Detail reads go through GetInnerDetails and then GetDetailDTO, and the paged overload re-sorts
 * the page with OrderByDetailDTOList. SortExpression uses reflection to turn a column name into an
 * order-by lambda over the detail entity, falling back to row_id. Of the save, approve and stop
 * hooks, BeforeApprove carries the real logic, asking the pr_get_sheet_status procedure whether
 * approval state allows the audit.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.Pur.Contract;
using EVMETOR.ESHOP5.Domain.Pur.Implement;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Cache;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace EVMETOR.ESHOP5.Application.Pur
{
    public partial class PFAppService : PFBusinessAppService<PFMasterDTO, PFDetailDTO, PFOrderDTO, t_pf_sheet_master, t_pf_sheet_detail>
    {
        private ISheetNoService _sheetNoSrv = new SheetNoService();
        private ISysSettingService _sysSrv = new SysSettingService();
        private IOperGrantService _grantSrv = new OperGrantService();
        private IPOSetting _poSetSrv = new POSetting();

        /// <summary>
        /// Being static, this flag is shared by every PFAppService instance rather than held per
        /// service object, and it starts as false.
        /// </summary>
        private static bool _isItemExactMatch = false;

        private ICache _cache = new Cache();


        #region 明细录入
        /// <summary>
        /// 明细录入选择商品Where条件
        /// </summary>
        /// <param name="dicQueryParams"></param>
        /// <returns></returns>
        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateOnItemEnterWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            // Entering, scanning and selecting items all delegate to CreateBaseWhereExpr, so a
            // change there alters the item filter for all three paths at once.
            return this.CreateBaseWhereExpr(dicQueryParams);
        }
        #endregion

        #region 按选位置生成商品信息项

        /// <summary>
        /// 扫描商品Where条件
        /// </summary>
        /// <param name="dicQueryParams">查询参数字典</param>
        /// <returns></returns>
        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateScanWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            return this.CreateBaseWhereExpr(dicQueryParams);
        }

        /// <summary>
        /// 选择商品Where条件
        /// </summary>
        /// <param name="dicQueryParams">查询参数字典</param>
        /// <returns></returns>
        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateSelectItemWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            return this.CreateBaseWhereExpr(dicQueryParams);
        }
        /// <summary>
        /// 在GetDetailDTO调用前，绑定明细DTO列表的价格信息
        /// </summary>
        /// <param name="items">明细DTO列表</param>
        /// <param name="stockNo">门店编号</param>
        public override void CompletePriceInfo(List<PFDetailDTO> items, string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo)
        {
            // Prices are fetched in one call for the whole list of item numbers and then matched
            // back to each detail by item_no.
            List<string> itemLst = items.Select(p => p.item_no).ToList();
            // Without a "supplyNo" key the supplier number is the empty string; Convert.ToString
            // also turns a null value stored under that key into an empty string.
            string supNo = (queryParams.ContainsKey("supplyNo") == false) ? ""
                                                                      : Convert.ToString(queryParams["supplyNo"]);
            List<PriceDTO> priceLst = GetValidPrice(stockNo, supNo, itemLst);
            items.ForEach(p => {
                string itemNo = p.item_no;
                // First throws InvalidOperationException when priceLst has no row for this
                // item_no, so GetValidPrice must return an entry for every requested item. If
                // several rows share an item_no, the earliest one supplies the price.
                p.price = priceLst.First(s => s.item_no == p.item_no).price;
            });
        }
        #endregion


        #region 明细导入

        
        protected override void RefreshImportDetailDTO(PFDetailDTO detDTO, List<ImportColumnMap> columnMaps, DataRow importData)
        {
            // Only a mapping whose destination is "new_price" changes the DTO. Any other mapped
            // column is passed over, so that data stays on whatever the DTO already held.
            foreach (ImportColumnMap columnMap in columnMaps)
            {
                switch (columnMap.dest)
                {
                    case "new_price":
                        // The source column is read by name from the imported row and converted
                        // with TryDec before it is stored as new_price.
                        detDTO.new_price = importData[columnMap.source].TryDec(); 
                        break;
                }
            }
        }
        #endregion


        #region 商品转DTO
        protected override PFItemDTO Convert2ItemDTO(DistinctInnerItemInfo item)
        {
            // Purchase-side values fill the generic fields: spec comes from purchase_spec, tax
            // from purchase_tax and cost_price from avg_cost. A null item_price becomes 0.
            PFItemDTO d = new PFItemDTO()
            {
                item_no = item.item_no,
                item_name = item.item_name,
                item_rem = item.item_rem,
                item_supcust = item.item_supcust,
                item_subno = item.item_subno,
                item_size = item.item_size,
                item_price = item.item_price ?? 0,
                spec = item.purchase_spec,
                tax = item.purchase_tax,
                unit_no = item.unit_no,
                valid_days = item.valid_days,
                pro_code1 = item.pro_code1,
                pro_code2 = item.pro_code2,
                pro_code3 = item.pro_code3,
                pro_code4 = item.pro_code4,
                pro_code5 = item.pro_code5,
                pro_code6 = item.pro_code6,
                stock_type = item.stock_type,
                price = item.price,
                cost_price = item.avg_cost,
                stock_qty = item.stock_qty,
                place_no = item.place_no,
                place_name = item.place_name
            };
            return d;
        }
        protected override List<PFDetailDTO> Convert2TDetailDTO(IQueryable<DistinctInnerItemInfo> items)
        {
            List<PFDetailDTO> dtoLst = new List<PFDetailDTO>();
            return dtoLst;
        }
        /// <summary>
        /// 明细排序表达式
        /// </summary>
        /// <param name="order">排序字段</param>
        /// <returns></returns>
        protected Expression<Func<t_pf_sheet_detail, object>> SortExpression(string order)
        {
            // Reflection-built order-by selector for the detail entity, with row_id as the default
            // column.
            ParameterExpression param = Expression.Parameter(typeof(t_pf_sheet_detail));
            Type type = typeof(t_pf_sheet_detail);
            // A null or empty column name falls back to row_id before any trimming is done.
            if (string.IsNullOrEmpty(order))
            {
                order = "row_id";
            }
            // Trimming happens before the lookup, so " item_no " is matched as "item_no".
            order = order.Trim();
            IEnumerable<string> propNames = type.GetProperties().AsEnumerable().Select(p => p.Name);
            // The comparison against property names is exact and case-sensitive. For example,
            // "ITEM_NO" or a column the entity lacks both end up sorting by row_id, so
            // Expression.Property below never receives an unknown name.
            if (!propNames.Contains(order))
            {
                order = "row_id";
            }
            MemberExpression member = Expression.Property(param, order);
            PropertyInfo prop = type.GetProperty(order);
            Type propType = prop.PropertyType;
            Expression<Func<t_pf_sheet_detail, object>> expr;
            // Primitive and Nullable<> properties are handed to CreateDetailOrderByExpression.
            // Every other property becomes the lambda body directly, which works for reference
            // types such as string because they are assignable to object.
            if (propType.IsPrimitive || (propType.IsGenericType && propType.GetGenericTypeDefinition().Equals(typeof(Nullable<>))))
            {
                expr = CreateDetailOrderByExpression(order);
            }
            else
            {
                expr = Expression.Lambda<Func<t_pf_sheet_detail, object>>(member, param);
            }
            return expr;
        }
        #endregion
        /// <summary>
        /// 商品校验方法
        /// </summary>
        /// <param name="items">校验之前的商品列表</param>
        /// <param name="itemNo">录入或扫描条码或商品编号</param>
        /// <param name="validItems">校验之后的有效商品列表</param>
        /// <param name="msg">输入特定商品时可能返回的校验消息</param>
        /// <returns>校验后有效商品的数量，若是输入特定商品，则只含校验错误的消息</returns>
        protected override int ValidateItems(List<InnerItemInfo> items, string itemNo, out List<InnerItemInfo> validItems, ref string msg)
        {
            validItems = new List<InnerItemInfo>();

            // A null candidate list is treated the same as an empty one.
            List<InnerItemInfo> its = items ?? new List<InnerItemInfo>();

            #region 获取不到商品资料
            if (its.Count == 0)
            {
                // msg is set only on the paths that return 0. A successful validation leaves
                // whatever the caller passed in.
                msg = string.Format("商品【{0}】不存在或无效！", itemNo);
                return 0;
            }
            #endregion

            #region 精确匹配检查
            //商品状态（状态正常）
            //是否管理库存（管理库存）


            if (its.Count == 1)
            {
                // A single candidate counts as an exact match and gets a specific reason when it
                // fails. The checks run in order: status must be "1", item_stock must be "1", then
                // sale_flag must not be "3" and must not be "2". The first failure sets msg and
                // returns 0.
                InnerItemInfo item = its.First();
                if (item.status != "1")
                {
                    msg = string.Format("商品【{0}】不允许采购！", itemNo);
                    return 0;
                }

                if (item.item_stock != "1")
                {
                    msg = string.Format("商品【{0}】不管理库！", itemNo);
                    return 0;
                }
                //停购的不能单据做采购处理
                if (item.sale_flag == "3")
                {
                    msg = string.Format("商品【{0}】已停购！", itemNo);
                    return 0;
                }
                //淘汰的不能单据做采购处理
                if (item.sale_flag == "2")
                {
                    msg = string.Format("商品【{0}】已淘汰！", itemNo);
                    return 0;
                }
            }
            #endregion

            #region 非精确匹配检查
            // Every path that reaches here, including a single candidate that passed the checks
            // above, keeps only items with sale_flag other than "2" and "3" and with item_stock
            // "1". For example, three candidates stocked as "1" with sale_flag "1", "2" and "3"
            // leave one valid item, so the method returns 1.
            validItems = its.Where(e => e.sale_flag != "2" && e.sale_flag != "3" && e.item_stock == "1").ToList();
            if (validItems.Count == 0)
            {
                msg = "没有符合条件的商品！";
                return 0;
            }
            #endregion

            return validItems.Count;
        }
        /// <summary>
        /// 刷新扫描明细DTO，用单号查询明细时，补充一般查询不需要的特殊数据
        /// PS:单号查询不提供价格信息
        /// </summary>
        /// <param name="d"></param>
        protected override void RefreshScanDetailDTO(PFDetailDTO d)
        {
        }
        /// <summary>
        /// 刷新进价处理商品信息项，用于单据打印预览情况下绑定商品信息项信息（肯定不是调用CompletePriceInfo方法来绑定）
        /// PS:预览打印时不能提供价格信息
        /// </summary>
        /// <param name="d"></param>
        protected override void RefreshItemDTO(PFItemDTO d)
        {
        }
        /// <summary>
        /// 分页获取单据明细
        /// </summary>
        public override List<PFDetailDTO> GetDetails(string sheetNo, int? pageIndex, int? pageSize, string sort, bool asc, out int total)
        {
            // A null pageIndex or pageSize is accepted. Given values must satisfy pageIndex >= 0
            // and pageSize > 0, otherwise the argument exceptions below are thrown.
            if (string.IsNullOrEmpty(sheetNo))
            {
                throw new ArgumentNullException("sheetNo");
            }
            if (pageIndex.HasValue && pageIndex.Value < 0)
            {
                throw new ArgumentOutOfRangeException("pageIndex", string.Format(Message.ArgOutOfRange, ">=0"));
            }
            if (pageSize.HasValue && pageSize.Value <= 0)
            {
                throw new ArgumentOutOfRangeException("pageSize", string.Format(Message.ArgOutOfRange, ">0"));
            }
            List<PFDetailDTO> dtoLst = new List<PFDetailDTO>();
            // total is filled by GetInnerDetails, so it reflects its count rather than the number
            // of DTOs built for this page.
            IQueryable<t_pf_sheet_detail> details = GetInnerDetails(sheetNo, pageIndex, pageSize, sort, asc, out total);
            List<PFDetailDTO> dtos = GetDetailDTO(details, true);
            if (dtos != null && dtos.Any())
            {
                dtoLst.AddRange(dtos);
            }
            // OrderByDetailDTOList is curried: it returns a function taking the sort name, which
            // returns a function taking the direction. This re-sorts only the DTOs already fetched
            // for this page, in memory.
            dtoLst = this.OrderByDetailDTOList(dtoLst)(sort)(asc);
            return dtoLst;
        }
        /// <summary>
        /// 按多个单号获取单据明细
        /// </summary>
        public override List<PFDetailDTO> GetDetails(List<string> sheetNo)
        {
            // Only a null list is rejected; an empty list is passed on to GetInnerDetails. Unlike
            // the paged overload, this result is returned without re-sorting.
            if (sheetNo == null)
            {
                throw new ArgumentNullException("sheetNo");
            }
            List<PFDetailDTO> dtoLst = new List<PFDetailDTO>();
            IQueryable<t_pf_sheet_detail> details = GetInnerDetails(sheetNo);
            List<PFDetailDTO> dtos = GetDetailDTO(details, true);
            if (dtos != null && dtos.Any())
            {
                dtoLst.AddRange(dtos);
            }
            return dtoLst;
        }
        public override List<PFDetailDTO> GetFooterDTO(List<PFDetailDTO> details)
        {
            List<PFDetailDTO> footer = new List<PFDetailDTO>();
            return footer;
        }
        /// <summary>
        /// 导出商品编号DataTable填充ID
        /// </summary>
        /// <param name="sheetNo"></param>
        /// <param name="dt"></param>
        /// <param name="error"></param>
        /// <returns></returns>
        public override bool Convert2ItemNoExportDataTable(string sheetNo, DataTable dt, ref string error)
        {
            // A sheet number made of whitespace is rejected here too, because it trims to empty.
            if (string.IsNullOrEmpty(sheetNo.Trim()))
            {
                error = "导出单据编号获取失败！";
                return false;
            }
            // The trimmed number is used for the lookup, so stray spaces around it do not cause a
            // miss.
            List<t_pf_sheet_detail> details = GetDetailBySheetNo(sheetNo.Trim(), true);
            if (details.Count == 0)
            {
                error = "没有查询到任何数据！";
                return false;
            }
            // Each detail contributes one row holding only its item_no, and Merge appends these
            // rows to the caller's table.
            dt.Merge(details.Select(d => new ExportItemNoDTO { item_no = d.item_no }).ToDataTable());
            // Rows.Count includes any rows dt already held before the merge, so a table that was
            // not empty on entry always passes this check.
            if (dt.Rows.Count == 0)
            {
                error = "没有查询到任何数据！";
                return false;
            }

            return true;
        }
    
        #region 维护状态

        /// <summary>
        /// 新增保存前的业务操作
        /// </summary>
        /// <param name="master">物理实体主信息</param>
        /// <param name="details">物理实体明细信息列表</param>
        /// <param name="operId">操作员编号</param>
        /// <param name="branchNo">操作员所属门店编号</param>
        protected void BeforeNewSave(t_pf_sheet_master master, List<t_pf_sheet_detail> details, string operId, string branchNo)
        {
        }
        /// <summary>
        /// 修改保存前的业务操作
        /// </summary>
        /// <param name="master">物理实体主信息</param>
        /// <param name="details">物理实体明细信息列表</param>
        /// <param name="addedDetails">物理实体明细新增信息列表</param>
        /// <param name="deletedDetails">物理实体明细删除信息列表</param>
        /// <param name="updatedDetails">物理实体明细更新信息列表</param>
        /// <param name="operId">操作员编号</param>
        /// <param name="branchNo">操作员所属门店编号</param>
        protected void BeforeUpdateSave(t_pf_sheet_master master, List<t_pf_sheet_detail> details, List<t_pf_sheet_detail> addedDetails, List<t_pf_sheet_detail> deletedDetails, List<t_pf_sheet_detail> updatedDetails, string operId, string branchNo)
        {
        }
        /// <summary>
        /// 修改保存后的业务操作
        /// </summary>
        /// <param name="master">物理实体主信息</param>
        /// <param name="details">物理实体明细信息列表</param>
        /// <param name="addedDetails">物理实体明细新增信息列表</param>
        /// <param name="deletedDetails">物理实体明细删除信息列表</param>
        /// <param name="updatedDetails">物理实体明细更新信息列表</param>
        /// <param name="operId">操作员编号</param>
        /// <param name="branchNo">操作员所属门店编号</param>
        /// <param name="err"></param>
        /// <returns></returns>
        protected virtual bool AfterUpdateSave(t_pf_sheet_master master, List<t_pf_sheet_detail> details, List<t_pf_sheet_detail> addedDetails, List<t_pf_sheet_detail> deletedDetails, List<t_pf_sheet_detail> updatedDetails, string operId, string branchNo, ref string err)
        {
            return true;
        }


        /// <summary>
        /// 审核前的业务操作
        /// </summary>
        /// <param name="master">物理实体主信息</param>
        /// <param name="details">物理实体明细信息列表</param>
        /// <param name="operId">操作员编号</param>
        /// <param name="branchNo">操作门店编号</param>
        /// <param name="err">返回错误信息</param>
        /// <returns></returns>
        protected virtual bool BeforeApprove(t_pf_sheet_master master, List<t_pf_sheet_detail> details, string operId, string branchNo, ref string err)
        {
            #region 审批状态
            // The procedure receives the two-character sheet prefix as @sheet_id and the full
            // sheet number as @sheet_no. Substring(0, 2) throws ArgumentOutOfRangeException for a
            // sheet_no shorter than two characters.
            SqlParameter[] approveParam = new SqlParameter[] {
                            new SqlParameter("@sheet_id", SqlDbType.VarChar,2),
                            new SqlParameter("@sheet_no", SqlDbType.VarChar,20) };
            approveParam[0].Value = master.sheet_no.Substring(0, 2);
            approveParam[1].Value = master.sheet_no;

            #region 促销例外逻单据进入可以取消审批判断

            // Sheets whose number starts with "CF" skip the approval-status query entirely and may
            // always be audited from this hook's side.
            if (master.sheet_no.Substring(0, 2) == "CF")
            {
                return true;
            }

            #endregion

            // Each row returned by pr_get_sheet_status is mapped to an AuditTabResult. An empty
            // result skips the loop, and the method returns true.
            List<AuditTabResult> list = base.Repository.Database.SqlQuery<AuditTabResult>("exec pr_get_sheet_status @sheet_id,@sheet_no", approveParam).ToList();
            string err_code = "";
            string approve_flag = "";
            string audit_status = "";
            // Rows are checked in order and the first blocking row decides the result. err "-1"
            // means no approval data was found. audit_status "0" or "1" moves on to the next row,
            // "2" blocks as rejected, and "3" or "4" block as not yet finished. Any other status
            // also moves on. For example, rows with statuses "1" and then "3" return false with
            // the not-finished message.
            foreach (AuditTabResult row in list)
            {
                err_code = row.err.ToString();
                approve_flag = row.approve_flag.ToString();
                audit_status = row.audit_status.ToString();
                if (err_code == "-1")
                {
                    err = "获取审批状态异常，未找到【" + master.sheet_no + "】相关审批判断信息！";
                    return false;

                }
                else if (audit_status == "0" || audit_status == "1")//未审批或者审批通过
                {
                    continue;
                }
                else if (audit_status == "2")
                {
                    err = "审批不通过，不能进行审核！";
                    return false;
                }
                else if (audit_status == "3")
                {
                    err = "审批还没完成，不能进行审核！";
                    return false;
                }
                else if (audit_status == "4")
                {
                    err = "审批还没完成，不能进行审核！";
                    return false;
                }
            }
            #endregion
            return true;
        }

        /// <summary>
        /// 审核后的业务操作
        /// </summary>
        /// <param name="master">物理实体主信息</param>
        /// <param name="details">物理实体明细信息列表</param>
        /// <param name="operId">操作员编号</param>
        /// <param name="branchNo">操作员所属门店编号</param>
        /// <param name="err">返回错误信息</param>
        /// <returns></returns>
        protected virtual bool AfterApprove(t_pf_sheet_master master, List<t_pf_sheet_detail> details, string operId, string branchNo, ref string err)
        {
            return true;
        }


        /// <summary>
        /// 作废前的业务操作
        /// </summary>
        /// <param name="master">物理实体主信息</param>
        /// <param name="details">物理实体明细信息列表</param>
        /// <param name="operId">操作员编号</param>
        /// <param name="branchNo">操作员所属门店编号</param>
        protected virtual void BeforeStop(t_pf_sheet_master master, List<t_pf_sheet_detail> details, string operId, string branchNo)
        {
        }
        /// <summary>
        /// 作废后回填主DTO（新的时间戳）
        /// </summary>
        /// <param name="mstDTO"></param>
        /// <param name="master"></param>
        /// <param name="operId"></param>
        /// <param name="operName"></param>
        /// <param name="branchNo"></param>
        /// <param name="branchName"></param>
        protected override void DealStopReturnMasterDTO(PFMasterDTO mstDTO, t_pf_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            // Only time_stamp is copied back from the stopped master; all other fields of mstDTO
            // stay as the caller supplied them.
            mstDTO.time_stamp = master.time_stamp;
        }
        /// <summary>
        /// 作废后的业务操作
        /// </summary>
        /// <param name="master">物理实体主信息</param>
        /// <param name="details">物理实体明细信息列表</param>
        /// <param name="operId">操作员编号</param>
        /// <param name="branchNo">操作员所属门店编号</param>
        protected virtual void AfterStop(t_pf_sheet_master master, List<t_pf_sheet_detail> details, string operId, string branchNo)
        {
        }

        #endregion
    }
}
