/*
 * Serves self-purchase application documents over HTTP POST: paged and filtered listing, loading
 * one document's details, looking up suppliers and selectable items, and inserting, modifying,
 * deleting and approving documents. Each POST action checks the required keys of the posted
 * JObject. It then builds either LINQ filter expressions or a name-to-JToken dictionary and hands
 * them, with the current operator and branch context, to the SelfpurchaseAppAppService held by the
 * base controller. Each POST action catches exceptions and reports them through success=false and
 * message on its response DTO instead of throwing. When the service's New_item_app flag is set,
 * Insert and Modify approve the saved document straight away.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Bas;
using EVMETOR.ESHOP5.Application.Common;
using EVMETOR.ESHOP5.Application.Pur;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Web.Http;
using EVMETOR.ESHOP5.Application.Core;
using static EVMETOR.ESHOP5.PublicComponent.GlobalContext;
namespace EVMETOR.ESHOP5.WebApi.Bas
{
	public class SelfpurchaseAppController : BaseController
	{
		/// <summary>
		/// Hands a fresh service instance to the base controller, which keeps it as BaseAS; the
		/// AppService property below reads it back.
		/// </summary>
		public SelfpurchaseAppController() : base(new SelfpurchaseAppAppService())
		{
		}
		/// <summary>
		/// Typed view of BaseAS, so the service methods of this class can be called without casting
		/// at every use.
		/// </summary>
		private SelfpurchaseAppAppService AppService
		{
			get
			{
				return (SelfpurchaseAppAppService)BaseAS;
			}
		}
		/// <summary>
		/// Builds the settings object the client loads first: number and date formats, session
		/// operator and branch context, and the service's query day range and New_item_app flag.
		/// JObject.Add throws if a property name is already present, so each key added here must
		/// stay unique.
		/// </summary>
		public override JObject LoadSystemSetting(JObject data)
		{
			JObject val = new JObject();
			val.Add(new JProperty("qtyFormat", BaseAS.QtyFormat));
			val.Add(new JProperty("priceFormat", BaseAS.PriceFormat));
			val.Add(new JProperty("amountFormat", BaseAS.AmountFormat));
			val.Add(new JProperty("dateFormat", BaseAS.DateFormat));
			val.Add(new JProperty("rateFormat", BaseAS.RateFormat));
			val.Add(new JProperty("currentOperId", CurrentOperId));
			val.Add(new JProperty("currentOperName", CurrentOperName));
			val.Add(new JProperty("currentBranchNo", CurrentBranchNo));
			val.Add(new JProperty("currentBranchName", CurrentBranchName));
			val.Add(new JProperty("customerName", BaseAS.CustomerName));
			val.Add(new JProperty("customerAddress", BaseAS.CustomerAddress));
			val.Add(new JProperty("printDemoUse", BaseAS.PrintDemoUse));
			val.Add((JToken)new JProperty("isDemo", (object)IsDemo));
			val.Add((JToken)new JProperty("isNoneDog", (object)IsNoneDog));
			val.Add(new JProperty("tradeVersions", BaseAS.TradeVersions));
			val.Add(new JProperty("currentBranchTradeType", CurrentBranchTradeType));
			val.Add(new JProperty("currentTradeType", CurrentBranchTradeType));
			val.Add(new JProperty("queryDayRange", AppService.QueryDayRange));
			val.Add(new JProperty("LockKey", (object)Gvar.LockKey));
			// Permission flags are added only when the request names a menuId, so a call without
			// one returns no open/edit/delete/approve/setting/print/export keys at all.
			if (data != null && data["menuId"] != null)
			{
				string menuId = data["menuId"].ToObject<string>();
				OperationRights operationRight = BaseAS.GetOperationRight(menuId, CurrentOperId, CurrentBranchTradeType);
				val.Add(new JProperty("open", operationRight.openGrant));
				val.Add(new JProperty("edit", operationRight.editGrant));
				val.Add(new JProperty("delete", operationRight.deleteGrant));
				val.Add(new JProperty("approve", operationRight.approveGrant));
				val.Add(new JProperty("setting", operationRight.settingGrant));
				val.Add(new JProperty("print", operationRight.printGrant));
				val.Add(new JProperty("export", operationRight.exportGrant));
			}
			val.Add(new JProperty("currentBranchAddress", CurrentBranchAddress));
			val.Add(new JProperty("currentBranchTel", CurrentBranchTel));
			val.Add(new JProperty("currentBranchMan", CurrentBranchMan));
			val.Add(new JProperty("currentStockNo", CurrentStockNo));
			val.Add(new JProperty("currentStockName", CurrentStockName));
			// Server local time when the settings are built, not the client's clock.
			val.Add(new JProperty("currentDateTime", DateTime.Now));
			val.Add(new JProperty("isArea", IsAreaLogin));
			val.Add(new JProperty("new_item_app", AppService.New_item_app));
			return val;
		}
		[HttpPost]
		public GridResponseDTO<SupplyDTO> QuerySupplies([FromBody] JObject data)
		{
			GridResponseDTO<SupplyDTO> val = new GridResponseDTO<SupplyDTO>();
			try
			{
				// The rows and page keys must be present even when loadAll is true, because
				// presence is checked before loadAll is read.
				if (data == null)
				{
					val.success = false;
					val.message = string.Format(Message.ArgNull, "data");
					return val;
				}
				if (data["rows"] == null)
				{
					val.success = false;
					val.message = string.Format(Message.ArgNull, "rows");
					return val;
				}
				if (data["page"] == null)
				{
					val.success = false;
					val.message = string.Format(Message.ArgNull, "page");
					return val;
				}
				int? rows = data["rows"].ToObject<int?>();
				int? page = data["page"].ToObject<int?>();
				// With loadAll true, rows and page are replaced by null before the service call,
				// so no page limits are passed on.
				bool loadAll = ((data["loadAll"] != null) ? data["loadAll"].ToObject<bool>() : false);
				rows = ((!loadAll) ? rows : ((int?)null));
				page = ((!loadAll) ? page : ((int?)null));
				// Missing query, clsNo or status keys become empty strings rather than null.
				string query = ((data["query"] == null) ? "" : data["query"].ToObject<string>());
				string clsNo = ((data["clsNo"] == null) ? "" : data["clsNo"].ToObject<string>());
				string status = ((data["status"] == null) ? "" : data["status"].ToObject<string>());
				// Carries the session and global branch settings that
				// CommonAppService.QuerySupplies receives alongside the explicit filters.
				Dictionary<string, string> dictionary = new Dictionary<string, string>();
				dictionary.Add("branch_no", CurrentBranchNo);
				dictionary.Add("IsBranchLeague", Gvar.IsBranchLeague.ToString());
				dictionary.Add("BranchHeader", Gvar.BranchHeader);
				dictionary.Add("TradeType", CurrentBranchTradeType);
				dictionary.Add("OperId", CurrentOperId);
				dictionary.Add("IsSupVisible", CurrentBranchSupVisible.ToString());
				int total = 0;
				// Goes through a new CommonAppService rather than this controller's service; total
				// is filled through the ref argument.
				List<SupplyDTO> list = new CommonAppService().QuerySupplies(clsNo, query, page, rows, status, CurrentBranchNo, ref total, dictionary);
				// With paging off, the reported total is just the number of rows returned,
				// replacing whatever the service wrote into total.
				if (loadAll)
				{
					total = list.Count;
				}
				if (list != null && list.Count > 0)
				{
					val.rows.AddRange(list);
				}
				val.total = total;
				return val;
			}
			catch (Exception ex)
			{
				val.success = false;
				val.message = ex.Message;
				return val;
			}
		}
		[HttpPost]
		public QueryOneResponseDTO<SupplyDTO> QuerySupplyById([FromBody] JObject data)
		{
			QueryOneResponseDTO<SupplyDTO> val = new QueryOneResponseDTO<SupplyDTO>();
			try
			{
				if (data == null)
				{
					val.success = false;
					val.message = string.Format(Message.ArgNull, "data");
					return val;
				}
				if (data["id"] == null)
				{
					val.success = false;
					val.message = string.Format(Message.ArgNull, "id");
					return val;
				}
				string id = data["id"].ToObject<string>();
				// An id that is only whitespace is rejected with a prompt asking for the supplier
				// code.
				if (string.IsNullOrEmpty(id.Trim()))
				{
					val.success = false;
					val.message = string.Format("请输入供应商编码！");
					return val;
				}
				SupplyDTO supply = new SupplyDTO();
				string message = "";
				// The service reports how many suppliers matched and fills message when the match
				// is not unique.
				int count = AppService.QuerySupplyById(id, CurrentBranchNo, out supply, ref message);
				// Zero or several matches return the count and the service message with data left
				// unset; success is not changed here, so the client has to check count. Exactly
				// one match returns the supplier with count 1.
				if (count == 0 || count > 1)
				{
					val.count = count;
					val.message = message;
				}
				else
				{
					val.data = supply;
					val.count = 1;
				}
				return val;
			}
			catch (Exception ex)
			{
				val.success = false;
				val.message = ex.Message;
				return val;
			}
		}
		[HttpPost]
		public virtual GridResponseDTO<SelfpurchaseAppDTO> LoadData([FromBody] JObject data)
		{
			GridResponseDTO<SelfpurchaseAppDTO> val = new GridResponseDTO<SelfpurchaseAppDTO>();
			try
			{
				if (data == null)
				{
					val.success = false;
					val.message = string.Format(Message.ArgNull, "data");
					return val;
				}
				if (data["rows"] == null)
				{
					val.success = false;
					val.message = string.Format(Message.ArgNull, "rows");
					return val;
				}
				if (data["page"] == null)
				{
					val.success = false;
					val.message = string.Format(Message.ArgNull, "page");
					return val;
				}
				int? rows = data["rows"].ToObject<int?>();
				int? page = data["page"].ToObject<int?>();
				bool loadAll = ((data["loadAll"] != null) ? data["loadAll"].ToObject<bool>() : false);
				rows = ((!loadAll) ? rows : ((int?)null));
				page = ((!loadAll) ? page : ((int?)null));
				bool? asc;
				// CreateOrderByExpression currently yields a null expression and a null asc, and
				// both are passed to the service as they are.
				Expression<Func<SelfpurchaseAppDTO, object>> orderByExpression = CreateOrderByExpression(data, out asc);
				List<Expression<Func<SelfpurchaseAppDTO, bool>>> queryWhere = CreateQueryDTOWhereExpression(data);
				int total = 0;
				List<SelfpurchaseAppDTO> list = AppService.LoadData(queryWhere, page, rows, orderByExpression, asc, out total);
				val.total = total;
				if (list != null && list.Any())
				{
					val.rows.AddRange(list);
				}
				return val;
			}
			catch (Exception ex)
			{
				val.success = false;
				val.message = ex.Message;
				return val;
			}
		}
		/// <summary>
		/// Turns optional filter keys into a list of predicates over SelfpurchaseAppDTO. A key adds
		/// a predicate only when its trimmed value is non-empty, so an empty string counts as no
		/// filter. It then adds a branch-scope predicate for every operator other than the one id
		/// excluded below.
		/// </summary>
		protected List<Expression<Func<SelfpurchaseAppDTO, bool>>> CreateQueryDTOWhereExpression(JObject data)
		{
			List<Expression<Func<SelfpurchaseAppDTO, bool>>> list = new List<Expression<Func<SelfpurchaseAppDTO, bool>>>();
			if (data != null && data["branch_no"] != null)
			{
				string branchNo = data["branch_no"].ToObject<string>().Trim();
				if (!string.IsNullOrEmpty(branchNo))
				{
					// Substring match: a branch_no filter of "01" keeps both "0101" and "1201".
					list.Add((SelfpurchaseAppDTO t) => t.branch_no.Contains(branchNo));
				}
			}
			if (data != null && data["sp_no"] != null)
			{
				string sp_no = data["sp_no"].ToObject<string>().Trim();
				if (!string.IsNullOrEmpty(sp_no))
				{
					list.Add((SelfpurchaseAppDTO t) => t.sp_no.Contains(sp_no));
				}
			}
			if (data != null && data["supcust_no"] != null)
			{
				string supcust_no = data["supcust_no"].ToObject<string>().Trim();
				if (!string.IsNullOrEmpty(supcust_no))
				{
					// Supplier is matched exactly, unlike the substring filters on branch, number
					// and memo.
					list.Add((SelfpurchaseAppDTO t) => t.supcust_no == supcust_no);
				}
			}
			if (data != null && data["approved"] != null)
			{
				string approved = data["approved"].ToObject<string>().Trim();
				// The value "all" means no approval filter.
				if (!string.IsNullOrEmpty(approved) && approved != "all")
				{
					list.Add((SelfpurchaseAppDTO t) => t.approve_flag == approved);
				}
			}
			if (data != null && data["sp_memo"] != null)
			{
				string sp_memo = data["sp_memo"].ToObject<string>().Trim();
				if (!string.IsNullOrEmpty(sp_memo))
				{
					list.Add((SelfpurchaseAppDTO t) => t.sp_memo.Contains(sp_memo));
				}
			}
			// Taken once so the end-date bound below is a single fixed instant.
			DateTime? now = DateTime.Now;
			// Defaults used only if the matching date key is present but does not convert to a
			// date; the lambdas capture these variables.
			DateTime bDate = new DateTime(1900, 1, 1, 0, 0, 0);
			DateTime eDate = new DateTime(9999, 1, 1, 0, 0, 0);
			// A present, non-blank beginDate always adds a lower bound; if it converts to null,
			// the bound stays at the 1900 default.
			if (data["beginDate"] != null && !string.IsNullOrEmpty(data["beginDate"].ToObject<string>().Trim()))
			{
				DateTime? beginDate = data["beginDate"].ToObject<DateTime?>();
				if (beginDate.HasValue)
				{
					bDate = beginDate.Value;
				}
				list.Add((SelfpurchaseAppDTO t) => t.oper_date >= bDate);
			}
			if (data["endDate"] != null && !string.IsNullOrEmpty(data["endDate"].ToObject<string>().Trim()))
			{
				DateTime? endDate = data["endDate"].ToObject<DateTime?>();
				if (endDate.HasValue)
				{
					// An end date of today or later is capped at the current moment, and an
					// earlier one is extended to 23:59:59 of that day. For example, yesterday's
					// date becomes yesterday 23:59:59.
					if (DateTime.Compare(endDate.Value, DateTime.Now.Date) >= 0 && now.HasValue)
					{
						eDate = now.Value;
					}
					else
					{
						eDate = endDate.Value.AddHours(23.0).AddMinutes(59.0).AddSeconds(59.0);
					}
					list.Add((SelfpurchaseAppDTO t) => t.oper_date <= eDate);
				}
			}
			// Operators other than this fixed id have their results restricted to a set of
			// branches.
			if (CurrentOperId != "1001")
			{
				EvmetorRepository evmetorRepository = new EvmetorRepository();
				// Collects every branch whose first four characters equal the branch_no of a
				// branch with trade_type "1". For example, "0101" with type "1" pulls in "0101"
				// itself and "010102".
				IQueryable<string> parents = from a in evmetorRepository.t_bd_branch_info
					join b in evmetorRepository.t_bd_branch_info on a.branch_no equals b.branch_no.Substring(0, 4)
					where a.trade_type == "1"
					select b.branch_no;
				// When the current branch has trade type "1", the set is narrowed to numbers
				// beginning with the current branch number.
				if (CurrentBranchTradeType == "1")
				{
					parents = parents.Where((string a) => a.StartsWith(CurrentBranchNo));
				}
				List<string> lstParent = new List<string>();
				if (parents.Any())
				{
					lstParent = parents.ToList();
				}
				List<string> lstChild = new List<string>();
				// Finds branches, excluding trade_type "5", whose branch_header is one of the
				// collected numbers. It then widens them to every branch whose first four
				// characters equal one of those numbers.
				IQueryable<string> source = from a in evmetorRepository.t_bd_branch_info
					where a.trade_type != "5" && lstParent.Contains(a.branch_header)
					select a.branch_no;
				source = from a in source
					join b in evmetorRepository.t_bd_branch_info on a equals b.branch_no.Substring(0, 4)
					select b.branch_no;
				if (source.Any())
				{
					lstChild = source.ToList();
				}
				bool isBranchLeague = Gvar.IsBranchLeague;
				string branchHeader = Gvar.BranchHeader;
				// In league mode, rows are allowed only from the collected branches plus either
				// the current branch (trade type "1") or the global branch header. Otherwise the
				// collected branches are excluded instead.
				if (isBranchLeague)
				{
					if (CurrentBranchTradeType == "1")
					{
						list.Add((SelfpurchaseAppDTO e) => lstChild.Contains(e.branch_no) || e.branch_no == CurrentBranchNo);
					}
					else
					{
						list.Add((SelfpurchaseAppDTO e) => lstChild.Contains(e.branch_no) || e.branch_no == branchHeader);
					}
				}
				else
				{
					list.Add((SelfpurchaseAppDTO e) => !lstChild.Contains(e.branch_no));
				}
			}
			return list;
		}
		/// <summary>
		/// Sorting is not driven by the request: the expression and the direction are always null.
		/// </summary>
		protected Expression<Func<SelfpurchaseAppDTO, object>> CreateOrderByExpression(JObject data, out bool? asc)
		{
			asc = null;
			return null;
		}
		[HttpPost]
		public virtual QueryListResponseDTO<SelfpurchaseAppDetailDTO> QueryEntity([FromBody] JObject data)
		{
			QueryListResponseDTO<SelfpurchaseAppDetailDTO> val = new QueryListResponseDTO<SelfpurchaseAppDetailDTO>();
			try
			{
				if (data == null)
				{
					val.success = false;
					val.message = string.Format(Message.ArgNull, "data");
					return val;
				}
				// With no usable sp_no the filter list is empty and is passed to QueryEntity as
				// is.
				List<Expression<Func<t_bd_selfpurchase_master, bool>>> queryWhere = CreateQueryEntityWhereExpression(data);
				val.data = AppService.QueryEntity(queryWhere);
				return val;
			}
			catch (Exception ex)
			{
				val.success = false;
				val.message = ex.Message;
				return val;
			}
		}
		protected List<Expression<Func<t_bd_selfpurchase_master, bool>>> CreateQueryEntityWhereExpression(JObject data)
		{
			List<Expression<Func<t_bd_selfpurchase_master, bool>>> list = new List<Expression<Func<t_bd_selfpurchase_master, bool>>>();
			if (data != null && data["sp_no"] != null)
			{
				string sp_no = data["sp_no"].ToObject<string>().Trim();
				if (!string.IsNullOrEmpty(sp_no))
				{
					// Exact document-number match, unlike the substring match used when listing.
					list.Add((t_bd_selfpurchase_master t) => t.sp_no == sp_no);
				}
			}
			return list;
		}
		[HttpPost]
		public virtual GridResponseDTO<POItemDTO> LoadSelectItems([FromBody] JObject data)
		{
			GridResponseDTO<POItemDTO> val = new GridResponseDTO<POItemDTO>();
			try
			{
				if (data == null)
				{
					val.success = false;
					val.message = string.Format(Message.ArgNull, "data");
					return val;
				}
				if (data["rows"] == null)
				{
					val.success = false;
					val.message = string.Format(Message.ArgNull, "rows");
					return val;
				}
				if (data["page"] == null)
				{
					val.success = false;
					val.message = string.Format(Message.ArgNull, "page");
					return val;
				}
				// All six keys are required, even though branchNo may be replaced below.
				if (data["id"] == null)
				{
					val.success = false;
					val.message = string.Format(Message.ArgNull, "id");
					return val;
				}
				if (data["type"] == null)
				{
					val.success = false;
					val.message = string.Format(Message.ArgNull, "type");
					return val;
				}
				if (data["branchNo"] == null)
				{
					val.success = false;
					val.message = string.Format(Message.ArgNull, "branchNo");
					return val;
				}
				int? rows = data["rows"].ToObject<int?>();
				int? page = data["page"].ToObject<int?>();
				bool loadAll = ((data["loadAll"] != null) ? data["loadAll"].ToObject<bool>() : false);
				rows = ((!loadAll) ? rows : ((int?)null));
				page = ((!loadAll) ? page : ((int?)null));
				string id = data["id"].ToObject<string>();
				string type = data["type"].ToObject<string>();
				string branchNo = data["branchNo"].ToObject<string>();
				string branchNoParam = ((data["branchNoParam"] != null) ? data["branchNoParam"].ToObject<string>() : "");
				// branchNoParam names another key of the request whose value becomes the branch.
				// For example, branchNoParam "d_branch_no" makes branchNo read
				// data["d_branch_no"]. If that key is absent, the lookup throws and the catch
				// returns the exception message.
				if (!string.IsNullOrEmpty(branchNoParam))
				{
					branchNo = data[branchNoParam].ToObject<string>();
				}
				Dictionary<string, object> queryParam = CreateQueryParamDic(data);
				int total = 0;
				List<POItemDTO> list = AppService.LoadSelectItems(type, id, branchNo, queryParam, CurrentOperId, CurrentBranchNo, page, rows, out total);
				// As in QuerySupplies, loading everything makes the total the returned row count.
				if (loadAll)
				{
					total = list.Count;
				}
				// total is copied only when rows came back, so an empty result leaves the
				// response's total at its default.
				if (list != null && list.Count > 0)
				{
					val.rows.AddRange(list);
					val.total = total;
				}
				return val;
			}
			catch (Exception ex)
			{
				val.success = false;
				val.message = ex.Message;
				return val;
			}
		}
		[HttpPost]
		public virtual InsertResponseDTO<SelfpurchaseAppDTO> Insert([FromBody] JObject data)
		{
			InsertResponseDTO<SelfpurchaseAppDTO> val = new InsertResponseDTO<SelfpurchaseAppDTO>();
			try
			{
				if (data == null)
				{
					val.success = false;
					val.message = string.Format(Message.ArgNull, "data");
					return val;
				}
				if (data["master"] == null)
				{
					val.success = false;
					val.message = string.Format(Message.ArgNull, "master");
					return val;
				}
				if (data["detail"] == null)
				{
					val.success = false;
					val.message = string.Format(Message.ArgNull, "detail");
					return val;
				}
				// Copies every top-level property of the request, including master and detail,
				// into the dictionary the service reads.
				Dictionary<string, JToken> jsonData = CreateQueryParam(data);
				string err = "";
				SelfpurchaseAppDTO newData = AppService.Insert(jsonData, CurrentOperId, CurrentOperName, CurrentBranchNo, CurrentBranchName, ref err);
				// The service signals failure by returning null and putting the reason in err.
				if (newData == null)
				{
					val.success = false;
					val.message = err;
					return val;
				}
				val.success = true;
				val.Data = newData;
				// Auto-approval reloads the saved master by sp_no and wraps it in a one-item list
				// under "master" with "Approve" set to true, the same shape the Approve action
				// sends. If approval fails, the response reports failure even though the insert
				// has already happened, and Data still holds the new document.
				if (AppService.New_item_app)
				{
					SelfpurchaseAppDTO selfpurchaseAppDTO = new SelfpurchaseAppDTO();
					selfpurchaseAppDTO = AppService.GetMasterDTO(newData.sp_no);
					Dictionary<string, JToken> dictionary = new Dictionary<string, JToken>();
					List<SelfpurchaseAppDTO> list = new List<SelfpurchaseAppDTO>();
					list.Add(selfpurchaseAppDTO);
					dictionary.Add("master", JToken.FromObject(list));
					dictionary.Add("Approve", JToken.FromObject(true));
					if (!AppService.Approve(dictionary, CurrentOperId, CurrentOperName, CurrentBranchNo, CurrentBranchName, ref err))
					{
						val.success = false;
						val.message = err;
						return val;
					}
				}
				return val;
			}
			catch (Exception ex)
			{
				val.success = false;
				val.message = ex.Message;
				return val;
			}
		}
		[HttpPost]
		public virtual ModifyResponseDTO<SelfpurchaseAppDTO> Modify([FromBody] JObject data)
		{
			ModifyResponseDTO<SelfpurchaseAppDTO> val = new ModifyResponseDTO<SelfpurchaseAppDTO>();
			try
			{
				if (data == null)
				{
					val.success = false;
					val.message = string.Format(Message.ArgNull, "data");
					return val;
				}
				if (data["master"] == null)
				{
					val.success = false;
					val.message = string.Format(Message.ArgNull, "master");
					return val;
				}
				if (data["detail"] == null)
				{
					val.success = false;
					val.message = string.Format(Message.ArgNull, "detail");
					return val;
				}
				Dictionary<string, JToken> jsonData = CreateQueryParam(data);
				string err = "";
				SelfpurchaseAppDTO newData = AppService.Modify(jsonData, CurrentOperId, CurrentOperName, CurrentBranchNo, CurrentBranchName, ref err);
				if (newData == null)
				{
					val.success = false;
					val.message = err;
					return val;
				}
				val.success = true;
				val.Data = newData;
				// Same follow-up approval as in Insert: a failed approval turns the response into
				// a failure after the modification has been saved.
				if (AppService.New_item_app)
				{
					SelfpurchaseAppDTO selfpurchaseAppDTO = new SelfpurchaseAppDTO();
					selfpurchaseAppDTO = AppService.GetMasterDTO(newData.sp_no);
					Dictionary<string, JToken> dictionary = new Dictionary<string, JToken>();
					List<SelfpurchaseAppDTO> list = new List<SelfpurchaseAppDTO>();
					list.Add(selfpurchaseAppDTO);
					dictionary.Add("master", JToken.FromObject(list));
					dictionary.Add("Approve", JToken.FromObject(true));
					if (!AppService.Approve(dictionary, CurrentOperId, CurrentOperName, CurrentBranchNo, CurrentBranchName, ref err))
					{
						val.success = false;
						val.message = err;
						return val;
					}
				}
				return val;
			}
			catch (Exception ex)
			{
				val.success = false;
				val.message = ex.Message;
				return val;
			}
		}
		[HttpPost]
		public virtual BaseResponseDTO Delete([FromBody] JObject data)
		{
			BaseResponseDTO val = new BaseResponseDTO();
			try
			{
				if (data == null)
				{
					val.success = false;
					val.message = string.Format(Message.ArgNull, "data");
					return val;
				}
				if (data["master"] == null)
				{
					val.success = false;
					val.message = string.Format(Message.ArgNull, "master");
					return val;
				}
				Dictionary<string, JToken> jsonData = CreateQueryParam(data);
				string err = "";
				// Delete needs only master; the service's false result carries its reason in err.
				if (!AppService.Delete(jsonData, CurrentOperId, CurrentOperName, CurrentBranchNo, CurrentBranchName, ref err))
				{
					val.success = false;
					val.message = err;
					return val;
				}
				val.success = true;
				return val;
			}
			catch (Exception ex)
			{
				val.success = false;
				val.message = ex.Message;
				return val;
			}
		}
		[HttpPost]
		public virtual BaseResponseDTO Approve([FromBody] JObject data)
		{
			BaseResponseDTO val = new BaseResponseDTO();
			try
			{
				if (data == null)
				{
					val.success = false;
					val.message = string.Format(Message.ArgNull, "data");
					return val;
				}
				if (data["master"] == null)
				{
					val.success = false;
					val.message = string.Format(Message.ArgNull, "master");
					return val;
				}
				// The Approve key must be present; its value is passed to the service through the
				// dictionary along with master.
				if (data["Approve"] == null)
				{
					val.success = false;
					val.message = string.Format(Message.ArgNull, "Approve");
					return val;
				}
				Dictionary<string, JToken> jsonData = CreateQueryParam(data);
				string err = "";
				if (!AppService.Approve(jsonData, CurrentOperId, CurrentOperName, CurrentBranchNo, CurrentBranchName, ref err))
				{
					val.success = false;
					val.message = err;
					return val;
				}
				val.success = true;
				return val;
			}
			catch (Exception ex)
			{
				val.success = false;
				val.message = ex.Message;
				return val;
			}
		}
		/// <summary>
		/// Flattens the request's top-level properties into a name-to-JToken map; a null request
		/// yields an empty map.
		/// </summary>
		private Dictionary<string, JToken> CreateQueryParam(JObject data)
		{
			Dictionary<string, JToken> dictionary = new Dictionary<string, JToken>();
			if (data == null)
			{
				return dictionary;
			}
			foreach (JProperty item in data.Properties())
			{
				dictionary.Add(item.Name, item.Value);
			}
			return dictionary;
		}
	}
}
