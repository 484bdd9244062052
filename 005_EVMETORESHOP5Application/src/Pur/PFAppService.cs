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
    public class PFAppService : PFBusinessAppService<PFMasterDTO, PFDetailDTO, PFOrderDTO, t_pf_sheet_master, t_pf_sheet_detail>
    {
        private ISheetNoService _sheetNoSrv = new SheetNoService();
        private ISysSettingService _sysSrv = new SysSettingService();
        private IOperGrantService _grantSrv = new OperGrantService();
        private IPOSetting _poSetSrv = new POSetting();

        /// <summary>
        /// This static flag is shared by every instance and thread in the process.
        /// </summary>
        private static bool _isItemExactMatch = false;

        private ICache _cache = new Cache();
        /// <summary>
        /// 构造函数
        /// </summary>
        public PFAppService() : base(new PFValidator())
        {
        }


        #region 明细录入
        /// <summary>
        /// 明细录入选择商品Where条件
        /// </summary>
        /// <param name="dicQueryParams"></param>
        /// <returns></returns>
        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateOnItemEnterWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            return this.CreateBaseWhereExpr(dicQueryParams);
        }
        /// <summary>
        /// 明细录入填充价格信息
        /// </summary>
        /// <param name="item"></param>
        /// <param name="stockNo"></param>
        /// <param name="queryParams"></param>
        /// <param name="curOperId"></param>
        /// <param name="curBranchNo"></param>
        protected override void CompletePriceInfo(DistinctInnerItemInfo item, string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo)
        {
            // This cast requires "supplyNo" to be present and to hold a string or null. A missing
            // key throws KeyNotFoundException, and a non-string value throws InvalidCastException.
            string supNo = (string)queryParams["supplyNo"];

            List<PriceDTO> priceLst = GetValidPrice(stockNo, supNo, new List<string> { item.item_no });
            // When no valid price is found, the item keeps the price it already had instead of
            // being set to zero.
            if (priceLst.Any())
            {
                item.price = priceLst.First().price;
            }
            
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
            List<string> itemLst = items.Select(p => p.item_no).ToList();
            // A missing supplyNo key falls back to an empty supplier number, unlike the
            // single-item overload above, which indexes the key directly and throws
            // KeyNotFoundException when it is absent.
            string supNo = (queryParams.ContainsKey("supplyNo") == false) ? ""
                                                                      : Convert.ToString(queryParams["supplyNo"]);
            List<PriceDTO> priceLst = GetValidPrice(stockNo, supNo, itemLst);
            items.ForEach(p => {
                string itemNo = p.item_no;
                // Every item must have a matching price row, or First throws
                // InvalidOperationException. This relies on GetValidPrice returning one entry per
                // requested item, even when no supplier price exists.
                p.price = priceLst.First(s => s.item_no == p.item_no).price;
            });
        }
        #endregion


        #region 明细导入
        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateImportDataWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            return this.CreateBaseWhereExpr(dicQueryParams);
        }

        protected override void RefreshImportDetailDTO(PFDetailDTO detDTO)
        {
        }

        
        protected override void RefreshImportDetailDTO(PFDetailDTO detDTO, List<ImportColumnMap> columnMaps, DataRow importData)
        {
            foreach (ImportColumnMap columnMap in columnMaps)
            {
                switch (columnMap.dest)
                {
                    case "new_price":
                        // Only a mapped "new_price" column is imported, and every other
                        // destination column is ignored. TryDec decides how blank or non-numeric
                        // cells are converted.
                        detDTO.new_price = importData[columnMap.source].TryDec(); 
                        break;
                }
            }
        }
        #endregion


        #region 商品转DTO
        protected override PFItemDTO Convert2ItemDTO(DistinctInnerItemInfo item)
        {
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
            ParameterExpression param = Expression.Parameter(typeof(t_pf_sheet_detail));
            Type type = typeof(t_pf_sheet_detail);
            // An empty or unknown sort field falls back to row_id. Only real property names of
            // t_pf_sheet_detail reach Expression.Property, so a bad client value cannot make it
            // throw.
            if (string.IsNullOrEmpty(order))
            {
                order = "row_id";
            }
            order = order.Trim();
            IEnumerable<string> propNames = type.GetProperties().AsEnumerable().Select(p => p.Name);
            if (!propNames.Contains(order))
            {
                order = "row_id";
            }
            MemberExpression member = Expression.Property(param, order);
            PropertyInfo prop = type.GetProperty(order);
            Type propType = prop.PropertyType;
            Expression<Func<t_pf_sheet_detail, object>> expr;
            // Primitive and Nullable<> properties go through CreateDetailOrderByExpression,
            // because a value-type member would need boxing to fit Func<..., object>.
            // Reference-type members such as strings can be used directly.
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
        protected override PFDetailDTO Convert2TDetailDTO(DistinctInnerItemInfo item)
        {
            PFDetailDTO d = new PFDetailDTO()
            {
                item_no = item.item_no,
                item_name = item.item_name,
                item_subno = item.item_subno,
                item_supcust = item.item_supcust,
                item_rem = item.item_rem,
                item_size = item.item_size,
                spec = item.purchase_spec,
                tax = item.purchase_tax,
                unit_no = item.unit_no,
                item_price = item.item_price,
                pro_code1 = item.pro_code1,
                pro_code2 = item.pro_code2,
                pro_code3 = item.pro_code3,
                pro_code4 = item.pro_code4,
                pro_code5 = item.pro_code5,
                pro_code6 = item.pro_code6,
                large_qty = 0,
                real_qty = 0,
                price = item.price ?? 0,
                cost_price = item.avg_cost ?? 0,
                sub_amt = 0,
                tax_amt = 0
            };
            // The old and new prices both start from the current purchase price, so a fresh detail
            // row shows no price change until the user edits new_price. For example, a price of
            // 12.50 gives old_price 12.50 and new_price 12.50.
            d.new_price = d.price;
            d.old_price = d.price;
            return d;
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

            // A null item list is treated like an empty one and produces the "does not exist"
            // message instead of throwing.
            List<InnerItemInfo> its = items ?? new List<InnerItemInfo>();

            #region 获取不到商品资料
            if (its.Count == 0)
            {
                msg = string.Format("商品【{0}】不存在或无效！", itemNo);
                return 0;
            }
            #endregion

            #region 精确匹配检查
            //商品状态（状态正常）
            //是否管理库存（管理库存）


            if (its.Count == 1)
            {
                InnerItemInfo item = its.First();
                // For a single match, the status must be "1" and stock must be managed ("1"). A
                // sale_flag of "3" means purchasing has stopped, and "2" means the item is
                // discontinued. Each failure returns 0 with a message naming the entered code.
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
            // The multi-match filter drops discontinued and stopped items and items whose stock is
            // not managed. It does not check status, so an item with a status other than "1" can
            // still pass when several items match.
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
            if (string.IsNullOrEmpty(sheetNo))
            {
                throw new ArgumentNullException("sheetNo");
            }
            // A null pageIndex or pageSize is allowed here, while a zero pageSize is rejected. How
            // a null value pages is decided by GetInnerDetails.
            if (pageIndex.HasValue && pageIndex.Value < 0)
            {
                throw new ArgumentOutOfRangeException("pageIndex", string.Format(Message.ArgOutOfRange, ">=0"));
            }
            if (pageSize.HasValue && pageSize.Value <= 0)
            {
                throw new ArgumentOutOfRangeException("pageSize", string.Format(Message.ArgOutOfRange, ">0"));
            }
            List<PFDetailDTO> dtoLst = new List<PFDetailDTO>();
            // GetInnerDetails pages and sorts at the database. The resulting DTO list is sorted
            // again in memory with the same field and direction, so the order holds after
            // conversion.
            IQueryable<t_pf_sheet_detail> details = GetInnerDetails(sheetNo, pageIndex, pageSize, sort, asc, out total);
            List<PFDetailDTO> dtos = GetDetailDTO(details, true);
            if (dtos != null && dtos.Any())
            {
                dtoLst.AddRange(dtos);
            }
            dtoLst = this.OrderByDetailDTOList(dtoLst)(sort)(asc);
            return dtoLst;
        }
        public override string GenerateItemNoExportFileName(string sheetNo)
        {
            string fileName = base.GenerateItemNoExportFileName(sheetNo);
            fileName = "促销进价单" + fileName;
            return fileName;
        }
        public override string GenerateItemDetailsExportFileName(string sheetNo)
        {
            string fileName = base.GenerateItemDetailsExportFileName(sheetNo);
            fileName = "促销进价单" + fileName;
            return fileName;
        }
        protected override PFMasterDTO GetMasterDTO(t_pf_sheet_master master)
        {
            return new PFMasterDTO();
        }
        /// <summary>
        /// 按多个单号获取单据明细
        /// </summary>
        public override List<PFDetailDTO> GetDetails(List<string> sheetNo)
        {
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
        /// 通过主DTO构造一个新的物理实体(新增用方法)
        /// </summary>
        protected override t_pf_sheet_master CreateNewMaster(PFMasterDTO dto, string operId, string branchNo)
        {
            if (dto == null) { return null; }

            t_pf_sheet_master m = new t_pf_sheet_master()
            {
                branch_no = branchNo,
                branch_list = dto.branch_list,
                start_date = dto.start_date,
                end_date = dto.end_date,
                memo = dto.memo,
                supcust_no = dto.sup_no,
                oper_date = DateTime.Now,
                oper_id = operId,
                time_stamp = dto.time_stamp,
                sheet_no = _sheetNoSrv.GetSheetNo("PF", branchNo),
                branch_flag = branchNo,
                approve_flag = ApproveFlag.NotApproved,
                order_status = OrderStatus.Not,
                trans_no = "PF",
                audit_status = "0"
            };

            return m;
        }
        protected override void DealNewReturnMasterDTO(PFMasterDTO mstDTO, t_pf_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.sheet_no = master.sheet_no;
            mstDTO.oper_id = operId;
            mstDTO.oper_name = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.sheet_amt = master.sheet_amt;
            mstDTO.print_num = master.print_num;
        }
        protected override void DealUpdateReturnMasterDTO(PFMasterDTO mstDTO, t_pf_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.time_stamp = master.time_stamp;
        }
        /// <summary>
        /// 通过主DTO构造一个新的物理实体(更新用方法)
        /// </summary>
        protected override t_pf_sheet_master CreateUpdateMaster(PFMasterDTO dto, string operId, string branchNo)
        {
            // This update entity leaves out oper_id and oper_date. Approval is reset to
            // NotApproved, so any edit puts the sheet back into the unapproved state.
            t_pf_sheet_master m = new t_pf_sheet_master()
            {
                sheet_no = dto.sheet_no,
                branch_list = dto.branch_list,
                memo = dto.memo,
                supcust_no = dto.sup_no,
                time_stamp = dto.time_stamp,
                approve_flag = ApproveFlag.NotApproved,
                branch_flag = branchNo,
                start_date = dto.start_date,
                end_date = dto.end_date,
                branch_no = branchNo
            };
            return m;
        }
        /// <summary>
        /// 通过主DTO构造一个新的物理实体(审核用方法)
        /// </summary>
        protected override t_pf_sheet_master CreateApproveMaster(PFMasterDTO dto, string operId, string branchNo)
        {
            if (dto == null) { return null; }

            t_pf_sheet_master m = new t_pf_sheet_master()
            {
                sheet_no = dto.sheet_no,
                time_stamp = dto.time_stamp,
                confirm_man = operId,
                work_date = DateTime.Now,
                approve_flag = ApproveFlag.Approved,
                supcust_no = dto.sup_no
            };
            return m;
        }
        protected override void DealApproveReturnMasterDTO(PFMasterDTO mstDTO, t_pf_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.work_date = master.work_date;
            mstDTO.confirm_man = operId;
            mstDTO.confirm_manName = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.isApproved = true;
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
            // A null sheetNo throws NullReferenceException at Trim before this empty check. The
            // check only catches blank or whitespace-only numbers.
            if (string.IsNullOrEmpty(sheetNo.Trim()))
            {
                error = "导出单据编号获取失败！";
                return false;
            }
            List<t_pf_sheet_detail> details = GetDetailBySheetNo(sheetNo.Trim(), true);
            if (details.Count == 0)
            {
                error = "没有查询到任何数据！";
                return false;
            }
            // The export rows are merged into the caller's table instead of replacing it, so any
            // rows already in dt are kept. The second empty check covers a merge that adds
            // nothing.
            dt.Merge(details.Select(d => new ExportItemNoDTO { item_no = d.item_no }).ToDataTable());
            if (dt.Rows.Count == 0)
            {
                error = "没有查询到任何数据！";
                return false;
            }

            return true;
        }
        /// <summary>
        /// 通过明细DTO构造一个新的物理实体(EX用方法)
        /// </summary>
        /// <param name="sheetNo"></param>
        /// <param name="dto"></param>
        /// <param name="isSub">isSub标志影响若金额有成员时的小计</param>
        /// <returns></returns>
        protected override t_pf_sheet_detail CreateDetail(string sheetNo, PFDetailDTO dto, bool isSub = true)
        {
            t_pf_sheet_detail d =new t_pf_sheet_detail()
            {
                flow_id = dto.flow_id,
                row_id = dto.row_id,
                item_no = dto.item_no,
                new_price = dto.new_price,
                old_price = dto.old_price,
                sheet_no = sheetNo
            };
            return d;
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
        /// 保存新增单据
        /// </summary>
        /// <param name="master"></param>
        /// <param name="details"></param>
        /// <param name="operId"></param>
        /// <param name="branchNo"></param>
        /// <param name="err"></param>
        /// <returns></returns>
        protected bool SaveNew(t_pf_sheet_master master, List<t_pf_sheet_detail> details, string operId, string branchNo, ref string err)
        {
            try
            {
                if (details != null && details.Count > 0)
                {
                    // Details are saved before the master, and each save is separate. If the
                    // master save fails, the details already saved stay in place, and the method
                    // returns false with only the exception message.
                    base.Repository.Add<t_pf_sheet_detail>(details);
                    base.Repository.Save();
                }

                base.Repository.Add<t_pf_sheet_master>(master);
                base.Repository.Save();

                return true;

            }
            catch (Exception ex)
            {
                err = ex.Message;
                return false;
            }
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
        /// 获取修改时允许更新字段
        /// </summary>
        /// <returns></returns>
        protected List<Expression<Func<t_pf_sheet_detail, object>>> GetDetailUpdateProperties()
        {
            // Only item_no and the two prices are written back for updated rows. The row and flow
            // ids and the sheet number keep their stored values.
            return new List<Expression<Func<t_pf_sheet_detail, object>>>() { e => e.item_no, e => e.old_price, e => e.new_price };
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
            SqlParameter[] approveParam = new SqlParameter[] {
                            new SqlParameter("@sheet_id", SqlDbType.VarChar,2),
                            new SqlParameter("@sheet_no", SqlDbType.VarChar,20) };
            // Only the first two characters of the sheet number go to the stored procedure as
            // @sheet_id, matching the VarChar(2) size. Substring throws if sheet_no is null or
            // shorter than two characters, so the master must carry a full sheet number here.
            approveParam[0].Value = master.sheet_no.Substring(0, 2);
            approveParam[1].Value = master.sheet_no;

            #region 促销例外逻单据进入可以取消审批判断

            // Sheet numbers starting with "CF" skip the approval-status check entirely and may
            // always be approved. The test runs after the parameters are built, so the
            // short-length failure above still applies to them.
            if (master.sheet_no.Substring(0, 2) == "CF")
            {
                return true;
            }

            #endregion

            // Each row returned by pr_get_sheet_status is checked in order, and the first blocking
            // row ends the loop. An empty result set passes the check and lets approval go ahead.
            List<AuditTabResult> list = base.Repository.Database.SqlQuery<AuditTabResult>("exec pr_get_sheet_status @sheet_id,@sheet_no", approveParam).ToList();
            string err_code = "";
            string approve_flag = "";
            string audit_status = "";
            foreach (AuditTabResult row in list)
            {
                // Calling ToString on these columns throws if the procedure returns a null for any
                // of them.
                err_code = row.err.ToString();
                approve_flag = row.approve_flag.ToString();
                audit_status = row.audit_status.ToString();
                // An err value of "-1" means no approval record was found for this sheet, and it
                // blocks approval. Any other err value is ignored, and only audit_status decides.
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
        /// 通过主DTO构造一个新的物理实体(作废用方法)
        /// </summary>
        /// <param name="dto"></param>
        /// <param name="operId"></param>
        /// <param name="branchNo"></param>
        /// <returns></returns>
        protected override t_pf_sheet_master CreateStopMaster(PFMasterDTO dto, string operId, string branchNo)
        {
            if (dto == null) { return null; }

            t_pf_sheet_master m = new t_pf_sheet_master()
            {
                sheet_no = dto.sheet_no,
                supcust_no = dto.sup_no,
                time_stamp = dto.time_stamp,
                approve_flag = "3",
                order_status = OrderStatus.Stop
            };

            return m;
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
