using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.POSInterface.Contract;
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
    /// <summary>
    /// This class keeps one target plan per salesperson, keyed by sale_id, together with that
    /// salesperson's commission sets and tier details.
    /// </summary>
    public class SaleManPlanAppService : BaseInfoAppService<
        SaleManPlanDTO, SaleManPlanDetailDTO, t_vip_saleman_plan>
    {
        ISysSettingService _sysSetSrv = null;
        IOperGrantService _operGrant;
        public SaleManPlanAppService()
        {
            _sysSetSrv = new SysSettingService();
            _operGrant = new OperGrantService();
        }

        /// <summary>
        /// The base runs first, so the operator id and time set here win over anything it assigns.
        /// </summary>
        protected override void BeforeInsert(t_vip_saleman_plan entity, string operId, string operName, string branchNo, string branchName)
        {
            base.BeforeInsert(entity, operId, operName, branchNo, branchName);
            entity.oper_id = operId;
            entity.oper_date = DateTime.Now;
        }
        /// <summary>
        /// Every edit restamps the operator and time, so they record the last change rather than
        /// the creation.
        /// </summary>
        protected override void BeforeModify(t_vip_saleman_plan entity, string operId, string operName, string branchNo, string branchName)
        {
            base.BeforeModify(entity, operId, operName, branchNo, branchName);
            entity.oper_date = DateTime.Now;
            entity.oper_id = operId;
        }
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
        /// Lists are ordered by sale_id unless the caller asks otherwise.
        /// </summary>
        protected override Expression<Func<SaleManPlanDTO, object>> CreateDefaultOrderByExpression()
        {
            Expression<Func<SaleManPlanDTO, object>> exp = t => t.sale_id;
            return exp;
        }

        /// <summary>
        /// This is the base-class path, which carries all target fields. The SaleManDeductDTO
        /// overload below sets only the plan's identity and memo.
        /// </summary>
        protected override t_vip_saleman_plan CreateEntity(SaleManPlanDetailDTO dto, string operId)
        {
            t_vip_saleman_plan saleManPlan = new t_vip_saleman_plan {
                sale_id=dto.sale_id,
                vip_qty = dto.vip_qty,
                vip_qty_n = dto.vip_qty_n,
                vip_qty_o = dto.vip_qty_o,
                yf_qty = dto.yf_qty,
                yf_qty_n = dto.yf_qty_n,
                yf_qty_o = dto.yf_qty_o,
                sale_qty = dto.sale_qty,
                sale_qty_n = dto.sale_qty_n,
                sale_qty_o = dto.sale_qty_o,
                sale_amt = dto.sale_amt,
                sale_amt_n = dto.sale_amt_n,
                sale_amt_o = dto.sale_amt_o,
                allsale_qty = dto.allsale_qty,
                allsale_qty_n = dto.allsale_qty_n,
                allsale_qty_o = dto.allsale_qty_o,
                allsale_amt = dto.allsale_amt,
                allsale_amt_n = dto.allsale_amt_n,
                allsale_amt_o = dto.allsale_amt_o,
                ret_qty = dto.ret_qty,
                ret_qty_n = dto.ret_qty_n,
                ret_qty_o = dto.ret_qty_o,
                avg_price = dto.avg_price,
                avg_price_n = dto.avg_price_n,
                avg_price_o = dto.avg_price_o,
                memo=dto.memo,
                oper_id=operId,
                oper_date=DateTime.Now
            };
            return saleManPlan;
        }

        protected override bool ValidateBeforeInsert(t_vip_saleman_plan entity, string operId, string operName, string branchNo, string branchName,ref string message)
        {
            if (!IsExistsSaleMan(entity.sale_id))
            {
                message = string.Format("不存在营销员[{0}]，请核实！", entity.sale_id);
                return false;
            }
            // Existence is checked before duplicates, so an unknown id gets the not-found message.
            // Base validation runs only when both checks pass.
            if (HaveSaleManPlanYet(entity.sale_id))
            {
                message = string.Format("已为营销员[{0}]设定目标！",entity.sale_id);
                return false;
            }
            return base.ValidateBeforeInsert(entity, operId, operName, branchNo, branchName, ref message);
        }

        private bool HaveSaleManPlanYet(string saleId)
        {
            // The id is trimmed before matching, so padding in the input cannot slip past the
            // one-plan-per-salesperson check.
            var exSalePlan = Repository.t_vip_saleman_plan.Where(t => t.sale_id.Equals(saleId.Trim()));
            return exSalePlan.Count() > 0;
        }
        private bool IsExistsSaleMan(string saleId)
        {
            // The literal id ALL counts as an existing salesperson without any lookup in
            // t_rm_saleman, so it can carry its own plan.
            if (saleId == "ALL")
            {
                return true;
            }
            var exSaleMan = Repository.t_rm_saleman.Where(t => t.sale_id.Equals(saleId.Trim()));
            return exSaleMan.Count() > 0;
        }
        public SimpleBranchDTO ValidSaleManAndGetBranch(string saleId,out string message,bool onlyBranch = false)
        {
            message = "";
            // With onlyBranch set, the existing-plan check is skipped for callers that only need
            // the branch. Otherwise a null result with a message means a plan already exists.
            if (!onlyBranch)
            {
                if (HaveSaleManPlanYet(saleId))
                {
                    message = string.Format("已为营销员[{0}]设定目标！", saleId);
                    return null;
                }
            }
           

            SimpleBranchDTO branch = GetBranchBySaleId(saleId);
            // For ALL with no branch of its own, fall back to branch 0000. FirstOrDefault gives
            // null if that branch row is absent.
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
                    return new SimpleBranchDTO { branch_no = branch.branch_no, branch_name = branch.branch_name };
                }
            }
            else
            {
                return new SimpleBranchDTO { branch_no = branch.branch_no, branch_name = branch.branch_name };
            }
        }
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
            // total is the number of tiers for this salesperson. The rows are fetched only when it
            // is above zero, which costs a second query.
            total = query.Count();
            if (total > 0)
            {
                result.AddRange(query.ToList());
            }
            return result;
        }
        public SaleManDeductDTO Insert(SaleManDeductDTO data, string operId, string operName, string branchNo, string branchName,ref string error)
        {
            try
            {
                t_vip_saleman_plan plan = new t_vip_saleman_plan();
                List<t_vip_saleman_deduct_set> sets = new List<t_vip_saleman_deduct_set>();
                List<t_vip_saleman_deduct_detail> details = new List<t_vip_saleman_deduct_detail>();
                CreateEntity(data, operId, ref plan, ref sets, ref details);
                using (var trans = Repository.Database.BeginTransaction())
                {
                    // This path calls the parameterless ValidateBeforeInsert, not the override
                    // that checks the salesperson exists and has no plan yet. On rollback it
                    // returns null and leaves error unchanged.
                    if (!ValidateBeforeInsert())
                    {
                        trans.Rollback();
                        return null;
                    }
                    Repository.t_vip_saleman_plan.Add(plan);
                    Repository.t_vip_saleman_deduct_set.AddRange(sets);
                    Repository.t_vip_saleman_deduct_detail.AddRange(details);
                    Repository.Save();
                    trans.Commit();
                }
                return data;
            }
            catch (Exception ex)
            {
                // Any exception, including a failed Save, comes back as null plus its message in
                // error, so callers must check both.
                error = ex.Message;
                return null;
            }
        }
        public SaleManDeductDTO Modify(SaleManDeductDTO data, string operId, string operName, string branchNo, string branchName, ref string error)
        {
            try
            {
                t_vip_saleman_plan plan = new t_vip_saleman_plan();
                List<t_vip_saleman_deduct_set> sets = new List<t_vip_saleman_deduct_set>();
                List<t_vip_saleman_deduct_detail> details = new List<t_vip_saleman_deduct_detail>();
                CreateEntity(data, operId, ref plan, ref sets, ref details);
                using (var trans = Repository.Database.BeginTransaction())
                {
                    if (!ValidateBeforeModify())
                    {
                        trans.Rollback();
                        return null;
                    }
                    // Modify replaces the plan instead of updating it. The old plan, sets and
                    // detail rows for this salesperson are removed and the rebuilt ones are added
                    // in a single Save. If Save throws, the transaction is disposed without
                    // Commit, so the old rows stay.
                    var exSalePlan = Repository.t_vip_saleman_plan.FirstOrDefault(e => e.sale_id ==data.sale_id.Trim());
                    var exSalePlanSet = Repository.t_vip_saleman_deduct_set.Where(e => e.sale_id == data.sale_id.Trim()).ToList();
                    var exSalePlanDetails = Repository.t_vip_saleman_deduct_detail.Where(e => e.sale_id == data.sale_id.Trim()).ToList();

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

        public override bool Delete(SaleManPlanDTO data, string operId, string operName, string branchNo, string branchName,ref string error)
        {
            // A null data throws here, outside the try, rather than coming back through error.
            if (data == null) throw new ArgumentNullException("data");
            try
            {
                var exSalePlan = Repository.t_vip_saleman_plan.FirstOrDefault(e => e.sale_id == data.sale_id.Trim());
                var exSalePlanSet = Repository.t_vip_saleman_deduct_set.Where(e => e.sale_id == data.sale_id.Trim()).ToList();
                var exSalePlanDetails = Repository.t_vip_saleman_deduct_detail.Where(e => e.sale_id == data.sale_id.Trim()).ToList();
                // The rows are read before the transaction opens. exSalePlan may be null when no
                // plan exists, and it is passed to validation as is.
                using (var trans = Repository.Database.BeginTransaction())
                {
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
        
        /// <summary>
        /// The plan built here holds only sale_id, memo and the operator stamp. Each set and detail
        /// row takes sale_id from its own item, not from data.sale_id, and Modify and Delete find
        /// rows by data.sale_id, so the two must match. deduct_master and deduct_detail must not be
        /// null, or ForEach throws inside the caller's try.
        /// </summary>
        private void CreateEntity(SaleManDeductDTO data, string operId, ref t_vip_saleman_plan plan, ref List<t_vip_saleman_deduct_set> sets, ref List<t_vip_saleman_deduct_detail> details)
        {
            plan = new t_vip_saleman_plan {
                sale_id=data.sale_id,
                oper_id=operId,
                oper_date=DateTime.Now,
                memo=data.memo
            };
            List<t_vip_saleman_deduct_set> deductMasters = new List<t_vip_saleman_deduct_set>();
            data.deduct_master.ForEach(master => {
                deductMasters.Add(new t_vip_saleman_deduct_set {
                    flow_id=master.flow_id,
                    sale_id=master.sale_id,
                    oper_id=operId,
                    oper_date=DateTime.Now,
                    deduct_no=master.deduct_no,
                    deduct_way=master.deduct_way,
                    ladder_flag=master.ladder_flag,
                    memo=master.memo
                });
            });
            if(deductMasters.Any())
            {
                sets.AddRange(deductMasters);
            }
            List<t_vip_saleman_deduct_detail> decustDetails = new List<t_vip_saleman_deduct_detail>();
            data.deduct_detail.ForEach(detail => {
                decustDetails.Add(new t_vip_saleman_deduct_detail {
                    flow_id=detail.flow_id,
                    deduct_rate=detail.deduct_rate,
                    sale_id=detail.sale_id,
                    deduct_no=detail.deduct_no,
                    end_goal=detail.end_goal,
                    start_goal=detail.start_goal
                });
            });
            if(deductMasters.Any())
            {
                details.AddRange(decustDetails);
            }
        }
        public bool ValidateBeforeInsert()
        {
            return true;
        }
        public bool ValidateBeforeModify()
        {
            return true;
        }
        public bool ValidateBeforeDelete()
        {
            return true;
        }
        protected override t_vip_saleman_plan CreateEntityForDelete(SaleManPlanDTO dto)
        {
            return null;
        }
    }
}
