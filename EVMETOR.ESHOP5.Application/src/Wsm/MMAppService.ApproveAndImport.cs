/*
 * Approves sheets of type t_wm_sheet_master/t_wm_sheet_detail inside one database transaction.
 * Zero-quantity lines are trimmed, the sheet is validated, the approval fields are written, and
 * the reserved plan quantities are advanced by the approved amounts. Before and after hooks run
 * around the writes, and failures are reported through the `err` string with a null result rather
 * than thrown. The class also lists approved sheet numbers page by page, imports voucher lines
 * from the weixin order bill table for "WO" vouchers or from the base class otherwise, looks up
 * base prices, and exposes a price-below-cost setting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.Wsm.Contract;
using EVMETOR.ESHOP5.Domain.Pur.Contract;
using EVMETOR.ESHOP5.Domain.Pur;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Wsm.Implement;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using EVMETOR.ESHOP5.Domain.Common;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    public partial class MMAppService : BaseBusinessAppService<MMMasterDTO, MMDetailDTO, MMOrderDTO, MMItemDTO, BaseBarcodeQtyDTO, t_wm_sheet_master, t_wm_sheet_detail>
    {
        #region 公共方法
        /// <summary>
        /// Runs inside ApproveSheet's open transaction, so anything it saves is committed or
        /// discarded together with the approval. Returning false makes ApproveSheet return null
        /// without committing.
        /// </summary>
        protected override bool BeforeApprove(t_wm_sheet_master master, List<t_wm_sheet_detail> details, string operId, string branchNo, ref string err)
        {

            try
            {

                // A line is dropped only when both quantities are zero. For example, real 0 / send
                // 0 is removed, but real 0 / send 5 is kept.
                var zeroDetailList = details.Where(x => x.real_qty == 0 && x.send_qty == 0).ToList();

                if (zeroDetailList != null && zeroDetailList.Count > 0)
                {
                    foreach (t_wm_sheet_detail d in zeroDetailList)
                    {
                        // This removes items from the caller's own list, so ApproveSheet's `dets`
                        // shrink too, and the master update and AfterApprove see only the
                        // remaining lines.
                        details.Remove(d);
                    }
                    // Reached only when at least one zero line existed. If every line was zero,
                    // nothing is left to approve and the sheet is rejected.
                    if (details.Count <= 0)
                    {
                        err = "明细商品数量为0,请录入!";
                        return false;
                    }
                    //后台配货单明细中存在数量为零的商品时，更新自动删除零数量商品

                    if (!SheetValidator.ValidateBeforeUpdateSave(master, details,  null,  null,  zeroDetailList, ref err))
                    {
                        return false;
                    }

                    // The removed lines are passed along with the remaining ones so the stored
                    // sheet matches the trimmed list before approval continues.
                    if (!SaveUpdate(master, details, null, zeroDetailList, null, operId, branchNo, ref err))
                    {
                        return false;
                    }
                }

                // Runs on the trimmed list and after the save, so removed lines are never
                // combined.
                if (!CombineStaToComponent(master, details, ref err))
                {
                    return false;
                }

                return base.BeforeApprove(master, details, operId, branchNo, ref err);
            }
            catch (Exception ex)
            {
                err = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Missing required arguments throw. Every later failure sets `err` and returns null, and
        /// on success the same `mstDTO` instance is returned after being filled in.
        /// </summary>
        public override MMMasterDTO ApproveSheet(MMMasterDTO mstDTO, List<MMDetailDTO> detDTOs, string operId, string operName,
            string branchNo, string branchName, ref string err, FocusHelper focus = null)
        {
            if (mstDTO == null)
            {
                throw new ArgumentNullException("mstDTO");
            }
            if (detDTOs == null)
            {
                throw new ArgumentNullException("detDTOs");
            }
            if (string.IsNullOrEmpty(operId))
            {
                throw new ArgumentNullException("operId");
            }
            if (string.IsNullOrEmpty(branchNo))
            {
                throw new ArgumentNullException("branchNo");
            }

            try
            {
                //转换主表DTO
                t_wm_sheet_master master = CreateApproveMaster(mstDTO, operId, branchNo);
                //转换明细表DTO
                List<t_wm_sheet_detail> dets = detDTOs.Select(d => CreateDetail(master.sheet_no, d)).ToList();

                List<t_wm_sheet_detail_extension> exts = CreateExtensionDetail(detDTOs, dets);

                // This validator signals failure with true, the opposite of ValidateBeforeApprove
                // below, which signals failure with false.
                bool milkerr = this._mmValidator.ValidateMilkPlanFlag(exts, ref err, focus);
                if (milkerr)
                {
                    return null;
                }

                #region 验证

                //审核验证
                if (!_mmValidator.ValidateBeforeApprove(master, dets, ref err, focus))
                {
                    return null;
                }

                #endregion 验证

                //事务开始
                using (var transaction = Repository.Database.BeginTransaction())
                {

                    // If BeforeApprove or AfterApprove returns false, the method returns before
                    // Commit, so the transaction is disposed uncommitted.
                    try
                    {

                        //审核前自定义处理
                        if (!BeforeApprove(master, dets, operId, branchNo, ref err))
                        {
                            return null;
                        }

                        //需要更新的表属性列表
                        List<Expression<Func<t_wm_sheet_master, object>>> propertiesM = GetMasterApproveProperties();

                        //更新主表
                        Repository.UpdateProperties(master, propertiesM);
                        Repository.Save();

                        //更新套餐计划明细
                        List<int> planIdList = detDTOs.Select(u => u.plan_id).ToList();

                        // The plans are loaded untracked, so the changes made below reach the
                        // database only through the explicit Update call.
                        List<t_rm_vip_reserve_milk_plan> milkPlanList = Repository.t_rm_vip_reserve_milk_plan
                            .AsNoTracking().Where(n => planIdList.Contains(n.id)).ToList();

                        milkPlanList.ForEach(u =>
                        {
                            // Every DTO pointing at this plan adds its real_qty, with null counted
                            // as 0. For example, item_quantity 10 and used 3, with lines of 2 and
                            // null, gives used 5 and left 5.
                            List<MMDetailDTO> dlist = detDTOs.Where(n => n.plan_id == u.id).ToList();
                            for (int i = 0; i < dlist.Count(); i++)
                            {
                                if (dlist[i] != null)
                                {
                                    u.used_quantity += ((int)(dlist[i].real_qty ?? 0));
                                }
                            }
                            // The remaining amount is recomputed from the total and the new used
                            // amount rather than decremented, so it always equals item_quantity
                            // minus used_quantity.
                            u.left_quantity = u.item_quantity - u.used_quantity;
                        });
                        Repository.Update<t_rm_vip_reserve_milk_plan>(milkPlanList);
                        Repository.Save();

                        //审核后自定义处理
                        if (!AfterApprove(master, dets, operId, branchNo, ref err))
                        {
                            return null;
                        }

                        //提交事务
                        transaction.Commit();
                    }

                    catch (System.Data.Entity.Core.OptimisticConcurrencyException)
                    {
                        //失败回滚
                        transaction.Rollback();
                        // A concurrent change detected during the writes rolls everything back,
                        // including BeforeApprove's save, and is reported as a "modified by
                        // another user" message.
                        err = "此单据已被其它用户修改，请重新打开！";
                        return null;
                    }

                    catch (Exception ex)
                    {
                        //失败回滚
                        transaction.Rollback();
                        err = ex.Message;
                        return null;
                    }
                }

                //回填数据源
                DealApproveReturnMasterDTO(mstDTO, master, operId, operName, branchNo, branchName);

                return mstDTO;
            }
            catch (System.Data.Entity.Core.OptimisticConcurrencyException)
            {
                err = "此单据已被其它用户修改，请重新打开！";
                return null;
            }
            catch (Exception ex)
            {
                err = ex.Message;
                return null;
            }
        }

        #region 有效的价格
        public List<PriceDTO> GetValidBasePrice(string branchNo, Dictionary<string, object> queryParams, List<string> itemNos)
        {
            // The "supplyNo" key must be present. The value passes through dynamic, so a
            // non-string value fails at run time.
            string supplyNo = (string)(dynamic)queryParams["supplyNo"];
            List<PriceDTO> list = GetBasePrice(branchNo, supplyNo, itemNos);

            return list;
        }
        #endregion
        #region QuerySheetNoList
        /// <summary>
        /// The two filters are added to the caller's list when one is supplied, so that list keeps
        /// them after the call. Only approved sheets (approve_flag "1") of the given type are
        /// returned, ordered by sheet_no and paged.
        /// </summary>
        public override List<object> QuerySheetNoList(string sheetType, string tradeType, List<Expression<Func<t_wm_sheet_master, bool>>> queryExp, int? pageIndex, int? pageSize, out int total)
        {
            queryExp = queryExp ?? (new List<Expression<Func<t_wm_sheet_master, bool>>>());
            queryExp.Add(m => m.trans_no == sheetType);
            queryExp.Add(m => m.approve_flag == "1");

            var mstList = Repository.Query<t_wm_sheet_master, string>(queryExp, m => m.sheet_no, false, pageIndex, pageSize, out total);

            var list = Convert2SheetNoDTO(mstList);

            return list;
        }
        #endregion
        #region ImportVoucherOrderDetails
        public override List<MMDetailDTO> ImportVoucherOrderDetails(string voucherNo, string sheetType, int? pageIndex, int? pageSize, out int total)
        {
            if (string.IsNullOrEmpty(voucherNo))
            {
                throw new ArgumentNullException("voucherNo");
            }
            if (string.IsNullOrEmpty(sheetType))
            {
                throw new ArgumentNullException("sheetType");
            }

            if (pageIndex != null && pageIndex.Value < 0)
            {
                // A page index of 0 is allowed, but a page size must be at least 1, and null for
                // either skips these checks.
                throw new ArgumentOutOfRangeException("pageIndex", string.Format(Message.ArgOutOfRange, ">=0"));
            }

            if (pageSize != null && pageSize.Value <= 0)
            {
                throw new ArgumentOutOfRangeException("pageSize", string.Format(Message.ArgOutOfRange, ">0"));
            }

            List<MMDetailDTO> detList = new List<MMDetailDTO>();
            total = 0;

            // "WO" vouchers are read from the weixin order bill table. Every other sheet type goes
            // to the base implementation.
            if (sheetType == "WO")
            {
                //调微信发单单明细
                List<Expression<Func<t_order_bill_weixin, bool>>> queryExp = new List<Expression<Func<t_order_bill_weixin, bool>>>();
                queryExp.Add(d => d.sheet_no == voucherNo);
                // Rows are ordered by flow_id, which is cast to decimal? to match the query's key
                // type, and `total` receives the row count from this query.
                var wxdetList = Repository.Query<t_order_bill_weixin, decimal?>(queryExp, d => (decimal?)d.flow_id, true, pageIndex, pageSize, out total);

                var list = ConvertVoucher2DetailDTO(wxdetList);

                // If the conversion returns null or nothing, an empty list is returned while
                // `total` can still be non-zero.
                if (list != null && list.Count > 0)
                {
                    detList.AddRange(list);
                }

            }
            else
            {
                detList = base.ImportVoucherOrderDetails(voucherNo, pageIndex, pageSize, out total);
            }

            return detList;
        }


        /// <summary>
        /// Same flow as the overload above, except that branchNo is passed to both the weixin
        /// conversion and the base import.
        /// </summary>
        public List<MMDetailDTO> ImportVoucherOrderDetails(string voucherNo, string sheetType, string branchNo,  int? pageIndex, int? pageSize, out int total)
        {
            if (string.IsNullOrEmpty(voucherNo))
            {
                throw new ArgumentNullException("voucherNo");
            }
            if (string.IsNullOrEmpty(sheetType))
            {
                throw new ArgumentNullException("sheetType");
            }

            if (pageIndex != null && pageIndex.Value < 0)
            {
                throw new ArgumentOutOfRangeException("pageIndex", string.Format(Message.ArgOutOfRange, ">=0"));
            }

            if (pageSize != null && pageSize.Value <= 0)
            {
                throw new ArgumentOutOfRangeException("pageSize", string.Format(Message.ArgOutOfRange, ">0"));
            }

            List<MMDetailDTO> detList = new List<MMDetailDTO>();
            total = 0;

            if (sheetType == "WO")
            {
                //调微信发单单明细
                List<Expression<Func<t_order_bill_weixin, bool>>> queryExp = new List<Expression<Func<t_order_bill_weixin, bool>>>();
                queryExp.Add(d => d.sheet_no == voucherNo);
                var wxdetList = Repository.Query<t_order_bill_weixin, decimal?>(queryExp, d => (decimal?)d.flow_id, true, pageIndex, pageSize, out total);

                var list = ConvertVoucher2DetailDTO(wxdetList,branchNo);

                if (list != null && list.Count > 0)
                {
                    detList.AddRange(list);
                }

            }
            else
            {
                detList = base.ImportVoucherOrderDetails(voucherNo, branchNo,  pageIndex, pageSize, out total);
            }

            return detList;
        }
        #endregion
        #endregion 公共方法
        #region 属性列表
        /// <summary>
        /// The setting is read from the settings service on every access and is not cached.
        /// </summary>
        public bool PromptPriceBelowCost
        {
            get
            {
                return _ssSetSrv.PromptPriceBelowCost();
            }
        }
        #endregion 属性列表
    }
}
