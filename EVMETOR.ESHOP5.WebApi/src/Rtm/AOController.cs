/*
 * Serves list queries and settings for AO cash sheets stored as t_fm_cash_master and
 * t_fm_cash_detail rows, on top of BaseSheetController. It overrides three base hooks with
 * AO-specific behaviour. CreateOrderByExpression turns the request's sort field into a sort key.
 * CreateWhereExpression adds branch scoping, the AO transaction filter and optional approval and
 * amount filters to the base filters. BuildSubOrderSystemSetting adds sheet behaviour flags read
 * from the AOAppService.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

using EVMETOR.ESHOP5.Application.Rtm;
using EVMETOR.ESHOP5.PublicComponent;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using System.Data.Entity;
using Newtonsoft.Json.Linq;

namespace EVMETOR.ESHOP5.WebApi.Rtm
{
	public class AOController : BaseSheetController<AOMasterDTO, AODetailDTO, AOOrderDTO, t_fm_cash_master, t_fm_cash_detail>
	{
		public AOController()
			: base(new AOAppService())
		{
		}
		/// <summary>
		/// Direction is ascending only when "order" is exactly "asc", so a missing or other value
		/// means descending. A missing, empty or unlisted "sort" field returns null.
		/// </summary>
		protected override Expression<Func<AOOrderDTO, object>> CreateOrderByExpression(JObject data, out bool asc)
		{
			Expression<Func<AOOrderDTO, object>> orderExpression = null;
			var q = data["sort"] != null ? data["sort"].ToObject<string>() : "";
			var order = data["order"] != null ? data["order"].ToObject<string>() : "";

			asc = (order == "asc");

			if (!string.IsNullOrEmpty(q))
			{
				switch (q)
				{
					case "sheet_no":
						orderExpression = e => e.sheet_no;
						break;
					case "approved":
						orderExpression = e => new { e.approved };
						break;
					case "branch_name":
						orderExpression = e => e.branch_name;
						break;
					case "oper_date":
						orderExpression = e => new { e.oper_date };
						break;
					case "sheet_amount":
						orderExpression = e => new { e.sheet_amount };
						break;
				}
			}

			return orderExpression;
		}
		/// <summary>
		/// Starts from the base filter list and adds to it. The special operator skips branch
		/// scoping, but every caller gets the AO transaction filter.
		/// </summary>
		protected override List<Expression<Func<t_fm_cash_master, bool>>> CreateWhereExpression(JObject data)
		{
			var where = base.CreateWhereExpression(data);

			#region 品类特殊处理
			//非总经理登陆处理
			if (CurrentOperId != PublicConst.SPECIAL_OPER_ID)
			{
				IQueryable<string> lstBranchNo;
				var dbRepos = new EvmetorRepository();
				// This list stays empty when no branch matches. Then Contains is false for every
				// row, so only the current branch matches, or nothing at all in the area case.
				var lstChild = new List<string>();
				//总部登陆对应品类
				if (GlobalContext.Gvar.IsBranchLeague)
				{


					lstBranchNo = from a in dbRepos.t_bd_branch_info.Where(
									   a => a.trade_type != PublicConst.TRADE_TYPE_BR
									   && a.branch_header == CurrentBranchNo
									 )
								  select a.branch_no;
					if (lstBranchNo.Any())
					{
						lstChild = lstBranchNo.ToList();
					}



					where.Add(e => lstChild.Contains(e.branch_no)
						|| e.branch_no == CurrentBranchNo);
				}



				else if (IsAreaLogin && !string.IsNullOrEmpty(CurrentAreaNo.Trim()))
				{
					lstBranchNo = from a in dbRepos.t_bd_branch_info.Where(
					   a => a.trade_type != PublicConst.TRADE_TYPE_BR
					   && a.branch_clsno == CurrentAreaNo.Trim())
								  select a.branch_no;
					if (lstBranchNo.Any())
					{
						lstChild = lstBranchNo.ToList();
					}

					where.Add(e => lstChild.Contains(e.branch_no));
				}
				//离散品类登陆
				else if (CurrentBranchNo == PublicConst.BASE_BRANCH_NO)
				{
					lstBranchNo = from a in dbRepos.t_bd_branch_info.Where(
									   a => a.trade_type != PublicConst.TRADE_TYPE_BR
									   && a.trade_type != PublicConst.TRADE_TYPE_MODEL
									   && a.branch_header == CurrentBranchNo)
								  select a.branch_no;
					if (lstBranchNo.Any())
					{
						lstChild = lstBranchNo.ToList();
					}



					where.Add(e => lstChild.Contains(e.branch_no)
						|| e.branch_no == CurrentBranchNo);
				}
				else
				{
					where.Add(e => e.branch_no == CurrentBranchNo);
				}
			}
			#endregion 品类特殊处理

			where.Add(m => m.trans_no == TransNoConst.AO);

			bool approved;

			// The filter applies only when "approved" parses as a bool. "true" keeps sheets whose
			// approve_flag equals SHEET_NOR, "false" keeps the rest, and other text adds no
			// filter.
			if (data["approved"] != null && bool.TryParse(data["approved"].ToString(), out approved))
			{
				if (approved)
				{
					where.Add(x => x.approve_flag == PublicConst.SHEET_NOR);  //已审核
				}
				else
				{
					where.Add(x => x.approve_flag != PublicConst.SHEET_NOR);  //未审核
				}
			}

			if (data["sheetAmt"] != null)
			{
				var sheetAmt = data["sheetAmt"].ToObject<string>();
				Decimal sheetAmtm = 0;
				// For example, "100" keeps sheets with an amount above 100 and drops null amounts.
				// "0", negative or non-numeric values add no filter.
				if (decimal.TryParse(sheetAmt, out sheetAmtm) && sheetAmtm > 0)
				{
					where.Add(e => e.sheet_amount != null && (decimal)e.sheet_amount > sheetAmtm);
				}
			}

			return where;
		}
		/// <summary>
		/// Adds five flags after the base settings. JObject.Add throws if a property name is
		/// already present, so the base must not add these names.
		/// </summary>
		protected override void BuildSubOrderSystemSetting(JObject setting)
		{
			base.BuildSubOrderSystemSetting(setting);
			setting.Add(new JProperty("printAfterApprove", _sheetAS.PrintAfterApprove));
			setting.Add(new JProperty("promptApproveAfterSave", _sheetAS.PromptApproveAfterSave));
			setting.Add(new JProperty("invalidSaveWhenLargeNum", _sheetAS.InvalidSaveWhenLargeNum));
			setting.Add(new JProperty("printBranch", _sheetAS.PrintBranch));
			setting.Add(new JProperty("autoSave", _sheetAS.AutoSave));
		}
	}
}
