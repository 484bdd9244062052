/*
 * Serves the web endpoints for "AP" sheets: paged and filtered lists of sheet masters, detail
 * export, branch lookups, and agreeing to or disagreeing with a sheet. Every data call goes
 * through the APAppService the constructor hands to the base controller; APAS and BusAS reach that
 * service. For a list request, QueryOrders checks the paging keys, turns the request JSON into
 * predicates with CreateWhereExpression and a sort key with CreateOrderByExpression, then passes
 * them to APAS.GetOrders. The other overrides fill settings objects, format grid cells and
 * recompute detail totals when the base controller calls them.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.DCM;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Http;
using System.Web.Http;

namespace EVMETOR.ESHOP5.WebApi.DCM
{
	/// <summary>
	/// Binds the generic sheet controller to the AP master, detail, order and item DTOs and to the
	/// t_im_sheet_master / t_im_sheet_detail entities.
	/// </summary>
	public class APController : BaseFSBusinessController<APMasterDTO, APDetailDTO, APOrderDTO, APItemDTO,
		BaseBarcodeQtyDTO,
		t_im_sheet_master, t_im_sheet_detail>
	{
		/// <summary>
		/// The service created here is the only one the base holds, so every later call through
		/// BaseAS or APAS uses this instance.
		/// </summary>
		public APController()
			: base(new APAppService())
		{
		}

		/// <summary>
		/// Casts the base service back to APAppService so AP-only members such as TransApprArea and
		/// AgreeOrDisagreeSheet can be reached; it depends on the constructor above having passed
		/// that type.
		/// </summary>
		protected APAppService APAS
		{
			get
			{
				return (APAppService)this.BaseAS;
			}
		}

		#region CompleteItemsValidPriceInfo

		/// <summary>
		/// Builds one detail per requested item number, then lets the service fill the price fields
		/// on those same objects in place, so the returned list has the same order and length as
		/// itemNos.
		/// </summary>
		protected override List<APDetailDTO> CompleteItemsValidPriceInfo(string branchNo, string curOperId, string curBranchNo, Dictionary<string, object> queryParams, List<string> itemNos)
		{
			List<APDetailDTO> retDTO = new List<APDetailDTO>();
			itemNos.ForEach(p => retDTO.Add(new APDetailDTO { item_no = p }));
			APAS.CompletePriceInfo(retDTO, branchNo, queryParams, curOperId, curBranchNo);
			return retDTO;
		}

		#endregion CompleteItemsValidPriceInfo

		#region CreateWhetherExpression

		/// <summary>
		/// Each present, non-empty request key adds one predicate to the list, and absent keys add
		/// nothing. The lambdas capture local variables, so the values are fixed when each
		/// predicate is built.
		/// </summary>
		protected override List<Expression<Func<t_im_sheet_master, bool>>> CreateWhereExpression(JObject data)
		{
			List<Expression<Func<t_im_sheet_master, bool>>> lst = new List<Expression<Func<t_im_sheet_master, bool>>>();

			if (data["beginDate"] != null)
			{
				var bDate = data["beginDate"].ToObject<DateTime?>();
				if (bDate != null)
				{
					lst.Add(m => m.oper_date >= bDate);
				}
			}

			// The end date is moved to 23:59:59 of the same day so the whole end day is included;
			// a value at midnight would otherwise drop every sheet dated later that day.
			if (data["endDate"] != null)
			{
				var eDate = data["endDate"].ToObject<DateTime?>();
				if (eDate != null)
				{
                    eDate = ((DateTime)eDate).AddHours(23).AddMinutes(59).AddSeconds(59);
                    lst.Add(m => m.oper_date <= eDate);
				}
			}

			if (data["memo"] != null)
			{
				var memo = data["memo"].ToObject<string>();
				if (!String.IsNullOrEmpty(memo))
				{
					lst.Add(m => m.memo.Contains(memo));
				}
			}

			if (data["sheetNo"] != null)
			{
				var sheetNo = data["sheetNo"].ToObject<string>();
				if (!String.IsNullOrEmpty(sheetNo))
				{
					lst.Add(m => m.sheet_no.Contains(sheetNo));
				}
			}

			if (data["operId"] != null)
			{
				var operId = data["operId"].ToObject<string>();
				if (!String.IsNullOrEmpty(operId))
				{
					lst.Add(m => m.oper_id == operId);
				}
			}

			// The value is upper-cased before comparing, so "all" and "true" match too; "ALL" adds
			// no filter, "TRUE" keeps approve_flag "1", and any other text keeps every sheet whose
			// approve_flag is not "1".
			if (data["approved"] != null)
			{
				var approved = data["approved"].ToObject<string>().ToUpper();
				if (approved != "ALL")
				{
					if (approved == "TRUE")
					{
						lst.Add(x => x.approve_flag == "1");
					}
					else
					{
						lst.Add(x => x.approve_flag != "1");
					}
				}
			}

			//查看非总部单据权限控制
			if (CurrentOperId != "1001")
			{
                // Operators other than "1001" are limited to the branches in the grant list
                // returned for them; operator "1001" skips this block and gets no branch limit
                // from it.
                IOperGrantService ser = new OperGrantService();
                var gr = ser.GetGrantBranchForSheet1(CurrentOperId,CurrentBranchNo,CurrentBranchTradeType,IsAreaLogin,CurrentAreaNo,"1");
                var grantBraList = gr.GrantBranchNoList();
                // With an area login the grant list is matched against the first four characters
                // of d_branch_no; otherwise it is matched against the first four characters of
                // branch_flag.
                if (IsAreaLogin)
				{
					lst.Add(m => grantBraList.Contains(m.d_branch_no.Substring(0, 4)));
				}
				else
				{
                    //查看本门店单据
                    if (CurrentBranchNo == "0000")
                    {
                        // Because && binds tighter than ||, this keeps sheets whose branch_flag
                        // prefix equals the current branch, or approved sheets from another branch
                        // that is in the grant list.
                        lst.Add(m => m.branch_flag.Substring(0, 4) == CurrentBranchNo ||
                                (m.branch_flag.Substring(0, 4) != CurrentBranchNo && m.approve_flag == "1") && grantBraList.Contains(m.branch_flag.Substring(0, 4))
                        );
                    }
                    else if (CurrentBranchTradeType == "1")
                    {
                        // For trade type "1", only approved sheets from granted branches are
                        // shown.
                        lst.Add(m => grantBraList.Contains(m.branch_flag.Substring(0, 4)) && m.approve_flag == "1");
                    }
                    else
                    {
                        lst.Add(m => grantBraList.Contains(m.branch_flag.Substring(0, 4)));
                    }
				}
			}

            //进价单
            lst.Add(m => m.trans_no == "AP");


            // Branch filtering is done after the fixed trans_no "AP" predicate is added, and both
            // apply to the same query.
            if (data["branchNo"] != null)
            {
                var branchNo = data["branchNo"].ToObject<string>();
                if (!String.IsNullOrEmpty(branchNo))
                {
                    // A code longer than four characters after trimming must match d_branch_no
                    // exactly; a shorter one matches as a four-character prefix, so "0101" keeps
                    // any d_branch_no starting with "0101". The prefix comparison uses the
                    // untrimmed value.
                    if (branchNo.Trim().Length > 4)
                    {
                        lst.Add(m => m.d_branch_no == branchNo.Trim());
                    }
                    else
                    {
                        lst.Add(m => m.d_branch_no.Substring(0, 4) == branchNo);
                    }
                }
            }

            // The request key is spelled "hqAppriveStatus", so clients must send that exact name.
            if (data["hqAppriveStatus"] != null)
            {
                var hqApproveStatus = data["hqAppriveStatus"].ToObject<string>();
                if (!String.IsNullOrEmpty(hqApproveStatus) && !"ALL".Equals(hqApproveStatus.ToUpper()))
                {
                    if ("0".Equals(hqApproveStatus.ToUpper()))
                    {
                        // Status "0" also keeps rows whose other_appr_flag is null, so sheets that
                        // were never given a value count as "0"; any other status needs an exact
                        // match.
                        lst.Add(m => m.other_appr_flag == hqApproveStatus || m.other_appr_flag == null);
                    }
                    else
                    {
                        lst.Add(m => m.other_appr_flag == hqApproveStatus);
                    }
                }
            }

            return lst;
		}

		#endregion CreateWhetherExpression

		#region CreateOrderExpression

		/// <summary>
		/// Returns null for a sort name not listed below, and falls back to oper_date when no sort
		/// is given. Ascending is chosen only when order is exactly "asc", so a missing or
		/// different order value sorts descending.
		/// </summary>
		protected override Expression<Func<APOrderDTO, object>> CreateOrderByExpression(JObject data, out Boolean asc)
		{
			Expression<Func<APOrderDTO, object>> sortExp = null;
			var sort = data["sort"] != null ? data["sort"].ToObject<string>() : "";
			var order = data["order"] != null ? data["order"].ToObject<string>() : "";
			asc = order == "asc";

			if (!String.IsNullOrEmpty(sort))
			{
				switch (sort)
				{
					case "sheet_no":
						{
							sortExp = e => e.sheet_no;
							break;
						}
					case "approved":
						{
                            // approved, oper_date and sheet_amt are wrapped in an anonymous
                            // object, while the string columns are returned directly.
                            sortExp = e => new { e.approved };
							break;
						}
					case "branch_name":
						{
							sortExp = e => e.branch_name;
							break;
						}
					case "sup_name":
						{
							sortExp = e => e.sup_name;
							break;
						}
					case "oper_date":
						{
                            sortExp = e => new { e.oper_date };
							break;
						}
                    case "sheet_amt":
                        {
                            sortExp = e => new { e.sheet_amt };
                            break;
                        }
				}
			}
			else
			{
                sortExp = e => new { e.oper_date };
			}

			return sortExp;
		}

		#endregion CreateOrderExpression

		#region BuildATSubOrderSystemSetting

		/// <summary>
		/// Adds the AP approval switches and the login mode after the base settings. JObject.Add
		/// throws if a property with the same name already exists, so these names must not also be
		/// added by the base.
		/// </summary>
		protected override void BuildSubOrderSystemSetting(JObject setting)
		{
			base.BuildSubOrderSystemSetting(setting);
            setting.Add(new JProperty("transApprArea", APAS.TransApprArea));
			setting.Add(new JProperty("transApprHQ", APAS.TransApprHQ));
			setting.Add(new JProperty("isAreaLogin", IsAreaLogin));
		}

		#endregion BuildATSubOrderSystemSetting

		#region BuildATSubQuerySystemSetting

		/// <summary>
		/// Gives the query page the current branch number, name and trade type.
		/// </summary>
		protected override void BuildSubQuerySystemSetting(JObject setting)
		{
			setting.Add(new JProperty("currentBranchNo", CurrentBranchNo));
			setting.Add(new JProperty("currentBranchName", CurrentBranchName));
			setting.Add(new JProperty("currentBranchTradeType", CurrentBranchTradeType));
		}

		#endregion BuildATSubQuerySystemSetting

		#region QueryOrders

		/// <summary>
		/// The rows and page keys are required even when loadAll is set, because they are checked
		/// first.
		/// </summary>
		public override GridResponseDTO<APOrderDTO> QueryOrders(JObject data)
		{
			GridResponseDTO<APOrderDTO> ret = new GridResponseDTO<APOrderDTO>();
			try
			{
				if (data == null)
				{
					ret.success = false;
					ret.message = String.Format(Message.ArgNull, "data");
					return ret;
				}
				if (data["rows"] == null)
				{
					ret.success = false;
					ret.message = String.Format(Message.ArgNull, "rows");
					return ret;
				}
				if (data["page"] == null)
				{
					ret.success = false;
					ret.message = String.Format(Message.ArgNull, "page");
					return ret;
				}

				var pageSize = data["rows"].ToObject<int?>();
				var pageNumber = data["page"].ToObject<int?>();
				var loadAll = data["loadAll"] != null ? data["loadAll"].ToObject<bool>() : false;
				// loadAll clears both paging values so the service returns every matching row; the
				// total is then taken from the list count instead of the count the service
				// reports.
				if (loadAll)
				{
					pageSize = null;
					pageNumber = null;
				}

				int rows = 0;
				var expWhere = CreateWhereExpression(data);
				bool asc = true;
				Expression<Func<APOrderDTO, object>> sortExp = CreateOrderByExpression(data, out asc);
				List<APOrderDTO> lstItemDTO = APAS.GetOrders(expWhere, pageNumber,
					pageSize, sortExp, asc, out rows);
				if (loadAll)
				{
					rows = lstItemDTO.Count;
				}

				// An empty or null result still returns success with total set from rows, and any
				// exception is turned into success = false with the exception text.
				if (lstItemDTO != null && lstItemDTO.Count > 0)
				{
					ret.rows.AddRange(lstItemDTO);
				}
				ret.total = rows;
				return ret;
			}
			catch (Exception ex)
			{
				ret.success = false;
				ret.message = ex.Message;
				return ret;
			}
		}

		#endregion QueryOrders

		#region ExportDetail

		/// <summary>
		/// Sets a default gridFlag of "APGrid" before handing off to the base export, and keeps a
		/// value the caller already sent.
		/// </summary>
		[HttpPost]
		public override ExportResponseDTO ExportDetail([FromBody]JObject data)
		{
			if (data["gridFlag"] == null)
			{
				data.Add("gridFlag", "APGrid");
			}
			return base.ExportDetail(data);
		}

		#endregion ExportDetail

        /// <summary>
        /// Starts from the base formatting and replaces it only for the two AP status formats; a
        /// code not listed keeps the base value. Both switches call TryStr with "0" as the fallback
        /// argument.
        /// </summary>
        protected override object GetFormatColInfoForQueryGrid(string fmt, object colVal)
        {
            object retVal = base.GetFormatColInfoForQueryGrid(fmt, colVal);
            switch (fmt)
            {
                case "hqApproveStatus":
                    switch (SIConverter.TryStr(colVal, "0"))
                    {
                        // Codes "0", "1" and "4" get Chinese display labels for unprocessed,
                        // agreed and disagreed.
                        case "0":
                            retVal = "未处理";
                            break;
                        case "1":
                            retVal = "同意";
                            break;
                        case "4":
                            retVal = "不同意";
                            break;
                    }
                    break;
                case "auditStatus":
                    switch (SIConverter.TryStr(colVal, "0"))
                    {
                        // Codes "0" to "4" each get a Chinese audit-status label; the numbers are
                        // not in order of progress, since "3" and "4" come after "1" and "2".
                        case "0":
                            retVal = "无需审批";
                            break;
                        case "1":
                            retVal = "已审批";
                            break;
                        case "2":
                            retVal = "不通过";
                            break;
                        case "3":
                            retVal = "待审批";
                            break;
                        case "4":
                            retVal = "审批中";
                            break;
                    }
                    break;
            }

            return retVal;
        }

        #region ResumDetailDTO

        /// <summary>
        /// Recomputes the sale total and the average rate after the base has restored the detail.
        /// </summary>
        protected override void ResumDetailDTO(ref APDetailDTO item)
        {
            base.ResumDetailDTO(ref item);
            // Null price or quantity counts as 0, so sale_total always has a value here; for
            // example, price 10 and quantity 5 give 50.
            item.sale_total = (item.sale_price ?? 0) * (item.real_qty ?? 0);
            // A zero sale total gives a rate of 0. Otherwise the rate is (sale_total - sub_amt) /
            // sale_total, so 50 with sub_amt 40 gives 0.2.
            item.avg_rate = (item.sale_total == 0 && item.sale_total != null ? 0 : (((item.sale_total ?? 0) - (item.sub_amt ?? 0)) / item.sale_total));
        }
        #endregion ResumDetailDTO

        #region QueryBranchById
        /// <summary>
        /// Needs all six keys to be present even if only id is used directly. The others go into
        /// the parameter dictionary built by CreateQueryParamDic.
        /// </summary>
        [HttpPost]
        public override QueryOneResponseDTO<BranchDTO> QueryBranchById([FromBody]JObject data)
        {
            var ret = new QueryOneResponseDTO<BranchDTO>();
            try
            {
                if (data == null)
                {
                    ret.success = false;
                    ret.message = String.Format(Message.ArgNull, "data");
                    return ret;
                }
                if (data["id"] == null)
                {
                    ret.success = false;
                    ret.message = String.Format(Message.ArgNull, "id");
                    return ret;
                }
                if (data["tradeType"] == null)
                {
                    ret.success = false;
                    ret.message = String.Format(Message.ArgNull, "tradeType");
                    return ret;
                }
                if (data["filterTradeType"] == null)
                {
                    ret.success = false;
                    ret.message = String.Format(Message.ArgNull, "filterTradeType");
                    return ret;
                }
                if (data["clsNo"] == null)
                {
                    ret.success = false;
                    ret.message = String.Format(Message.ArgNull, "clsNo");
                    return ret;
                }
                if (data["type"] == null)
                {
                    ret.success = false;
                    ret.message = String.Format(Message.ArgNull, "type");
                    return ret;
                }

                var id = data["id"].ToObject<string>();
                if (String.IsNullOrEmpty(id.Trim()))
                {
                    ret.success = false;
                    ret.message = String.Format("请输入查询编码！", id);
                    return ret;
                }
                var paramDic = CreateQueryParamDic(data);
                paramDic.Add("loginBranchNo", CurrentBranchNo);
                var lst = BusAS.QueryBranchById(id, IsAreaLogin, CurrentAreaNo, paramDic);
                // Without an area login, branches whose first four characters equal the current
                // branch are removed, so the user's own branch is never offered.
                if (!IsAreaLogin)
                {
                    lst = lst.Where(t => t.id.Substring(0, 4) != CurrentBranchNo).ToList();
                }
                if (lst != null && lst.Count > 0)
                {
                    // When more than one branch matches, data is left null and only the count is
                    // set, so the caller can tell an ambiguous code from a single hit.
                    if (lst.Count > 1)
                    {
                        ret.data = null;
                        ret.count = lst.Count;
                    }
                    else
                    {
                        ret.data = lst[0];
                        ret.count = lst.Count;
                    }
                }
                else
                {
                    // No match, after the own-branch filter, gives a message but leaves success
                    // untouched.
                    ret.data = null;
                    ret.count = 0;
                    ret.message = String.Format("【{0}】不存在或没有权限！", id);
                }
                return ret;
            }
            catch (Exception ex)
            {
                ret.success = false;
                ret.message = ex.Message;
                return ret;
            }
        }
        #endregion QueryBranchById

        #region QueryBranches
        /// <summary>
        /// Passes null paging to the service so all branches come back, and checks the same
        /// required keys as QueryBranchById.
        /// </summary>
        [HttpPost]
        public override GridResponseDTO<BranchDTO> QueryBranches([FromBody]JObject data)
        {
            var ret = new GridResponseDTO<BranchDTO>();
            try
            {
                if (data == null)
                {
                    ret.success = false;
                    ret.message = String.Format(Message.ArgNull, "data");
                    return ret;
                }
                if (data["rows"] == null)
                {
                    ret.success = false;
                    ret.message = String.Format(Message.ArgNull, "rows");
                    return ret;
                }
                if (data["page"] == null)
                {
                    ret.success = false;
                    ret.message = String.Format(Message.ArgNull, "page");
                    return ret;
                }

                if (data["tradeType"] == null)
                {
                    ret.success = false;
                    ret.message = String.Format(Message.ArgNull, "tradeType");
                    return ret;
                }

                if (data["filterTradeType"] == null)
                {
                    ret.success = false;
                    ret.message = String.Format(Message.ArgNull, "filterTradeType");
                    return ret;
                }

                if (data["clsNo"] == null)
                {
                    ret.success = false;
                    ret.message = String.Format(Message.ArgNull, "clsNo");
                    return ret;
                }

                if (data["type"] == null)
                {
                    ret.success = false;
                    ret.message = String.Format(Message.ArgNull, "type");
                    return ret;
                }

                var paramDic = CreateQueryParamDic(data);
                paramDic.Add("loginBranchNo", CurrentBranchNo);
                // The branch header and trade type come from the shared global context and are
                // sent with the login branch.
                paramDic.Add("branchHeader", EVMETOR.ESHOP5.PublicComponent.GlobalContext.Gvar.BranchHeader);
                paramDic.Add("loginTradeType", EVMETOR.ESHOP5.PublicComponent.GlobalContext.Gvar.TradeType);

                int rows = 0;
                var lstBranch = BusAS.QueryBranches(IsAreaLogin, CurrentAreaNo, paramDic, null, null, out rows);
                if (!IsAreaLogin)
                {
                    lstBranch = lstBranch.Where(t => t.id.Substring(0, 4) != CurrentBranchNo).ToList();
                }
                if (lstBranch != null && lstBranch.Count > 0)
                {
                    ret.rows.AddRange(lstBranch);
                }
                // The total is counted after the own-branch filter, so the rows count from the
                // service is not used.
                ret.total = ret.rows.Count;
                return ret;
            }
            catch (Exception ex)
            {
                ret.success = false;
                ret.message = ex.Message;
                return ret;
            }
        }
        #endregion QueryBranches

        #region AgreeOrDisagreeSheet

        /// <summary>
        /// Passes the posted master to the service with the current operator, branch and login
        /// mode. The service writes its message through the ref argument.
        /// </summary>
        [HttpPost]
        public ApproveResponseDTO<APMasterDTO> AgreeOrDisagreeSheet([FromBody]JObject data)
        {
            var ret = new ApproveResponseDTO<APMasterDTO>();
            try
            {
                if (data == null)
                {
                    ret.success = false;
                    ret.message = String.Format(Message.ArgNull, "data");
                    return ret;
                }
                if (data["master"] == null)
                {
                    ret.success = false;
                    ret.message = String.Format(Message.ArgNull, "master");
                    return ret;
                }

                string message = "";
                var master = data["master"].ToObject<APMasterDTO>();
                var affected = APAS.AgreeOrDisagreeSheet(CurrentBranchNo, CurrentOperId, CurrentOperName, master, this.IsAreaLogin, ref message);
                // A null result from the service means the action failed; its message is returned
                // with success = false. Otherwise the updated master and that message are
                // returned.
                if (affected == null)
                {
                    ret.success = false;
                    ret.message = message;
                    return ret;
                }
                ret.master = affected;
                ret.message = message;
                return ret;
            }
            catch (Exception ex)
            {
                ret.success = false;
                ret.message = ex.Message;
                return ret;
            }
        }
        #endregion AgreeOrDisagreeSheet


    }
}
