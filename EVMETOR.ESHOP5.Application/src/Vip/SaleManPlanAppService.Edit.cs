/*
 * Handles salesperson target plans: it projects plan rows into detail DTOs, checks new plans
 * before insert, finds the branch for a salesperson, and loads that salesperson's deduction sets
 * and ladder details. Modify and Delete both find existing rows by the trimmed sale_id across
 * three tables: the plan, the deduction sets and the deduction details. Each writes inside one
 * database transaction, calling Save once before Commit. Errors in Modify and Delete are caught
 * and turned into a message in `error` plus a null or false result, rather than thrown.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;

/// <summary>
/// 营销员目标设定
/// </summary>
namespace EVMETOR.ESHOP5.Application.Vip
{
    public partial class SaleManPlanAppService : BaseInfoAppService<
        SaleManPlanDTO, SaleManPlanDetailDTO, t_vip_saleman_plan>
    {
        ISysSettingService _sysSetSrv = null;

        /// <summary>
        /// Copies each plan row field for field into the detail DTO, including every plain, _n and
        /// _o variant of the counts, amounts and average price. The result stays an IQueryable, so
        /// callers can add filters or paging and the query runs only when enumerated.
        /// </summary>
        protected override IQueryable<SaleManPlanDetailDTO> CreateBaseDetailEntityDTO(IQueryable<t_vip_saleman_plan> entities)
        {
            var query = entities;
            IQueryable<SaleManPlanDetailDTO> result;

            result = query.Select(sp => new SaleManPlanDetailDTO
                        {
                            sale_id = sp.sale_id,
                            vip_qty = sp.vip_qty,
                            vip_qty_n = sp.vip_qty_n,
                            vip_qty_o = sp.vip_qty_o,
                            yf_qty=sp.yf_qty,
                            yf_qty_n=sp.yf_qty_n,
                            yf_qty_o=sp.yf_qty_o,
                            sale_qty = sp.sale_qty,
                            sale_qty_n = sp.sale_qty_n,
                            sale_qty_o = sp.sale_qty_o,
                            sale_amt = sp.sale_amt,
                            sale_amt_n = sp.sale_amt_n,
                            sale_amt_o = sp.sale_amt_o,
                            allsale_qty = sp.allsale_qty,
                            allsale_qty_n = sp.allsale_qty_n,
                            allsale_qty_o = sp.allsale_qty_o,
                            allsale_amt = sp.allsale_amt,
                            allsale_amt_n = sp.allsale_amt_n,
                            allsale_amt_o = sp.allsale_amt_o,
                            ret_qty =sp.ret_qty,
                            ret_qty_n=sp.ret_qty_n,
                            ret_qty_o = sp.ret_qty_o,
                            avg_price=sp.avg_price,
                            avg_price_n=sp.avg_price_n,
                            avg_price_o=sp.avg_price_o,
                            memo=sp.memo
                         });
            return result;
        }

        /// <summary>
        /// The checks run in order and stop at the first failure: an unknown salesperson is refused
        /// before the existing-plan check is tried. The base validation runs only when both checks
        /// pass.
        /// </summary>
        protected override bool ValidateBeforeInsert(t_vip_saleman_plan entity, string operId, string operName, string branchNo, string branchName,ref string message)
        {
            if (!IsExistsSaleMan(entity.sale_id))
            {
                message = string.Format("不存在营销员[{0}]，请核实！", entity.sale_id);
                return false;
            }
            if (HaveSaleManPlanYet(entity.sale_id))
            {
                message = string.Format("已为营销员[{0}]设定目标！",entity.sale_id);
                return false;
            }
            return base.ValidateBeforeInsert(entity, operId, operName, branchNo, branchName, ref message);
        }

        /// <summary>
        /// With onlyBranch true, the existing-plan check is skipped and only the branch lookup
        /// runs. When a plan already exists, this returns null with a message.
        /// </summary>
        public SimpleBranchDTO ValidSaleManAndGetBranch(string saleId,out string message,bool onlyBranch = false)
        {
            message = "";
            if (!onlyBranch)
            {
                if (HaveSaleManPlanYet(saleId))
                {
                    message = string.Format("已为营销员[{0}]设定目标！", saleId);
                    return null;
                }
            }
           

            SimpleBranchDTO branch = GetBranchBySaleId(saleId);
            // The id "ALL" may have no joined salesperson row, so it falls back to branch "0000".
            // For example, if no salesperson "ALL" exists, the result is branch "0000", or null if
            // that branch row is absent too.
            if (saleId == "ALL")
            {
                if (branch == null)
                {
                    var branchQuery = Repository.t_bd_branch_info.Where(bb => bb.branch_no == "0000");

                    var branQuery = branchQuery
                                .Select(bb => new SimpleBranchDTO
                                {
                                    branch_no = bb.branch_no,
                                    branch_name = bb.branch_name
                                });
                    return branQuery.FirstOrDefault();
                }
                else
                {
                    // A new DTO is returned rather than the looked-up instance, copying only the
                    // number and name.
                    return new SimpleBranchDTO { branch_no = branch.branch_no, branch_name = branch.branch_name };
                }
            }
            else
            {
                return new SimpleBranchDTO { branch_no = branch.branch_no, branch_name = branch.branch_name };
            }
        }

        /// <summary>
        /// 营业员所属门店，营业员或门店不存在时为 null
        /// </summary>
        private SimpleBranchDTO GetBranchBySaleId(string saleId)
        {
            // An inner join, so a salesperson whose branch_no has no branch row yields null just
            // as an unknown id does. If several rows match, FirstOrDefault takes the first one.
            return (from s in Repository.t_rm_saleman
                    join b in Repository.t_bd_branch_info on s.branch_no equals b.branch_no
                    where s.sale_id == saleId
                    select new SimpleBranchDTO { branch_no = b.branch_no, branch_name = b.branch_name }).FirstOrDefault();
        }
        /// <summary>
        /// Never returns null: with no matching rows, total is 0 and the list is empty. Count and
        /// ToList each run their own query against the database.
        /// </summary>
        public List<SaleManDeductDetailDTO> LoadSaleManDeductDetailBySaleMan(string sale_id, out int total)
        {
            var result = new List<SaleManDeductDetailDTO>();
            var queryDetail = Repository.t_vip_saleman_deduct_detail.Where(d => d.sale_id == sale_id);
            var query = queryDetail.Select(d => new SaleManDeductDetailDTO
            {
                flow_id = d.flow_id,
                sale_id = d.sale_id,
                deduct_no = d.deduct_no,
                start_goal = d.start_goal,
                end_goal = d.end_goal,
                deduct_rate = d.deduct_rate,
            });
            total = query.Count();
            if (total > 0)
            {
                result.AddRange(query.ToList());
            }
            return result;
        }

        /// <summary>
        /// 营业员的提成方案设置，连同方案名称
        /// </summary>
        public List<SaleManDeductSetDTO> LoadSaleManDeductSet(string sale_id, out int total)
        {
            // A left join: set rows whose deduct_no has no matching type row are still returned,
            // with deduct_name left null.
            var query = from s in Repository.t_vip_saleman_deduct_set
                        join t in Repository.t_vip_saleman_deduct_type on s.deduct_no equals t.deduct_no into ts
                        from t in ts.DefaultIfEmpty()
                        where s.sale_id == sale_id
                        select new SaleManDeductSetDTO
                        {
                            flow_id = s.flow_id,
                            sale_id = s.sale_id,
                            deduct_no = s.deduct_no,
                            deduct_name = t.deduct_name,
                            deduct_way = s.deduct_way,
                            ladder_flag = s.ladder_flag,
                            memo = s.memo
                        };
            var result = query.ToList();
            // Unlike the detail loader, total here is taken from the materialised list, so one
            // query serves both.
            total = result.Count;
            return result;
        }
        /// <summary>
        /// Replaces the salesperson's whole plan rather than updating fields: old plan, set and
        /// detail rows are removed and the rows built from the DTO are added. On success the same
        /// DTO instance passed in is returned. Any exception, including one from Save, is reported
        /// through `error` with a null result, and the transaction ends without Commit.
        /// </summary>
        public SaleManDeductDTO Modify(SaleManDeductDTO data, string operId, string operName, string branchNo, string branchName, ref string error)
        {
            try
            {
                t_vip_saleman_plan plan = new t_vip_saleman_plan();
                List<t_vip_saleman_deduct_set> sets = new List<t_vip_saleman_deduct_set>();
                List<t_vip_saleman_deduct_detail> details = new List<t_vip_saleman_deduct_detail>();
                // The new entities are built before the transaction opens, so a failure here
                // reaches the catch before any database work.
                CreateEntity(data, operId, ref plan, ref sets, ref details);
                using (var trans = Repository.Database.BeginTransaction())
                {
                    if (!ValidateBeforeModify())
                    {
                        trans.Rollback();
                        return null;
                    }
                    // Trimming means an id sent with padding, such as " S01 ", still finds rows
                    // stored as "S01".
                    var exSalePlan = Repository.t_vip_saleman_plan.FirstOrDefault(e => e.sale_id ==data.sale_id.Trim());
                    var exSalePlanSet = Repository.t_vip_saleman_deduct_set.Where(e => e.sale_id == data.sale_id.Trim()).ToList();
                    var exSalePlanDetails = Repository.t_vip_saleman_deduct_detail.Where(e => e.sale_id == data.sale_id.Trim()).ToList();

                    // Removals and additions are only queued on the context here, so the old and
                    // new rows are written together by the single Save below.
                    if(exSalePlan!=null)
                    {
                        Repository.Remove(exSalePlan);
                    }
                    if(exSalePlanSet.Any())
                    {
                        Repository.t_vip_saleman_deduct_set.RemoveRange(exSalePlanSet);
                    }
                    if(exSalePlanDetails.Any())
                    {
                        Repository.t_vip_saleman_deduct_detail.RemoveRange(exSalePlanDetails);
                    }
                    Repository.t_vip_saleman_plan.Add(plan);
                    Repository.t_vip_saleman_deduct_set.AddRange(sets);
                    Repository.t_vip_saleman_deduct_detail.AddRange(details);
                    // Save must come before Commit so the queued deletes and inserts run inside
                    // the open transaction.
                    Repository.Save();
                    trans.Commit();
                }
                return data;
            }
            catch (Exception ex)
            {
                error = ex.Message;
                return null;
            }
        }

        /// <summary>
        /// A null argument is thrown before the try block, so it reaches the caller instead of
        /// being turned into an error message.
        /// </summary>
        public override bool Delete(SaleManPlanDTO data, string operId, string operName, string branchNo, string branchName,ref string error)
        {
            if (data == null) throw new ArgumentNullException("data");
            try
            {
                // The rows are read before the transaction begins, and the plan (possibly null) is
                // what ValidateBeforeDelete inspects.
                var exSalePlan = Repository.t_vip_saleman_plan.FirstOrDefault(e => e.sale_id == data.sale_id.Trim());
                var exSalePlanSet = Repository.t_vip_saleman_deduct_set.Where(e => e.sale_id == data.sale_id.Trim()).ToList();
                var exSalePlanDetails = Repository.t_vip_saleman_deduct_detail.Where(e => e.sale_id == data.sale_id.Trim()).ToList();
                using (var trans = Repository.Database.BeginTransaction())
                {
                    // A failed validation leaves its reason in `error`, rolls back and reports
                    // false without deleting anything.
                    if (!ValidateBeforeDelete(exSalePlan,operId,operName,branchNo,branchName,ref error))
                    {
                        trans.Rollback();
                        return false;
                    }
                    if(exSalePlan!=null)
                    {
                        Repository.Remove(exSalePlan);
                    }
                    if (exSalePlanSet.Any())
                    {
                        Repository.Remove(exSalePlanSet);
                    }
                    if (exSalePlanDetails.Any())
                    {
                        Repository.Remove(exSalePlanDetails);
                    }
                    // All queued removals are written in one Save, then committed; an exception
                    // here is caught below and yields false.
                    Repository.Save();
                    trans.Commit();
                }
                return true;
            }
            catch (Exception ex)
            {
                error = ex.Message;
                return false;
            }
        }
        
    }
}
