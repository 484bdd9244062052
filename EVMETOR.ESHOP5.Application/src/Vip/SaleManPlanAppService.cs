/*
 * Creates and maintains salesperson target plans (t_vip_saleman_plan) through the
 * BaseInfoAppService pipeline. It stamps the operator id and time on insert and modify, and orders
 * lists by sale_id. A separate Insert takes a SaleManDeductDTO and builds the plan row plus its
 * deduction set and detail rows through the private CreateEntity overload. It then adds all three
 * inside one database transaction, so they are saved or dropped together. Two lookup helpers
 * report whether a plan or a salesperson exists for a given id.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public partial class SaleManPlanAppService : BaseInfoAppService<SaleManPlanDTO, SaleManPlanDetailDTO, t_vip_saleman_plan>
    {
        private IOperGrantService _operGrant;
        public SaleManPlanAppService()
        {
            _sysSetSrv = new SysSettingService();
            _operGrant = new OperGrantService();
        }

        /// <summary>
        /// 插入前的操作
        /// </summary>
        /// <param name="entity">实体类</param>
        /// <param name="operId">操作员工号</param>
        /// <param name="operName">操作员姓名</param>
        /// <param name="branchNo">分店号</param>
        /// <param name="branchName">分店员姓名</param>
        protected override void BeforeInsert(t_vip_saleman_plan entity, string operId, string operName, string branchNo, string branchName)
        {
            base.BeforeInsert(entity, operId, operName, branchNo, branchName);
            // These are assigned after the base call, so they overwrite anything the base assigned
            // to the same fields.
            entity.oper_id = operId;
            entity.oper_date = DateTime.Now;
        }

        /// <summary>
        /// 修改前的操作
        /// </summary>
        /// <param name="entity">实体类</param>
        /// <param name="operId">操作员工号</param>
        /// <param name="operName">操作员姓名</param>
        /// <param name="branchNo">分店号</param>
        /// <param name="branchName">分店员姓名</param>
        protected override void BeforeModify(t_vip_saleman_plan entity, string operId, string operName, string branchNo, string branchName)
        {
            base.BeforeModify(entity, operId, operName, branchNo, branchName);
            // oper_id and oper_date are refreshed on every modify, so they record the last editor,
            // not the creator.
            entity.oper_date = DateTime.Now;
            entity.oper_id = operId;
        }

        /// <summary>
        /// 获取默认排序
        /// </summary>
        /// <returns></returns>
        protected override Expression<Func<SaleManPlanDTO, object>> CreateDefaultOrderByExpression()
        {
            // Default ordering for DTO lists, by salesperson id.
            Expression<Func<SaleManPlanDTO, object>> expression = t => t.sale_id;
            return expression;
        }

        /// <summary>
        /// 数据集 DTO 转实体类
        /// </summary>
        /// <param name="dto"></param>
        /// <returns></returns>
        protected override t_vip_saleman_plan CreateEntity(SaleManPlanDetailDTO dto, string operId)
        {
            // Copies every target field one to one from the detail DTO; the _n and _o variants are
            // taken as given, with nothing derived. oper_id and oper_date come from the caller and
            // the clock, not from the DTO.
            t_vip_saleman_plan entity = new t_vip_saleman_plan()
            {
                sale_id = dto.sale_id,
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
                memo = dto.memo,
                oper_id = operId,
                oper_date = DateTime.Now,
            };
            return entity;
        }

        /// <summary>
        /// 检查是否是明细数据
        /// </summary>
        /// <param name="saleId">明细 值</param>
        /// <returns> true 已存在; false不存在</returns>
        private bool HaveSaleManPlanYet(string saleId)
        {
            // Only the argument is trimmed; stored sale_id values are compared as they are.
            var detail = Repository.t_vip_saleman_plan.Where(t => t.sale_id.Equals(saleId.Trim()));
            // Any matching row means a plan already exists for this salesperson.
            return detail.Count() > 0;
        }

        /// <summary>
        /// 检查导购员是否存在
        /// </summary>
        /// <param name="saleId">导购员工号</param>
        /// <returns>true 存在; false不存在</returns>
        private bool IsExistsSaleMan(string saleId)
        {
            // The literal ALL is accepted without a table lookup. The match is exact and
            // case-sensitive, so "all" or " ALL" falls through to the salesperson query.
            if (saleId == "ALL")
            {
                return true;
            }
            var saleMans = Repository.t_rm_saleman.Where(t => t.sale_id.Equals(saleId.Trim()));
            return saleMans.Count() > 0;
        }

        /// <summary>
        /// Returns the same DTO it was given on success. On failure it returns null with error set
        /// to the exception message, and nothing is rethrown.
        /// </summary>
        public SaleManDeductDTO Insert(SaleManDeductDTO data, string operId, string operName, string branchNo, string branchName, ref string error)
        {
            try
            {
                t_vip_saleman_plan plan = new t_vip_saleman_plan();
                List<t_vip_saleman_deduct_set> deductMaster = new List<t_vip_saleman_deduct_set>();
                List<t_vip_saleman_deduct_detail> deductDetail = new List<t_vip_saleman_deduct_detail>();

                // All entities are built before the transaction opens, so a mapping exception is
                // caught below without any transaction having started.
                CreateEntity(data, operId, ref plan, ref deductMaster, ref deductDetail);

                using (var scope = Repository.Database.BeginTransaction())
                {
                    // The validation hook is checked inside the transaction; a false result rolls
                    // back and returns null without setting error.
                    if (!ValidateBeforeInsert()) { scope.Rollback(); return null; }
                    Repository.t_vip_saleman_plan.Add(plan);

                    Repository.t_vip_saleman_deduct_set.AddRange(deductMaster);
                    Repository.t_vip_saleman_deduct_detail.AddRange(deductDetail);
                    // One Save writes the plan, sets and details together, and Commit then makes
                    // them permanent. An exception before Commit leaves the transaction
                    // uncommitted, and disposing it at the end of the using block rolls it back.
                    Repository.Save();
                    scope.Commit();
                    return data;
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
                return null;
            }
        }


        /// <summary>
        /// Fills the ref arguments: plan is replaced with a new entity, while sets and details are
        /// appended to, so the caller must pass non-null lists. data.deduct_master and
        /// data.deduct_detail must also be non-null, because ForEach is called on them directly.
        /// </summary>
        private void CreateEntity(SaleManDeductDTO data, string operId, ref t_vip_saleman_plan plan, ref List<t_vip_saleman_deduct_set> sets, ref List<t_vip_saleman_deduct_detail> details)
        {
            plan = new t_vip_saleman_plan()
            {
                sale_id = data.sale_id,
                oper_id = operId,
                oper_date = DateTime.Now,
                memo = data.memo
            };

            List<t_vip_saleman_deduct_set> deductMasters = new List<t_vip_saleman_deduct_set>();
            // Each master row takes oper_id and oper_date from this call rather than from the DTO;
            // flow_id, sale_id and deduct_no are copied as given.
            data.deduct_master.ForEach(master =>
            {
                deductMasters.Add(new t_vip_saleman_deduct_set()
                {
                    flow_id = master.flow_id,
                    sale_id = master.sale_id,
                    oper_id = operId,
                    oper_date = DateTime.Now,
                    deduct_no = master.deduct_no,
                    deduct_way = master.deduct_way,
                    ladder_flag = master.ladder_flag,
                    memo = master.memo

                });
            });
            if (deductMasters.Any())
            {
                sets.AddRange(deductMasters);
            }

            List<t_vip_saleman_deduct_detail> decustDetails = new List<t_vip_saleman_deduct_detail>();
            // Detail rows carry start_goal, end_goal and deduct_rate as given and receive no
            // operator or date stamp.
            data.deduct_detail.ForEach(detail =>
            {
                decustDetails.Add(new t_vip_saleman_deduct_detail()
                {
                    flow_id = detail.flow_id,
                    deduct_rate = detail.deduct_rate,
                    sale_id = detail.sale_id,
                    deduct_no = detail.deduct_no,
                    end_goal = detail.end_goal,
                    start_goal = detail.start_goal

                });
            });
            if (deductMasters.Any())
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
