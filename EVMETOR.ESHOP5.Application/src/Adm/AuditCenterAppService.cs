/*
 * Handles the approval workflow for business sheets. It lists the sheet types that take part in
 * approval and the flow rows an operator may act on. It opens one flow step, checks whether an
 * operator may approve it, and saves the decision. The same assignment rule is used by
 * LoadAuditFlows, QueryFlow and CheckIsValidToAudit: a step whose detail row has is_pointed "1"
 * may be approved only by operators listed for that sheet_id and au_id, and any other step is open
 * to everyone. All reads and writes go through base.Repository, whose Database also opens the
 * transaction in AuditSave.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Newtonsoft.Json.Linq;

namespace EVMETOR.ESHOP5.Application.Adm
{
	public class AuditCenterAppService : BaseAppService
	{
		/// <summary>
		/// Writes an operator's decision on one flow step inside a database transaction. It returns
		/// true after commit. On any exception it rolls back, puts the exception message in error
		/// and returns false, and the exception does not propagate.
		/// </summary>
		public bool AuditSave(AuditFlowDTO flow, string operId, string branchNo, ref string error)
		{
			bool result;
			using (System.Data.Entity.DbContextTransaction dbContextTransaction = base.Repository.Database.BeginTransaction())
			{
				try
				{
					// The entity holds only flow_id, the three decision fields, the operator and
					// the current time. Columns such as sheet_no, sheet_amt and creator are left
					// at their defaults on this object.
					t_au_sheet_auditflow entity = this.CreateAuditFlow(flow, operId, branchNo);
					// The six-property list from GetAuditFlowUpdateProperties names the columns
					// meant to be written. A field added to CreateAuditFlow also has to be added
					// there, and the reverse.
					base.Repository.UpdateProperties<t_au_sheet_auditflow>(entity, this.GetAuditFlowUpdateProperties());
					base.Repository.Save();
					base.Repository.Save();
					dbContextTransaction.Commit();
					result = true;
				}
				catch (Exception ex)
				{
					// Rollback runs before the message is copied, so nothing from this call stays
					// in the database when false is returned.
					dbContextTransaction.Rollback();
					error = ex.Message;
					result = false;
				}
			}
			return result;
		}
		/// <summary>
		/// Returns true when the operator may approve step au_id of the sheet. Missing setup rows,
		/// a missing flow row or an unassigned operator throw ArgumentException instead of
		/// returning false. A false result with message set happens only when an amount limit is
		/// too low.
		/// </summary>
		public bool CheckIsValidToAudit(string sheet_id, int au_id, string sheet_no, string supcust_no, string supcust_flag, string operId, string branchNo, ref string message)
		{
			t_au_project_master t_au_project_master = base.Repository.t_au_project_master.FirstOrDefault((t_au_project_master e) => e.sheet_id == sheet_id);
			bool result;
			if (t_au_project_master == null)
			{
					      throw new ArgumentException("【" + sheet_id + "】类型单据的审批流程设置数据不存在！");
			}
			t_au_project_detail t_au_project_detail = base.Repository.t_au_project_detail.FirstOrDefault((t_au_project_detail e) => e.sheet_id == sheet_id && e.au_id == au_id);
			if (t_au_project_detail == null)
			{
			        throw new ArgumentException(string.Concat(new object[]
					{
						"【",
						sheet_id,
						"-",
						au_id,
						"】环节设置数据不存在！"
					}));
			}
			                // Steps not marked "1" are open to everyone, so no operator or amount
			                // check applies.
			                if (t_au_project_detail.is_pointed != "1")
			{
				result = true;
			}
			else
			{
				// This first test gives a separate error when the operator is not listed for any
				// step of this sheet type. The in-memory lookup on the next line then narrows the
				// match to the current step.
				List<t_au_project_operlist> list = base.Repository.t_au_project_operlist.Where((t_au_project_operlist p) => p.sheet_id == sheet_id && p.oper_id == operId).ToList<t_au_project_operlist>();
				if (list == null || list.Count == 0)
				{
					                        throw new ArgumentException("【" + operId + "】不是类型单据【" + sheet_id + "】的审批人！");
				}
				                    t_au_project_operlist t_au_project_operlist = list.FirstOrDefault((t_au_project_operlist p) => p.au_id == au_id);
				if (t_au_project_operlist == null)
				{
					                        throw new ArgumentException(string.Concat(new string[]
					{
						"操作员【",
						operId,
						"】不是当前环节审批人！"
					}));
				}
				// When is_amt is "0", or amt_type is "2", the amount limit is skipped. Any other
				// amt_type value, or amt_type "1" with an empty supcust_flag, falls through to the
				// true result at the end.
				if (t_au_project_master.is_amt == "0")
				{
					result = true;
				}
				else if (t_au_project_master.amt_type == "2")
				{
					result = true;
				}
				else
				{
					if (t_au_project_master.amt_type == "0")
					{
						// This test always holds, because this branch is only reached when
						// is_pointed is "1".
						if (t_au_project_detail.is_pointed == "1")
						{
							decimal? check_amt = t_au_project_operlist.check_amt;
							if (check_amt.HasValue)
							{
								// A check_amt of 0 means no limit. A null check_amt does not
								// return here; it fails the comparison below unless the sheet has
								// no amount.
								if (check_amt.Value == 0m)
								{
									return true;
								}
							}
							                            // The flow row is matched on sheet_id, sheet_no and
							                            // au_id. Its sheet_amt is the value compared against
							                            // the operator's limit.
							                            t_au_sheet_auditflow t_au_sheet_auditflow = base.Repository.t_au_sheet_auditflow.FirstOrDefault((t_au_sheet_auditflow e) => e.sheet_id == sheet_id && e.sheet_no == sheet_no && e.au_id == au_id);
							if (t_au_sheet_auditflow == null)
							{
									                                throw new ArgumentException("【" + sheet_no + "-" + au_id + "】单据审批流数据不存在！");
							}
							decimal? sheet_amt = t_au_sheet_auditflow.sheet_amt;
							if (!sheet_amt.HasValue)
							{
								return true;
							}
							// Example: with check_amt 5000 and sheet_amt 4800 the check passes;
							// with sheet_amt 5200 it returns false, and the message shows 5000.
							if (check_amt.HasValue && check_amt.GetValueOrDefault() >= sheet_amt.GetValueOrDefault())
							{
								return true;
							}
							message = string.Format("您的审批额度【单据额度值：{0}】不足，不能进行审批！", check_amt.ToString());
							result = false;
							return result;
						}
					}
					else if (t_au_project_master.amt_type == "1" && !string.IsNullOrEmpty(supcust_flag))
					{
						if (t_au_project_detail.is_pointed == "1")
						{
							decimal? check_amt = t_au_project_operlist.check_amt;
							if (check_amt.HasValue)
							{
								if (check_amt.Value == 0m)
								{
									return true;
								}
							}
							                            // "S" selects pay_type -1 and "C" selects 1. Any
							                            // other flag queries pay_type 0 and adds no sheet
							                            // sums below.
							                            int pay_type = 0;
							if (supcust_flag == "S")
							{
								pay_type = -1;
							}
							else if (supcust_flag == "C")
							{
								pay_type = 1;
							}
							                            // Each row contributes should_amt minus both
							                            // already-paid amounts, with null amounts taken as
							                            // 0. The inner join drops rows whose supcust_no has
							                            // no supcust_info record.
							                            decimal? balance = (from t in base.Repository.t_fm_recpay_flow
							                                           join s in base.Repository.t_bd_supcust_info on t.supcust_no equals s.supcust_no
							                                           where t.supcust_no == supcust_no && t.pay_type == pay_type
							                                           select t).Sum((t_fm_recpay_flow e) => e.should_amt - ((e.already_amt != null) ? e.already_amt.Value : 0m) - ((e.already_amt2 != null) ? e.already_amt2.Value : 0m));
							// Sum over no rows gives null for a nullable decimal, so the balance
							// is set to 0 to keep the later additions from turning null.
							balance = (balance.HasValue ? balance : new decimal?(0m));
							if (supcust_flag == "S")
							{
								                                // Each sum covers only unapproved sheets
								                                // (approve_flag "0") with audit_status 1 or 4, plus
								                                // the sheet being checked whatever its status. RO
								                                // and PB totals are negated; PI, FG and DX/LY are
								                                // added as they are.
								                                decimal? roAmt = (from t in base.Repository.t_pm_sheet_master
								                                               join s in base.Repository.t_bd_supcust_info on t.supcust_no equals s.supcust_no
								                                               where t.supcust_no == supcust_no && t.trans_no == "RO" && t.approve_flag == "0" && (t.audit_status == "1" || t.audit_status == "4" || t.sheet_no == sheet_no)
							                                   select t).Sum((t_pm_sheet_master e) => e.sheet_amt);
								roAmt = ((!roAmt.HasValue) ? new decimal?(0m) : (roAmt * -1m));
								                                decimal? piSum = (from t in base.Repository.t_pm_sheet_master
								                                                join s in base.Repository.t_bd_supcust_info on t.supcust_no equals s.supcust_no
								                                                where t.supcust_no == supcust_no && t.trans_no == "PI" && t.approve_flag == "0" && (t.audit_status == "1" || t.audit_status == "4" || t.sheet_no == sheet_no)
							                                    select t).Sum((t_pm_sheet_master e) => e.sheet_amt);
								decimal? piAmt = piSum.HasValue ? piSum : new decimal?(0m);
								                                decimal? fgSum = (from t in base.Repository.t_fm_charge_master
								                                                join s in base.Repository.t_bd_supcust_info on t.supcust_no equals s.supcust_no
								                                                where t.supcust_no == supcust_no && t.trans_no == "FG" && t.approve_flag == "0" && (t.audit_status == "1" || t.audit_status == "4" || t.sheet_no == sheet_no)
							                                    select t).Sum((t_fm_charge_master e) => e.sheet_amt);
								decimal? fgAmt = fgSum.HasValue ? fgSum : new decimal?(0m);
								                                decimal? pbSum = (from t in base.Repository.t_fm_charge_master
								                                                join s in base.Repository.t_bd_supcust_info on t.supcust_no equals s.supcust_no
								                                                where t.supcust_no == supcust_no && t.trans_no == "PB" && t.approve_flag == "0" && (t.audit_status == "1" || t.audit_status == "4" || t.sheet_no == sheet_no)
							                                    select t).Sum((t_fm_charge_master e) => e.sheet_amt);
								decimal? pbAmt = ((!pbSum.HasValue) ? new decimal?(0m) : (pbSum * -1m));
								                                decimal? lySum = (from t in base.Repository.t_fm_recpay_ly_master
								                                                join s in base.Repository.t_bd_supcust_info on t.sup_no equals s.supcust_no
								                                                where t.sup_no == supcust_no && (t.trans_no == "DX" || t.trans_no == "LY") && t.approve_flag == "0" && (t.audit_status == "1" || t.audit_status == "4" || t.sheet_no == sheet_no)
							                                    select t).Sum((t_fm_recpay_ly_master e) => e.sheet_amt);
								decimal? lyAmt = lySum.HasValue ? lySum : new decimal?(0m);
								// Example: a balance of 1000 with PI 300, RO 100 and nothing else
								// gives 1000 - 100 + 300 = 1200. Every term was coalesced to 0, so
								// the result is never null.
								balance = balance + roAmt + piAmt + pbAmt + fgAmt + lyAmt;
							}
							else if (supcust_flag == "C")
							{
								                                // For customers, FC and SO totals are added, while
								                                // RC and RI totals are negated, using the same
								                                // status filter as the supplier branch.
								                                decimal? fcSum = (from t in base.Repository.t_fm_charge_master
								                                                join s in base.Repository.t_bd_supcust_info on t.supcust_no equals s.supcust_no
								                                                where t.supcust_no == supcust_no && t.trans_no == "FC" && t.approve_flag == "0" && (t.audit_status == "1" || t.audit_status == "4" || t.sheet_no == sheet_no)
							                                    select t).Sum((t_fm_charge_master e) => e.sheet_amt);
								decimal? fcAmt = fcSum.HasValue ? fcSum : new decimal?(0m);
								                                decimal? rcSum = (from t in base.Repository.t_fm_charge_master
								                                                join s in base.Repository.t_bd_supcust_info on t.supcust_no equals s.supcust_no
								                                                where t.supcust_no == supcust_no && t.trans_no == "RC" && t.approve_flag == "0" && (t.audit_status == "1" || t.audit_status == "4" || t.sheet_no == sheet_no)
							                                    select t).Sum((t_fm_charge_master e) => e.sheet_amt);
								decimal? rcAmt = ((!rcSum.HasValue) ? new decimal?(0m) : (rcSum * -1m));
								                                decimal? riSum = (from t in base.Repository.t_wm_sheet_master
								                                                join s in base.Repository.t_bd_supcust_info on t.supcust_no equals s.supcust_no
								                                                where t.supcust_no == supcust_no && t.trans_no == "RI" && t.approve_flag == "0" && (t.audit_status == "1" || t.audit_status == "4" || t.sheet_no == sheet_no)
							                                    select t).Sum((t_wm_sheet_master e) => e.sheet_amt);
								decimal? riAmt = ((!riSum.HasValue) ? new decimal?(0m) : (riSum * -1m));
								                                decimal? soSum = (from t in base.Repository.t_wm_sheet_master
								                                                 join s in base.Repository.t_bd_supcust_info on t.supcust_no equals s.supcust_no
								                                                 where t.supcust_no == supcust_no && t.trans_no == "SO" && t.approve_flag == "0" && (t.audit_status == "1" || t.audit_status == "4" || t.sheet_no == sheet_no)
							                                     select t).Sum((t_wm_sheet_master e) => e.sheet_amt);
								decimal? soAmt = soSum.HasValue ? soSum : new decimal?(0m);
								balance = balance + fcAmt + rcAmt + riAmt + soAmt;
							}
							if (check_amt.HasValue)
							{
								decimal limit = check_amt.Value;
								// The check passes when the limit is at least the balance.
								// Example: a limit of 1200 passes a balance of 1200 but fails
								// 1201. A null check_amt skips this test and returns false.
								if (!(limit < balance.GetValueOrDefault() && balance.HasValue))
								{
									return true;
								}
							}
							// When check_amt is null, the nullable ToString gives an empty string,
							// so the brackets show no value.
							message = string.Format("您的审批额度【账款额度值：{0}】不足，不能进行审批！", check_amt.ToString());
							result = false;
							return result;
						}
					}
				}
				// Reached for unhandled amt_type values, or for amt_type "1" without a
				// supcust_flag.
				result = true;
			}
			return result;
		}
		/// <summary>
		/// 某交易类型的审批项目（单据类型）
		/// </summary>
		public List<ProjectDTO> LoadProjects(string transType)
		{
			// Rows are sorted by sheet_id, and only the id and name are projected.
			return base.Repository.t_au_project_master.Where((t_au_project_master e) => e.trans_type == transType)
				.OrderBy((t_au_project_master e) => e.sheet_id)
				.Select((t_au_project_master e) => new ProjectDTO { sheet_id = e.sheet_id, sheet_name = e.sheet_name }).ToList<ProjectDTO>();
		}
		/// <summary>
		/// 某类单据的审批流：按审批状态、单号（包含）过滤，只列操作员可审批的环节（未指定审批人的环节人人可审）
		/// </summary>
		public JArray LoadAuditFlows(string sheet_id, string operId, string branchNo, string is_audited, string sheet_no, string areaNo)
		{
			// An empty or null sheet_no turns off the contains filter instead of matching nothing.
			bool anyNo = string.IsNullOrEmpty(sheet_no);
			var details = base.Repository.t_au_project_detail;
			var opers = base.Repository.t_au_project_operlist;
			// is_audited must match exactly. The two Any subqueries apply the assignment rule
			// inside the same database query. Results are ordered by sheet_no and then by step.
			var flows = from f in base.Repository.t_au_sheet_auditflow
						where f.sheet_id == sheet_id && f.is_audited == is_audited && (anyNo || f.sheet_no.Contains(sheet_no))
							&& (!details.Any((t_au_project_detail d) => d.sheet_id == f.sheet_id && d.au_id == f.au_id && d.is_pointed == "1")
								|| opers.Any((t_au_project_operlist o) => o.sheet_id == f.sheet_id && o.au_id == f.au_id && o.oper_id == operId))
						orderby f.sheet_no, f.au_id
						select new { f.flow_id, f.sheet_id, f.sheet_no, f.au_id, f.is_audited, f.is_pass, f.memo, f.sheet_amt, f.creator, f.create_date, f.oper_id, f.oper_date };
			// The anonymous rows are loaded into memory first, and their property names become the
			// JSON keys.
			return JArray.FromObject(flows.ToList());
		}
		/// <summary>
		/// 打开单据某审批环节；流程不存在或操作员不是该环节审批人时返回 null，原因写入 message
		/// </summary>
		public AuditFlowDTO QueryFlow(string sheet_no, int au_id, string operId, string branchNo, ref string message)
		{
			// The lookup uses sheet_no and au_id without sheet_id and takes the first match. That
			// row's sheet_id then drives the assignment check.
			t_au_sheet_auditflow flow = base.Repository.t_au_sheet_auditflow.FirstOrDefault((t_au_sheet_auditflow e) => e.sheet_no == sheet_no && e.au_id == au_id);
			if (flow == null)
			{
				message = "【" + sheet_no + "-" + au_id + "】单据审批流数据不存在！";
				return null;
			}
			bool pointed = base.Repository.t_au_project_detail.Any((t_au_project_detail d) => d.sheet_id == flow.sheet_id && d.au_id == au_id && d.is_pointed == "1");
			// The operator list is only consulted for assigned steps; an unassigned step opens for
			// any operator.
			if (pointed && !base.Repository.t_au_project_operlist.Any((t_au_project_operlist o) => o.sheet_id == flow.sheet_id && o.au_id == au_id && o.oper_id == operId))
			{
				message = "操作员【" + operId + "】不是当前环节审批人！";
				return null;
			}
			// Only the fields that AuditSave writes back are returned, together with flow_id to
			// identify the row.
			return new AuditFlowDTO { flow_id = flow.flow_id, is_audited = flow.is_audited, is_pass = flow.is_pass, memo = flow.memo };
		}
		private t_au_sheet_auditflow CreateAuditFlow(AuditFlowDTO flow, string operId, string branchNo)
		{
			// oper_date is taken from the server's local clock at the moment the entity is built.
			return new t_au_sheet_auditflow
			{
				flow_id = flow.flow_id,
				is_audited = flow.is_audited,
				is_pass = flow.is_pass,
				memo = flow.memo,
				oper_id = operId,
				oper_date = new DateTime?(DateTime.Now)
			};
		}
		/// <summary>
		/// flow_id is part of the list along with the five decision and operator fields. Any change
		/// here should match the fields set in CreateAuditFlow.
		/// </summary>
		private List<Expression<Func<t_au_sheet_auditflow, object>>> GetAuditFlowUpdateProperties()
		{
			return new List<Expression<Func<t_au_sheet_auditflow, object>>>
			{
				                (t_au_sheet_auditflow e) => e.flow_id,
				(e) => e.is_audited,
				(e) => e.is_pass,
				(e) => e.memo,
				(e) => e.oper_id,
				(e) => e.oper_date
			};
		}
	}
}
