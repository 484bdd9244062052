/*
 * Saves and queries VIP special-price sheets, each made of a master row plus detail (item) rows
 * and branch rows that share the master's sheet_no. Insert and Modify build all three entity sets
 * from the incoming DTO, then run the before-hook, validation, save and after-hook inside one
 * database transaction, and finally rebuild the returned DTO from the saved entities. On both
 * paths, validation rejects an unknown member type unless it is "ALL" and then defers to the base
 * rules. Failures come back through the ref error string as a null result, except a null argument,
 * which is thrown. The query side pages master rows or detail rows through Repository.Query and
 * then maps them to list DTOs.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.Vip.Contract;
using EVMETOR.ESHOP5.Domain.Vip.Implement;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public partial class VSAppService : BaseDataAppService<VSMasterDTO, t_rm_vip_speprice_master>
    {

        /// <summary>
        /// Each service instance gets its own SheetNoService and VBValidator, assigned after the
        /// base constructor has run.
        /// </summary>
        public VSAppService()
            : base()
        {
            _sheetNoSrv = new SheetNoService();
            _vbValidator = new VBValidator();
        }

        #region 会员专柜-保存报头
        #region 数据Enttity与DTO转换

        /// <summary>
        /// Only ItemNo and SheetNo are projected. The Select stays part of the query, and ToList
        /// executes it.
        /// </summary>
        protected List<VSDetailDTO> GetDetailDto(IQueryable<t_rm_vip_speprice_detail> details)
        {
            return details.Select(u => new VSDetailDTO
            {
                ItemNo = u.item_no,
                SheetNo = u.sheet_no
            }).ToList();
        }


        public List<VSDetailDTO> GetFooterDTO(List<VSDetailDTO> details)
        {
            var dtos = new List<VSDetailDTO>();
            return dtos;
        }

        /// <summary>
        /// 获取专柜价格单号下实际参与的部门
        /// </summary>
        /// <param name="planNo"></param>
        /// <returns></returns>
        public List<string> QueryBranchList(string planNo)
        {
            // Returns the branch_no of every branch row stored for the sheet, in stored order,
            // with duplicates kept. An unknown sheet gives an empty list.
            return Repository.t_rm_vip_speprice_branch.Where(u => u.sheet_no == planNo).Select(u => u.branch_no).ToList();
        }
        #endregion

        #region 新增
        protected override bool ValidateBeforeInsert(t_rm_vip_speprice_master entity, string operId, string operName, string branchNo, string branchName, ref string message)
        {
            #region 检查会员类型
            // The literal "ALL" skips the lookup. Any other value must match a
            // t_rm_vip_type.type_id; if zero rows match, the message names the value and
            // validation fails.
            if (entity.vip_type != "ALL")
            {
                var query = Repository.t_rm_vip_type.Where(l => l.type_id == entity.vip_type);
                if (query.Count() <= 0)
                {
                    message = string.Format("会员等级【{0}】不存在！", entity.vip_type);
                    return false;
                }
            }
            #endregion

            // Base validation runs only after the member-type check has passed.
            return base.ValidateBeforeInsert(entity, operId, operName, branchNo, branchName, ref message);
        }

        /// <summary>
        /// 创建专柜价格单报头和报体
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public override VSMasterDTO Insert(VSMasterDTO data, string operId, string operName, string branchNo, string branchName, ref string error)
        {
            // A null DTO is thrown before the try block, so it reaches the caller as an exception
            // instead of an error message.
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }
            try
            {

                // 创建Entity
                var entity = CreateNewMaster(data, operId, branchNo);
                // Details and branches are built before the transaction starts and are all keyed
                // to the sheet_no that CreateNewMaster produced. If this throws (for example, when
                // data.details is null), the outer catch turns it into the error string.
                var details = data.details.Select(d => CreateDetail(entity.sheet_no, d)).ToList();
                var branches = this.CreateBranches(data, entity.sheet_no);
                #region 事务处理
                // Hooks, validation and save share this one transaction, so a failure at any step
                // leaves none of their writes committed.
                using (var dbTrans = Repository.Database.BeginTransaction())
                {
                    try
                    {
                        // These checks sit inside the inner try, so a missing operId or branchNo
                        // is caught, rolled back and reported through error, never thrown.
                        if (string.IsNullOrEmpty(operId)) { throw new ArgumentNullException("operId"); }
                        if (string.IsNullOrEmpty(branchNo)) { throw new ArgumentNullException("branchNo"); }

                        #region 新增前处理
                        // BeforeInsert runs first, so validation sees the entity as the hook left
                        // it.
                        BeforeInsert(entity, operId, operName, branchNo, branchName);

                        // 验证
                        if (!ValidateBeforeInsert(entity, operId, operName, branchNo, branchName, ref error))
                        {
                            dbTrans.Rollback();
                            return default(VSMasterDTO);
                        }
                        #endregion
                        #region 保存
                        // A false result returns without calling Commit. Leaving the using block
                        // then disposes the uncommitted transaction.
                        if (!SaveNewEntity(entity, details, branches, operId, branchNo, ref error))
                        {
                            return default(VSMasterDTO);
                        }
                        #endregion
                        #region 新增后处理
                        AfterInsert(entity, operId, operName, branchNo, branchName);
                        // Commit comes after AfterInsert, so an exception thrown in that hook also
                        // rolls back the saved rows.
                        dbTrans.Commit();
                    }
                    #endregion
                    catch (Exception ex)
                    {
                        // The inner catch covers work inside the transaction. The outer catch
                        // covers entity building before it, and both return null with the
                        // exception message.
                        dbTrans.Rollback();
                        error = ex.Message;
                        return null;
                    }
                }
                #endregion

                // Runs only after a successful commit. The caller's DTO is replaced by one built
                // from the saved entities.
                DealReturnDtoAfterSave(ref data, entity, branches, details);
                return data;
            }
            catch (Exception ex)
            {
                error = ex.Message;
                return null;
            }
        }

        /// <param name="dto">重新生成Dto</param>
        /// <param name="entity"></param>
        /// <param name="branches"></param>
        /// <param name="details"></param>
        protected void DealReturnDtoAfterSave(ref VSMasterDTO dto, t_rm_vip_speprice_master entity, List<t_rm_vip_speprice_branch> branches, List<t_rm_vip_speprice_detail> details)
        {
            // Because dto is passed by ref, the caller's variable now points to this newly built
            // DTO.
            dto = GetMasterDto(entity);
            var branchNos = branches.Select(u => u.branch_no).ToList();
            // Branch names come from t_bd_branch_info. A branch number with no matching info row
            // is left out of BranchNoList.
            var branchNosInfo = Repository.t_bd_branch_info.Where(u => branchNos.Contains(u.branch_no)).Select(u => new VSMasterDTO.BranchInfo { BranchNo = u.branch_no, BranchName = u.branch_name }).ToList();

            dto.BranchNoList = branchNosInfo;

            // Only SheetNo and ItemNo are carried back into the returned details.
            dto.details = details.Select(u => new VSDetailDTO
            {
                SheetNo = u.sheet_no,
                ItemNo = u.item_no
            }).ToList();

        }

        #endregion

        #region 修改
        /// <summary>
        /// Same member-type rule as on insert, applied before the base modify validation.
        /// </summary>
        protected override bool ValidateBeforeModify(t_rm_vip_speprice_master entity, string operId, string operName, string branchNo, string branchName, ref string message)
        {
            #region 检查会员类型
            if (entity.vip_type != "ALL")
            {
                var query = Repository.t_rm_vip_type.Where(l => l.type_id == entity.vip_type);
                if (query.Count() <= 0)
                {
                    message = string.Format("会员等级【{0}】不存在！", entity.vip_type);
                    return false;
                }
            }
            #endregion

            return base.ValidateBeforeModify(entity, operId, operName, branchNo, branchName, ref message);
        }

        /// <summary>
        /// Unlike Insert, this has no inner catch and no operId/branchNo checks. An exception
        /// inside the using block leaves without Commit, and the outer catch returns null with the
        /// message.
        /// </summary>
        public override VSMasterDTO Modify(VSMasterDTO data, string operId, string operName, string branchNo, string branchName, ref string error)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }

            try
            {
                // 创建Entity
                var entity = CreateUpdateEntity(data, operId, branchNo);
                var details = data.details.Select(d => CreateDetail(entity.sheet_no, d)).ToList();
                var branches = this.CreateBranches(data, entity.sheet_no);
                #region 事务处理
                using (var dbTrans = Repository.Database.BeginTransaction())
                {

                    #region 修改前处理
                    // BeforeModify runs before validation, so validation sees the hook's changes.
                    BeforeModify(entity, operId, operName, branchNo, branchName);

                    // 验证
                    if (!ValidateBeforeModify(entity, operId, operName, branchNo, branchName, ref error))
                    {
                        dbTrans.Rollback();
                        return default(VSMasterDTO);
                    }
                    #endregion
                    #region 保存
                    // SaveUpdate's result is not inspected. It always returns true here, and
                    // failures show up as exceptions.
                    SaveUpdate(entity, branches, details, operId, branchNo, ref error);
                    #endregion
                    #region 修改后处理
                    AfterModify(entity, operId, operName, branchNo, branchName);
                    dbTrans.Commit();
                    #endregion
                }
                #endregion

                DealReturnDtoAfterSave(ref data, entity, branches, details);
                return data;
            }
            catch (Exception ex)
            {
                error = ex.Message;
                return default(VSMasterDTO);
            }
        }


        /// <summary>
        /// Replaces the sheet's children instead of diffing them. Example: stored items A,B and new
        /// details B,C → rows A and B are removed, B and C are added. Branches are replaced the
        /// same way, and then the master is updated. Each Save is a separate call, and the caller's
        /// transaction makes them succeed or fail together.
        /// </summary>
        protected bool SaveUpdate(t_rm_vip_speprice_master master, List<t_rm_vip_speprice_branch> branches, List<t_rm_vip_speprice_detail> details, string operId, string branchNo, ref string err)
        {
            var oldItems = Repository.t_rm_vip_speprice_detail.Where(u => u.sheet_no == master.sheet_no).AsNoTracking().ToList();
            Repository.Remove<t_rm_vip_speprice_detail>(oldItems);
            Repository.Add<t_rm_vip_speprice_detail>(details);
            Repository.Save();

            var oldBranchs = Repository.t_rm_vip_speprice_branch.Where(u => u.sheet_no == master.sheet_no).AsNoTracking().ToList();
            Repository.Remove<t_rm_vip_speprice_branch>(oldBranchs);
            Repository.Add<t_rm_vip_speprice_branch>(branches);
            Repository.Save();

            Repository.Update<t_rm_vip_speprice_master>(master);
            Repository.Save();

            return true;
        }
        #endregion

        /// <summary>
        /// 批准专柜价格单
        /// </summary>
        /// <param name="planNoList"></param>
        /// <param name="operId"></param>
        /// <param name="operName"></param>
        /// <param name="branchNo"></param>
        /// <param name="branchName"></param>
        /// <param name="error"></param>
        /// <returns></returns>
        public bool ApproveSheet(List<string> planNoList, string operId, string operName, string branchNo, string branchName, ref string error)
        {
            // A null list is thrown. The two-argument ApproveSheet overload runs inside a
            // transaction that commits only if it returns normally. Here error gets ex.ToString(),
            // which includes the stack trace, not just the message.
            if (planNoList == null)
            {
                throw new ArgumentNullException("planNoList");
            }
            try
            {
                using (var trans = Repository.Database.BeginTransaction())
                {
                    ApproveSheet(planNoList, operId);
                    trans.Commit();
                }

                return true;
            }
            catch (Exception ex)
            {
                error = ex.ToString();
                return false;
            }
        }

        #endregion

        #region 创建报体

        #endregion

        #region --- 以下方法暂未修改 -------
        #region 报头新增，修改，删除
        #endregion

        #region 获取报头
        /// <summary>
        /// Both paging arguments may be null. When given, pageIndex must be at least 0 and pageSize
        /// at least 1, otherwise ArgumentOutOfRangeException is thrown.
        /// </summary>
        public List<VSOrderDTO> GetOrders(List<Expression<Func<t_rm_vip_speprice_master, bool>>> wheres, int? pageIndex, int? pageSize,
            Expression<Func<VSOrderDTO, object>> orderBy, bool asc, out int total)
        {
            if (pageIndex.HasValue && pageIndex.Value < 0)
            {
                throw new ArgumentOutOfRangeException("pageIndex", string.Format(Message.ArgOutOfRange, ">=0"));
            }

            if (pageSize.HasValue && pageSize.Value <= 0)
            {
                throw new ArgumentOutOfRangeException("pageSize", string.Format(Message.ArgOutOfRange, ">0"));
            }

            var orders = new List<VSOrderDTO>();

            // Repository.Query applies the filters, the oper_date ordering and the paging, and
            // reports the total through out.
            var orderQueryable = Repository.Query<t_rm_vip_speprice_master, DateTime?>(
                    wheres, u => u.oper_date, false, pageIndex, pageSize, out total);

            // GetOrderDTO has already materialized the page, so orderBy re-sorts only this page in
            // memory. Example: with pageSize 20 and orderBy SheetNo ascending, only those 20 rows
            // are reordered.
            var orderDTOList = GetOrderDTO(orderQueryable);
            if (orderBy != null)
            {
                orderDTOList = asc ? orderDTOList.OrderBy(orderBy) : orderDTOList.OrderByDescending(orderBy);
            }
            var list = orderDTOList.ToList();
            if (list.Count > 0)
            {
                orders.AddRange(list);
            }

            return orders;
        }

        /// <summary>
        /// 特价单主表转换为列表行
        /// </summary>
        private IQueryable<VSOrderDTO> GetOrderDTO(IQueryable<t_rm_vip_speprice_master> masters)
        {
            // ToList runs the database query. The mapping and the AsQueryable wrapper then work
            // over in-memory objects. A null oper_date becomes DateTime.MinValue. An approve_flag
            // that is neither Approved nor Stopped leaves both flags false.
            return masters.ToList().Select(u => new VSOrderDTO
            {
                SheetNo = u.sheet_no,
                SheetMemo = u.sheet_memo,
                BeginDate = u.begin_date,
                EndDate = u.end_date,
                VipType = u.vip_type,
                OperDate = u.oper_date ?? DateTime.MinValue,
                OperMan = u.oper_man,
                ConfirmDate = u.confirm_date,
                ConfirmMan = u.confirm_man,
                StopDate = u.stop_date,
                StopMan = u.stop_man,
                IsApproved = u.approve_flag == ApprovalStatus.Approved,
                IsStopped = u.approve_flag == ApprovalStatus.Stopped
            }).AsQueryable();
        }

        #endregion
        #region 获取报体
        /// <summary>
        /// planNo must be non-empty. The paging rules are the same as in GetOrders.
        /// </summary>
        public List<VSDetailDTO> GetDetails(string planNo, string branchNo, int? pageIndex, int? pageSize, out int total)
        {
            if (string.IsNullOrEmpty(planNo)) { throw new ArgumentNullException("planNo"); }
            if (pageIndex.HasValue && pageIndex.Value < 0)
            {
                throw new ArgumentOutOfRangeException("pageIndex", string.Format(Message.ArgOutOfRange, ">=0"));
            }

            if (pageSize.HasValue && pageSize.Value <= 0)
            {
                throw new ArgumentOutOfRangeException("pageSize", string.Format(Message.ArgOutOfRange, ">0"));
            }

            var lsDtos = new List<VSDetailDTO>();
            var lsDetails = GetInnerDetails(planNo, pageIndex, pageSize, out total);

            var details = GetDetailDTO(lsDetails);
            if (details != null && details.Any())
            {
                lsDtos.AddRange(details);
            }

            return lsDtos;
        }

        /// <summary>
        /// 获取指定报头单号的专柜内部商品信息
        /// </summary>
        /// <param name="planNo"></param>
        /// <returns></returns>
        protected IQueryable<t_rm_vip_speprice_detail> GetInnerDetails(string planNo, int? pageIndex, int? pageSize, out int total)
        {
            var dtos = new List<VSDetailDTO>();
            var wheres = new List<Expression<Func<t_rm_vip_speprice_detail, bool>>>();
            wheres.Add(d => d.sheet_no == planNo);

            // Filters by sheet only, passing a null sort key with the flag true, and returns the
            // still-unexecuted paged query.
            var lists = Repository.Query<t_rm_vip_speprice_detail, object>(wheres, null, true, pageIndex, pageSize, out total);
            return lists;
        }

        protected List<VSDetailDTO> GetDetailDTO(IQueryable<t_rm_vip_speprice_detail> details)
        {
            // Executing the query here only detects an empty page. The join below runs the paged
            // query a second time.
            var lsDetail = details.ToList();
            List<VSDetailDTO> lsItemInfo = new List<VSDetailDTO>();
            if (lsDetail.Count == 0)
            {
                return lsItemInfo;
            }

            // A left join on item_no, so a detail whose item is missing from t_bd_item_info still
            // yields a row, with a null ItemName and an Ori_Sale_Price of 0.
            return (from detail in details
                    join itemInfo in Repository.t_bd_item_info
                    on detail.item_no equals itemInfo.item_no
                       into itemInfoInto
                    from itemInfoFrom in itemInfoInto.DefaultIfEmpty()
                    select new VSDetailDTO
                    {
                        SheetNo = detail.sheet_no,
                        ItemNo = detail.item_no,
                        ItemName = itemInfoFrom.item_name,
                        SalePrice = detail.sale_price,
                        VipQty = detail.vip_sheet_qty,
                        Ori_Sale_Price = itemInfoFrom.sale_price ?? 0
                    }).ToList();

        }
        #endregion

        #region 保存专柜价格
        #endregion
        #endregion

        #region 暂停使用
        /// <summary>
        /// Reads at most one payment-info row and discards it. Any exception returns false, and an
        /// empty table still returns true.
        /// </summary>
        public bool TestConnectionBD_NEW()
        {
            try
            {
                var item = Repository.t_bd_payment_info.FirstOrDefault();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        #endregion
    }
}
