/*
 * Builds the paged report query for coupon-usage marketing plans and maintains each plan together
 * with its three child tables: plan branches, statistics certs and send certs. GetSqlString and
 * GetParams must stay in step: each filter key that is present and non-blank adds both a WHERE
 * fragment naming a parameter and the matching SqlParameter. Insert, Modify and Delete convert
 * DTOs into entities, validate them, then write inside one database transaction. When validation
 * fails they roll back and return null or false. The approve and stop checks read the stored
 * approve_flag ('0' or blank, '1', '2') to decide which state changes are allowed, and the
 * send-cert rules are shared by entity validation and approval. QueryCouponTypes pages coupon base
 * info into CouponTypeDTO rows.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Application.Common;

namespace EVMETOR.ESHOP5.Application.Vip
{
   public  partial class LsPlanAppService : BaseReportAppService<VipLsPlanMasterDTO>
    {

		/// <summary>
		/// 返回查询所需要的sql语句
		/// </summary>
		/// <returns></returns>
		protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
		{
			// The SELECT reports approve_flag as '0' when it is null or '0' and as '1' otherwise,
			// so a stored '2' also shows as '1'. stop_flag is '1' only for a stored '2'. The {0}
			// placeholder receives the AND clauses built below, and where (1=1) lets every clause
			// start with AND.
			string sql = @" select 
									a.plan_no, a.plan_name, a.plan_memo, a.begin_date, a.end_date, 
									a.vip_type, dbo.fn_get_card_type_name(a.vip_type) as vip_type_name,  
									a.usedcert_num, 
									approve_flag = (case when a.approve_flag is null or a.approve_flag = '0' then '0' else '1' end), 
									stop_flag = (case when a.approve_flag = '2' then '1' else '0' end), 
									a.branch_flag,
									a.oper_date, a.oper_man, dbo.fn_get_oper_name(a.oper_man) as oper_man_name, 
									a.confirm_date, a.confirm_man, dbo.fn_get_oper_name(a.confirm_man) as confirm_man_name, 
									a.stop_date, a.stop_man, dbo.fn_get_oper_name(a.stop_man) as stop_man_name   
								from t_vip_ls_plan_master as a 
								where (1=1) 
									{0} ";

			// Collects AND fragments. Each parameter name written here must be added by GetParams
			// under the same condition, or the command fails with an undeclared parameter.
			StringBuilder wheres = new StringBuilder();

			// A key counts only when it is present and its trimmed text is non-empty; GetParams
			// repeats this exact test for every key.
			if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
			{
				wheres.Append(" AND a.oper_date >= @beginDate ");
			}
			if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
			{
				wheres.Append(" AND a.oper_date <= @endDate ");
			}

			//方案编号(like)
			if (conditions.ContainsKey("plan_no") && !string.IsNullOrEmpty(conditions["plan_no"].ToObject<string>().Trim()))
			{
				// The wildcards come from the parameter values: plan_no is prefix-matched and
				// plan_name is matched anywhere, as built in GetParams.
				wheres.Append(" AND a.plan_no LIKE @plan_no");
			}
			//方案名称(like)
			if (conditions.ContainsKey("plan_name") && !string.IsNullOrEmpty(conditions["plan_name"].ToObject<string>().Trim()))
			{
				wheres.Append(" AND a.plan_name LIKE @plan_name");
			}
			//制单人(like)
			if (conditions.ContainsKey("oper_man") && !string.IsNullOrEmpty(conditions["oper_man"].ToObject<string>().Trim()))
			{
				// GetParams passes oper_man without wildcards, so this LIKE acts as an exact match
				// unless the caller's text contains % itself.
				wheres.Append(" AND a.oper_man LIKE @oper_man");
			}
			//审核状态(=)
			if (conditions.ContainsKey("approve_flag") && !string.IsNullOrEmpty(conditions["approve_flag"].ToObject<string>().Trim()))
			{
				// LIKE is used so GetParams can turn "all" into "%", which matches every non-null
				// approve_flag; any other value matches as typed.
				wheres.Append(" AND a.approve_flag LIKE @approve_flag");
			}

			// The returned text is concatenated directly into the IN(...) lists below, so its
			// content becomes the branch list in the SQL.
			string grantBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, false);
			//管理员不受控制
			if (currentOperId != "1001")
			{
				//地区角色登陆
				if (currentBranchNo == "0000" && isAreaLogin != false)
				{
					// For an area login at branch "0000", an empty grant list adds no branch
					// restriction at all, unlike the store case below, which then matches nothing.
					if (!string.IsNullOrEmpty(grantBranch))
					{
						// Only the first four characters of branch_flag are compared against the
						// granted branch numbers.
						wheres.Append(" AND left(a.branch_flag,4) IN(" + grantBranch + ")");
					}
				}
				else if (currentBranchNo != "0000")
				{
					if (!string.IsNullOrEmpty(grantBranch))
					{
						// For a branch header, plans are kept when their branch's branch_header
						// equals grantBranch, or when the branch is grantBranch itself with
						// trade_type '1'. Here grantBranch is compared with =, so it is used as a
						// single value.
						if (IsBranchHeader(currentBranchNo))//总部直属的特卖店，则扩展到管理其门店的券
						{
							wheres.Append(" AND left(a.branch_flag,4) IN( select branch_no from t_bd_branch_info where branch_header = "
								+ grantBranch + " or (trade_type = '1' and branch_no =" + grantBranch + ") )");
						}
						else
						{
							wheres.Append(" AND left(a.branch_flag,4) IN(" + grantBranch + ")");
						}
					}
					else
					{
						// A store login with no granted branches gets an always-false clause, so
						// the report returns no rows.
						wheres.Append(" AND 1=2");
					}
				}
			}
			string strWheres = wheres.ToString();
			// string.Format fills {0}; the SQL text contains no other braces, so nothing needs
			// escaping.
			string sqlString = string.Format(sql, strWheres);
			return sqlString;
		}

		/// <summary>
		/// 返回分页查询的SQL参数
		/// </summary>
		/// <param name="conditions">查询条件</param>
		/// <param name="time">时间条件</param>
		/// <returns></returns>
		protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
		{
			// Adds parameters under exactly the same conditions as the matching clauses in
			// GetSqlString.
			List<SqlParameter> parameters = new List<SqlParameter>();
			if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
			{
				DateTime? beginDate = conditions["beginDate"].ToObject<DateTime?>();
				// This early lower bound stays in place only if the conversion yields no value.
				DateTime paraBeginDate = new DateTime(1900, 1, 1, 0, 0, 0);
				if (beginDate.HasValue)
				{
					paraBeginDate = beginDate.Value;
				}
				parameters.Add(new SqlParameter("@beginDate", paraBeginDate));
			}
			if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
			{
				DateTime? endDate = conditions["endDate"].ToObject<DateTime?>();
				DateTime paraEndDate = new DateTime(9999, 1, 1, 0, 0, 0);
				if (endDate.HasValue)
				{
					// When the end date is today or later and a time was supplied, that exact
					// moment becomes the bound. Otherwise the end date is moved to 23:59:59 of the
					// same day, so records written during that day still match its oper_date <=
					// test.
					if (DateTime.Compare(endDate.Value, DateTime.Now.Date) >= 0 && time.HasValue)
						paraEndDate = time.Value;
					else
						paraEndDate = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
				}
				parameters.Add(new SqlParameter("@endDate", paraEndDate));
			}
			//方案编号(like)
			if (conditions.ContainsKey("plan_no") && !string.IsNullOrEmpty(conditions["plan_no"].ToObject<string>().Trim()))
			{
				// Prefix match: "P01" becomes "P01%", which finds "P01", "P012" and so on.
				parameters.Add(new SqlParameter("@plan_no", conditions["plan_no"].ToObject<string>().Trim() + "%"));
			}
			//方案名称(like)
			if (conditions.ContainsKey("plan_name") && !string.IsNullOrEmpty(conditions["plan_name"].ToObject<string>().Trim()))
			{
				// Substring match: "spring" becomes "%spring%".
				parameters.Add(new SqlParameter("@plan_name", '%' + conditions["plan_name"].ToObject<string>().Trim() + "%"));
			}
			//制单人(like)
			if (conditions.ContainsKey("oper_man") && !string.IsNullOrEmpty(conditions["oper_man"].ToObject<string>().Trim()))
			{
				parameters.Add(new SqlParameter("@oper_man", conditions["oper_man"].ToObject<string>().Trim()));
			}
			//审核状态(=)
			if (conditions.ContainsKey("approve_flag") && !string.IsNullOrEmpty(conditions["approve_flag"].ToObject<string>().Trim()))
			{
				string approve_flag = conditions["approve_flag"].ToObject<string>().Trim();
				if (approve_flag == "all")
				{
					// "%" matches every non-null approve_flag; rows whose flag is null are still
					// excluded by the LIKE.
					approve_flag = "%";
				}
				parameters.Add(new SqlParameter("@approve_flag", approve_flag));
			}

			return parameters;
		}

		/// <summary>
		/// Maps the DTO to a master entity and three child lists, then runs BeforeInsert and
		/// ValidateBeforeInsert inside one transaction. A failed validation rolls back, sets error
		/// and returns null. Child rows are added and saved one at a time, the master is saved
		/// last, and the commit makes all of them durable together. Exceptions are rethrown to the
		/// caller. The result is converted from the saved master entity.
		/// </summary>
		public VipLsPlanMasterDTO Insert(VipLsPlanMasterDTO master, Dictionary<string, object> dicQueryParams, string currentOperId, string currentBranchNo, ref string error)
		{
			try
			{
				var result = new VipLsPlanMasterDTO();
				var entity = CreateDtoToEntity(master);
				var branchs = CreateDtoToEntityBranchs(master);
				var statistics_certs = CreateDtoToEntityStatistics(master);
				var send_certs = CreateDtoToEntitySend(master);

				using (var transaction = Repository.Database.BeginTransaction())
				{
					// BeforeInsert runs before validation and receives the operator and branch, so
					// validation sees whatever it sets on the entities.
					BeforeInsert(entity, branchs, statistics_certs, send_certs, currentOperId, currentBranchNo);
					if (!ValidateBeforeInsert(entity, branchs, statistics_certs, send_certs, currentBranchNo, ref error))
					{
						transaction.Rollback();
						return null;
					}
					// Each Save writes inside the open transaction. If a later step throws, the
					// transaction is disposed without Commit and the earlier writes are rolled
					// back.
					if (branchs != null && branchs.Count > 0)
					{
						branchs.ForEach(v =>
						{
							Repository.t_vip_ls_plan_branch.Add(v);
							Repository.Save();
						});
					}
					if (statistics_certs != null && statistics_certs.Count > 0)
					{
						statistics_certs.ForEach(v =>
						{
							Repository.t_vip_ls_statistics_cert.Add(v);
							Repository.Save();
						});
					}
					if (send_certs != null && send_certs.Count > 0)
					{
						send_certs.ForEach(v =>
						{
							Repository.t_vip_ls_send_cert.Add(v);
							Repository.Save();
						});
					}
					// The master is written only after all child rows, and the transaction is
					// committed only after that save succeeds.
					Repository.Add(entity);
					Repository.Save();
					transaction.Commit();
				}
				result = ConvertEntityToDto(entity);
				return result;
			}
			catch (Exception e)
			{
				throw e;
			}
		}

		/// <summary>
		/// Copies only plan_no and branch_no from each DTO branch. A null branchs list yields an
		/// empty list, so this method never returns null.
		/// </summary>
		private List<t_vip_ls_plan_branch> CreateDtoToEntityBranchs(VipLsPlanMasterDTO master)
		{
			List<t_vip_ls_plan_branch> entities = new List<t_vip_ls_plan_branch>();
			if (master.branchs != null)
			{
				foreach (var b in master.branchs)
				{
					t_vip_ls_plan_branch entity = new t_vip_ls_plan_branch()
					{
						plan_no = b.plan_no,
						branch_no = b.branch_no
					};
					entities.Add(entity);
				}
			}
			return entities;
		}

		/// <summary>
		/// Checks fields in a fixed order and stops at the first failure, with a message in error.
		/// The order is plan_no, plan_name, begin_date, end_date, vip_type, then usedcert_num,
		/// which must be above zero. At least one branch and one statistics cert are required, and
		/// the send-cert rules run last.
		/// </summary>
		private bool ValidateEntity(t_vip_ls_plan_master entity, List<t_vip_ls_plan_branch> branchs, List<t_vip_ls_statistics_cert> statistics_certs, List<t_vip_ls_send_cert> send_certs, string currentBranchNo, ref string error)
		{
			if (entity.plan_no == null || entity.plan_no == string.Empty)
			{
				error = string.Format(Message.ArgNull, "plan_no");
				return false;
			}
			if (entity.plan_name == null || entity.plan_name == string.Empty)
			{
				error = string.Format(Message.ArgNull, "plan_name");
				return false;
			}
			if (!entity.begin_date.HasValue || !entity.begin_date.HasValue)
			{
				error = string.Format(Message.ArgNull, "begin_date");
				return false;
			}
			if (!entity.end_date.HasValue || !entity.end_date.HasValue)
			{
				error = string.Format(Message.ArgNull, "end_date");
				return false;
			}
			//会员等级有效性校验
			if (entity.vip_type == null || entity.vip_type.Length <= 0)
			{
				error = string.Format(Message.ArgNull, "vip_type");
				return false;
			}
			// "ALL" is accepted without a lookup; any other vip_type must exist as a type_id in
			// t_rm_vip_type.
			if (entity.vip_type != "ALL")
			{
				var vip_type = Repository.t_rm_vip_type.Where(v => v.type_id == entity.vip_type);
				if (!vip_type.Any())
				{
					error = string.Format("会员等级【{0}】无效，请检查输入的数据！", entity.vip_type);
					return false;
				}
			}

			//使用券使用限量
			if (!entity.usedcert_num.HasValue || entity.usedcert_num <= 0)
			{
				error = string.Format(Message.ArgNull, "usedcert_num");
				return false;
			}
			//备货门店校验
			if (branchs == null || branchs.Count <= 0)
			{
				error = string.Format(Message.ArgNull, "branchs");
				return false;
			}
			//统计券校验
			if (statistics_certs == null || statistics_certs.Count <= 0)
			{
				error = string.Format(Message.ArgNull, "statistics_certs");
				return false;
			}
			//发送券校验
			if (!ValidateSendCerts(send_certs, currentBranchNo, ref error))
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Requires at least one send cert, then checks each code against its base info,
		/// left-joined to its generation setting. A code with no base-info row is skipped without
		/// an error. For a found code, gen_type must be "1" or "3" and send_status must be "0".
		/// validity_type "2" passes outright, while "1" passes only when the current moment lies
		/// between begin_date and end_date, so a "1" cert whose end_date has passed fails. When
		/// limit_sendbranch is not "0", the current branch must be listed in
		/// t_rm_giftcert_sendbranch.
		/// </summary>
		private bool ValidateSendCerts(List<t_vip_ls_send_cert> send_certs, string currentBranchNo, ref string error)
		{
			if (send_certs == null || send_certs.Count <= 0)
			{
				error = string.Format(Message.ArgNull, "send_certs");
				return false;
			}
			foreach (var cert in send_certs)
			{
				var queyrGiftcert = from g in Repository.t_rm_giftcert_baseinfo
									where g.cert_code == cert.cert_code
									join gen in Repository.t_rm_giftcert_genset on g.cert_code equals gen.cert_code into gen_left
									from gen_var in gen_left.DefaultIfEmpty()
									select new
									{
										//券的发放状态
										send_status = g.send_status,
										//券的有效类型
										validity_type = g.validity_type,
										//券的开始时间
										begin_date = g.begin_date,
										//券的截止时间
										end_date = g.end_date,
										//发放方式
										gen_type = gen_var.gen_type,
										//限制发放门店范围 0不限 1限制
										limit_sendbranch = g.limit_sendbranch
									};

				// Only the first joined row is checked. A cert with no genset row gets a null
				// gen_type through the left join, so it fails the gen_type test below.
				if (queyrGiftcert.Any())
				{
					var giftcert = queyrGiftcert.First();
					//只有前台发放的券才能做营销活动的赠送
					if (giftcert.gen_type != "1" && giftcert.gen_type != "3")
					{
						error = string.Format("赠送券【{0}】前台发放设置不是自动生成券号类型，不能用于赠送！", cert.cert_code);
						return false;
					}
					//赠送的卡券发放状态为停止发，则赠送的卡券无效
					if (giftcert.send_status != "0")
					{
						error = string.Format("赠送券【{0}】已经停止发放，不能用于赠送！", cert.cert_code);
						return false;
					}
					//判断赠送券是否有效
					if (!(
						(giftcert.validity_type == "1" && giftcert.begin_date <= DateTime.Now && giftcert.end_date >= DateTime.Now) || giftcert.validity_type == "2"
						))
					{
						error = string.Format("赠送券【{0}】已经失效，不能用于赠送！", cert.cert_code);
						return false;
					}
					//判断赠送券是否有发放该门店的权限
					if (giftcert.limit_sendbranch != "0")
					{
						var queryGiftcertSendBranch = from sb in Repository.t_rm_giftcert_sendbranch
													  where sb.cert_code == cert.cert_code && sb.branch_no == currentBranchNo
													  select sb;
						if (!queryGiftcertSendBranch.Any())
						{
							error = string.Format("赠送券【{0}】发券门店不包含【{1}】，不能用于赠送！", cert.cert_code, currentBranchNo);
							return false;
						}
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Follows the same conversion and transaction flow as Insert, but through BeforeModify and
		/// ValidateBeforeModify. All stored child rows of the plan are deleted and the posted ones
		/// are added, so the child tables are replaced as a whole rather than merged. Exceptions
		/// are rethrown.
		/// </summary>
		public VipLsPlanMasterDTO Modify(VipLsPlanMasterDTO master, Dictionary<string, object> dicQueryParams, string currentBranchNo, ref string error)
		{
			try
			{
				var result = new VipLsPlanMasterDTO();
				var entity = CreateDtoToEntity(master);
				var branchs = CreateDtoToEntityBranchs(master);
				var statistics_certs = CreateDtoToEntityStatistics(master);
				var send_certs = CreateDtoToEntitySend(master);

				using (var transaction = Repository.Database.BeginTransaction())
				{
					BeforeModify(entity, branchs, statistics_certs, send_certs);
					if (!ValidateBeforeModify(entity, branchs, statistics_certs, send_certs, currentBranchNo, ref error))
					{
						transaction.Rollback();
						return null;
					}
					//先删除子表信息
					var old_branchs = Repository.t_vip_ls_plan_branch.Where(v => entity.plan_no == v.plan_no);
					var old_stats = Repository.t_vip_ls_statistics_cert.Where(v => entity.plan_no == v.plan_no);
					var old_sends = Repository.t_vip_ls_send_cert.Where(v => entity.plan_no == v.plan_no);
					if (old_branchs.Any())
					{
						// The rows are materialised with ToList before any are removed, so removal
						// does not change a set that is still being enumerated.
						var list = old_branchs.ToList();
						list.ForEach(v =>
						{
							Repository.t_vip_ls_plan_branch.Remove(v);
							Repository.Save();
						});
					}

					if (old_stats.Any())
					{
						var list = old_stats.ToList();
						list.ForEach(v =>
						{
							Repository.t_vip_ls_statistics_cert.Remove(v);
							Repository.Save();
						});
					}
					if (old_sends.Any())
					{
						var list = old_sends.ToList();
						list.ForEach(v =>
						{
							Repository.t_vip_ls_send_cert.Remove(v);
							Repository.Save();
						});

					}
					//添加新的子表信息
					if (branchs != null && branchs.Count > 0)
					{
						branchs.ForEach(v =>
						{
							Repository.t_vip_ls_plan_branch.Add(v);
							Repository.Save();
						});
					}

					if (statistics_certs != null && statistics_certs.Count > 0)
					{
						statistics_certs.ForEach(v =>
						{
							Repository.t_vip_ls_statistics_cert.Add(v);
							Repository.Save();
						});
					}

					if (send_certs != null && send_certs.Count > 0)
					{
						send_certs.ForEach(v =>
						{
							Repository.t_vip_ls_send_cert.Add(v);
							Repository.Save();
						});
					}

					//更新主表，修改可用的字段（修改）
					var modifyPropertys = new List<Expression<Func<t_vip_ls_plan_master, object>>>();
					// Only these six properties are handed to UpdateProperties. The approval, stop
					// and operator columns are not in the list.
					modifyPropertys.Add(e => e.plan_name);
					modifyPropertys.Add(e => e.begin_date);
					modifyPropertys.Add(e => e.end_date);
					modifyPropertys.Add(e => e.vip_type);
					modifyPropertys.Add(e => e.usedcert_num);
					modifyPropertys.Add(e => e.plan_memo);
					//更新其他属性
					Repository.UpdateProperties(entity, modifyPropertys);
					//保存
					Repository.Save();
					//提交
					transaction.Commit();
				}
				result = ConvertEntityToDto(entity);
				return result;
			}
			catch (Exception e)
			{
				throw e;
			}
		}

		/// <summary>
		/// Returns null with error set both when no plan has this number and when the query throws;
		/// in the second case the exception message becomes the error.
		/// </summary>
		public VipLsPlanMasterDTO QueryById(string plan_no, Dictionary<string, object> dicQueryParams, ref string error)
		{
			var result = new VipLsPlanMasterDTO();
			try
			{
				t_vip_ls_plan_master master = new t_vip_ls_plan_master();
				var query = Repository.t_vip_ls_plan_master.Where(v => v.plan_no == plan_no);
				if (query.Any())
				{
					master = query.First();
					result = ConvertEntityToDto(master);
				}
				else
				{
					error = string.Format("券使用营销方案{0}不存在！", plan_no);
					result = null;
				}

				return result;
			}
			catch (Exception e)
			{
				error = e.Message;
				return null;
			}


		}

		/// <summary>
		/// Deletes every plan in one transaction. The first plan that fails ValidateBeforeDelete
		/// rolls back all plans already deleted in this call and returns false. For each plan the
		/// three child tables are cleared before the master row is removed. Unlike Insert and
		/// Modify, exceptions are caught and reported through error.
		/// </summary>
		public bool Delete(List<VipLsPlanMasterDTO> dtos, Dictionary<string, object> dicQueryParams, ref string error)
		{
			try
			{
				// Conversion runs before the transaction starts, so an exception while converting
				// aborts before any row is touched.
				var entitys = dtos.ConvertAll(v => CreateDtoToEntity(v));
				using (var transaction = Repository.Database.BeginTransaction())
				{
					foreach (var entity in entitys)
					{
						//删除前预处理
						if (!ValidateBeforeDelete(entity, ref error))
						{
							transaction.Rollback();
							return false;
						}
						var old_branchs = Repository.t_vip_ls_plan_branch.Where(v => entity.plan_no == v.plan_no);
						var old_stats = Repository.t_vip_ls_statistics_cert.Where(v => entity.plan_no == v.plan_no);
						var old_sends = Repository.t_vip_ls_send_cert.Where(v => entity.plan_no == v.plan_no);
						if (old_branchs.Any())
						{
							var list = old_branchs.ToList();
							list.ForEach(v =>
							{
								Repository.t_vip_ls_plan_branch.Remove(v);
								Repository.Save();
							});
						}

						if (old_stats.Any())
						{
							var list = old_stats.ToList();
							list.ForEach(v =>
							{
								Repository.t_vip_ls_statistics_cert.Remove(v);
								Repository.Save();
							});
						}
						if (old_sends.Any())
						{
							var list = old_sends.ToList();
							list.ForEach(v =>
							{
								Repository.t_vip_ls_send_cert.Remove(v);
								Repository.Save();
							});

						}
						// The entity removed here is the one converted from the DTO, not a row
						// loaded from the database.
						Repository.Remove(entity);
						Repository.Save();
					}
					transaction.Commit();
				}
			}
			catch (Exception e)
			{
				error = e.Message;
				return false;
			}
			return true;
		}

		/// <summary>
		/// Copies plan_no, cert_code and send_num; a null send_certs list gives an empty list.
		/// </summary>
		private List<t_vip_ls_send_cert> CreateDtoToEntitySend(VipLsPlanMasterDTO master)
		{
			List<t_vip_ls_send_cert> entities = new List<t_vip_ls_send_cert>();
			if (master.send_certs != null)
			{
				foreach (var c in master.send_certs)
				{
					t_vip_ls_send_cert entity = new t_vip_ls_send_cert()
					{
						plan_no = c.plan_no,
						cert_code = c.cert_code,
						send_num = c.send_num,
					};
					entities.Add(entity);
				}
			}
			return entities;
		}
		/// <summary>
		/// Copies only plan_no and cert_code; a null statistics_certs list gives an empty list.
		/// </summary>
		private List<t_vip_ls_statistics_cert> CreateDtoToEntityStatistics(VipLsPlanMasterDTO master)
		{
			List<t_vip_ls_statistics_cert> entities = new List<t_vip_ls_statistics_cert>();
			if (master.statistics_certs != null)
			{
				foreach (var c in master.statistics_certs)
				{
					t_vip_ls_statistics_cert entity = new t_vip_ls_statistics_cert()
					{
						plan_no = c.plan_no,
						cert_code = c.cert_code
					};
					entities.Add(entity);
				}
			}
			return entities;
		}

		/// <summary>
		/// Allows deletion only when the plan exists and its stored approve_flag is neither "1" nor
		/// "2", so null, blank and "0" pass.
		/// </summary>
		protected bool ValidateBeforeDelete(t_vip_ls_plan_master entity, ref string error)
		{
			if (entity.plan_no == null || entity.plan_no == string.Empty)
			{
				error = string.Format(Message.ArgNull, "plan_no");
				return false;
			}
			//只有未审核的方案能被删除
			var queryMaster = Repository.t_vip_ls_plan_master.AsNoTracking().Where(v => v.plan_no == entity.plan_no);
			if (queryMaster.Any())
			{
				var master = queryMaster.First();
				if (master.approve_flag == "1")
				{
					error = string.Format("券使用营销方案【{0}】已被审核，不能删除！", entity.plan_no);
					return false;
				}
				if (master.approve_flag == "2")
				{
					error = string.Format("券使用营销方案【{0}】已被终止，不能删除！", entity.plan_no);
					return false;
				}
			}
			else
			{
				error = string.Format("券使用营销方案【{0}】不存在，可能已经删除！", entity.plan_no);
				return false;
			}
			return true;
		}

		/// <summary>
		/// Applies the same state check as deletion, then loads the plan's stored send certs and
		/// runs ValidateSendCerts on them. Coupons that stopped issuing or expired after the plan
		/// was saved therefore block approval.
		/// </summary>
		private bool ValidateBeforeApprove(t_vip_ls_plan_master master, string currentBranchNo, ref string error)
		{
			//只有未审核的方案能被审核
			var queryMaster = Repository.t_vip_ls_plan_master.AsNoTracking().Where(v => v.plan_no == master.plan_no);
			if (queryMaster.Any())
			{
				var temp = queryMaster.First();
				if (temp.approve_flag == "1")
				{
					error = string.Format("券使用营销方案【{0}】已被审核，不能再次审核！", master.plan_no);
					return false;
				}
				if (temp.approve_flag == "2")
				{
					error = string.Format("券使用营销方案【{0}】已被终止，不能审核！", master.plan_no);
					return false;
				}
			}
			else
			{
				error = string.Format("券使用营销方案【{0}】不存在，可能已经删除！", master.plan_no);
				return false;
			}
			//获取方案的发送券
			List<t_vip_ls_send_cert> send_certs = new List<t_vip_ls_send_cert>();
			// When the plan has no send-cert rows, the list stays empty and ValidateSendCerts
			// reports send_certs as missing.
			var query = Repository.t_vip_ls_send_cert.Where(v => v.plan_no == master.plan_no);
			if (query.Any())
			{
				send_certs = query.ToList();
			}
			//发送券校验
			if (!ValidateSendCerts(send_certs, currentBranchNo, ref error))
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Allows stopping only an existing plan whose approve_flag is not "0", not blank and not
		/// "2".
		/// </summary>
		private bool ValidateBeforeStop(t_vip_ls_plan_master master, ref string error)
		{
			//只有已经审核（审核状态是空也表示是未审核）的方案能被终止
			var queryMaster = Repository.t_vip_ls_plan_master.AsNoTracking().Where(v => v.plan_no == master.plan_no);
			if (queryMaster.Any())
			{
				var temp = queryMaster.First();
				if (temp.approve_flag == "0" || string.IsNullOrWhiteSpace(temp.approve_flag))
				{
					error = string.Format("券使用营销方案【{0}】未审核，无需终止！", master.plan_no);
					return false;
				}
				if (temp.approve_flag == "2")
				{
					error = string.Format("券使用营销方案【{0}】已被终止，不能再次终止！", master.plan_no);
					return false;
				}
			}
			else
			{
				error = string.Format("券使用营销方案【{0}】不存在，可能已经删除！", master.plan_no);
				return false;
			}
			return true;
		}


		/// <summary>
		/// Collects predicates over t_rm_giftcert_baseinfo and passes them to Repository.Query with
		/// cert_code ordering and the paging values; Repository.Query also sets total. The returned
		/// page is then joined to the generation settings to build CouponTypeDTO rows. With
		/// status_flag on, only coupons that are valid today, still issuing, sendable from the
		/// login branch and of gen_type "1" or "3" are listed.
		/// </summary>
		public List<CouponTypeDTO> QueryCouponTypes(string query, int? pageIndex, int? pageSize, out int total, string currentAreaNo, string loginBranchNo, bool isAreaLogin, bool status_flag)
		{
			//组装查询条件
			var queryWheres = new List<Expression<Func<t_rm_giftcert_baseinfo, bool>>>();
			// The search text matches cert_code or memo as a substring, or selects a coupon type
			// when it is part of one of the three type names.
			if (!string.IsNullOrEmpty(query.Trim()))
			{
				var cpType = "";
				// The test asks whether the typed text is a piece of the name, not the reverse, so
				// typing just "券" selects type "0" because this branch is checked first.
				if ("代金券".Contains(query.Trim()))
				{
					cpType = "0";
				}
				else if ("领用券".Contains(query.Trim()))
				{
					cpType = "1";
				}
				else if ("折扣券".Contains(query.Trim()))
				{
					cpType = "2";
				}
				queryWheres.Add(e =>
					e.cert_code.Contains(query.Trim())
					|| e.memo.Contains(query.Trim())
					|| e.cert_type.Equals(cpType)
				);
			}
			if (status_flag)
			{
				// Today's midnight is used as the reference, so a coupon whose end_date falls
				// anywhere within today still qualifies. ValidateSendCerts compares with the
				// current moment instead.
				var dtNow = DateTime.Parse(DateTime.Now.ToShortDateString() + " 00:00:00");
				queryWheres.Add(e =>
					(e.validity_type == "1" && e.begin_date <= dtNow && e.end_date >= dtNow)//发布当日开始生效
					|| e.validity_type == "2"//发布后开始有效
				);
				// The coupon must still be issuing. When limit_sendbranch is not "0", the login
				// branch must also appear in t_rm_giftcert_sendbranch, mirroring the check in
				// ValidateSendCerts.
				queryWheres.Add(e => e.send_status == "0");//券发放未停止
				queryWheres.Add(e => e.limit_sendbranch == "0" || Repository.t_rm_giftcert_sendbranch.Any(gb => gb.cert_code == e.cert_code && gb.branch_no == loginBranchNo));
			}


			// Every listed coupon needs at least one genset row. With status_flag off the gen_type
			// part is always true, so any genset row is enough.
			queryWheres.Add(e => Repository.t_rm_giftcert_genset.Any(gen => gen.cert_code == e.cert_code && (gen.gen_type == "1" || gen.gen_type == "3" || !status_flag)));
			var queryGifts = Repository.Query<t_rm_giftcert_baseinfo, string>(
							queryWheres
							, e => e.cert_code   //按证书编号排序
							, true
							, pageIndex
							, pageSize
							, out total);

			// The genset join is an inner join, so coupons without a genset row never appear, even
			// with status_flag off. The paged query above already keeps only such coupons, so pages
			// and total count the coupons listed.
			var queryGiftTypes = from g in queryGifts
								 join genset in Repository.t_rm_giftcert_genset on g.cert_code equals genset.cert_code
								 where (genset.gen_type == "1" || genset.gen_type == "3") || !status_flag//只有状态开关打开的情况下才判断卡券类型是否是可以赠送的用法
								 select new CouponTypeDTO
								 {
									 // cert_type is trimmed before "0", "1" and "2" are mapped to
									 // type names; any other code gets the unknown-type label.
									 // cert_amt and FaceValue carry the same amount.
									 id = g.cert_code,//证书编号,
									 name = g.cert_type.Trim() == "0" ? "代金券" : (g.cert_type.Trim() == "1" ? "领用券" : (g.cert_type.Trim() == "2" ? "折扣券" : "未知券类型")),//证书编号,
									 memo = g.memo,//券描述
									 cert_amt = g.cert_amt,
									 FaceValue = g.cert_amt,// 券面额，用于查询时，表格的插入列的一个定义
								 };

			return queryGiftTypes.ToList();
		}
    }
}
