/*
 * Serves the self-purchase sheet screens over Web API: a settings call, a paged grid query,
 * supplier lookups, and update and recover actions. Each action takes a JSON body and checks the
 * required keys in order, returning a failure message at the first one that is missing. It then
 * copies the body into a key-to-token dictionary and hands it to SelfpurchaseInfoAppService
 * together with the current operator and branch. Any exception raised inside an action's try block
 * is caught, and its message is returned with success set to false. The paged supplier search goes
 * to CommonAppService instead of the sheet service.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Bas;
using EVMETOR.ESHOP5.Common;

using EVMETOR.ESHOP5.PublicComponent;
using System;
using System.Web.Http;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Http;
using EVMETOR.ESHOP5.Application.Common;
using EVMETOR.ESHOP5.Entity;
using Newtonsoft.Json;

namespace EVMETOR.ESHOP5.WebApi.Bas
{
    /// <summary>
    /// 自购单
    /// </summary>
    public class SelfpurchaseInfoController : BaseController
    {
        /// <summary>
        /// Hands a new SelfpurchaseInfoAppService to the base, which holds it as BaseAS; the
        /// AppService property below relies on that object being this concrete type.
        /// </summary>
        public SelfpurchaseInfoController() : base(new SelfpurchaseInfoAppService()) { }

        #region 属性
        /// <summary>
        /// Typed view of BaseAS; the cast succeeds only because the constructor passed a
        /// SelfpurchaseInfoAppService, and it gives access to QueryDayRange, LoadData,
        /// QuerySupplyById, Update and Recover.
        /// </summary>
        private SelfpurchaseInfoAppService AppService
        {
            get { return (SelfpurchaseInfoAppService)BaseAS; }
        }
        #endregion


        /// <summary>
        /// Builds the JSON settings object the client reads on load: number, date and rate formats,
        /// the logged-in operator, branch and stock, flags such as isDemo and isNoneDog, and, only
        /// when a menuId is sent, the operator's rights for that menu.
        /// </summary>
        public override Newtonsoft.Json.Linq.JObject LoadSystemSetting(Newtonsoft.Json.Linq.JObject data)
        {
            var setting = new Newtonsoft.Json.Linq.JObject();

            setting.Add(new JProperty("qtyFormat", this.BaseAS.QtyFormat));
            setting.Add(new JProperty("priceFormat", this.BaseAS.PriceFormat));
            setting.Add(new JProperty("amountFormat", this.BaseAS.AmountFormat));
            setting.Add(new JProperty("dateFormat", this.BaseAS.DateFormat));
            setting.Add(new JProperty("rateFormat", this.BaseAS.RateFormat));
            setting.Add(new JProperty("currentOperId", this.CurrentOperId));
            setting.Add(new JProperty("currentOperName", this.CurrentOperName));
            setting.Add(new JProperty("currentBranchNo", this.CurrentBranchNo));
            setting.Add(new JProperty("currentBranchName", this.CurrentBranchName));
            setting.Add(new JProperty("customerName", this.BaseAS.CustomerName));
            setting.Add(new JProperty("customerAddress", this.BaseAS.CustomerAddress));
            setting.Add(new JProperty("printDemoUse", this.BaseAS.PrintDemoUse));
            setting.Add(new JProperty("isDemo", this.IsDemo));
            setting.Add(new JProperty("isNoneDog", this.IsNoneDog));
            setting.Add(new JProperty("tradeVersions", this.BaseAS.TradeVersions));
            setting.Add(new JProperty("currentBranchTradeType", this.CurrentBranchTradeType));
            //版本类型(测试老代码增)
            setting.Add(new JProperty("currentTradeType", this.CurrentBranchTradeType));
            setting.Add(new JProperty("queryDayRange", this.AppService.QueryDayRange));

            setting.Add(new JProperty("LockKey", GlobalContext.Gvar.LockKey));

            // Rights are looked up only when the body carries menuId; without it, the open, edit,
            // delete, approve, setting, print and export keys are absent from the result rather
            // than set to false.
            if (data != null && data["menuId"] != null)
            {
                var menuId = data["menuId"].ToObject<string>();
                // Rights depend on the menu, the operator and the branch trade type together, and
                // the seven grant fields of op are copied one-to-one into the keys below.
                var op = BaseAS.GetOperationRight(menuId, CurrentOperId, CurrentBranchTradeType);

                setting.Add(new JProperty("open", op.openGrant));
                setting.Add(new JProperty("edit", op.editGrant));
                setting.Add(new JProperty("delete", op.deleteGrant));
                setting.Add(new JProperty("approve", op.approveGrant));
                setting.Add(new JProperty("setting", op.settingGrant));
                setting.Add(new JProperty("print", op.printGrant));
                setting.Add(new JProperty("export", op.exportGrant));
            }
            setting.Add(new JProperty("currentBranchAddress", this.CurrentBranchAddress));
            setting.Add(new JProperty("currentBranchTel", this.CurrentBranchTel));
            setting.Add(new JProperty("currentBranchMan", this.CurrentBranchMan));

            setting.Add(new JProperty("currentStockNo", this.CurrentStockNo));
            setting.Add(new JProperty("currentStockName", this.CurrentStockName));
            // Server time at the moment of the call, added as a DateTime value that Json.NET
            // writes as a date.
            setting.Add(new JProperty("currentDateTime", DateTime.Now));
            setting.Add(new JProperty("isArea", this.IsAreaLogin));

            return setting;
        }

         /// <summary>
         /// Paged grid query. The rows and page keys must be present even though they are read as
         /// nullable ints, and a missing one ends the call with an ArgNull message before any query
         /// runs.
         /// </summary>
         public virtual GridResponseDTO<SelfpurchaseInfoDTO> LoadData(
            [FromBody]JObject data)
        {
            var response = new GridResponseDTO<SelfpurchaseInfoDTO>();
            try
            {
                if (data == null)
                {
                    response.success = false;
                    response.message = string.Format(Message.ArgNull, "data");
                    return response;
                }
                if (data["rows"] == null)
                {
                    response.success = false;
                    response.message = string.Format(Message.ArgNull, "rows");
                    return response;
                }
                if (data["page"] == null)
                {
                    response.success = false;
                    response.message = string.Format(Message.ArgNull, "page");
                    return response;
                }
                var rows = data["rows"].ToObject<int?>();
                var page = data["page"].ToObject<int?>();
                var loadAll = false;
                if (data["loadAll"] != null)
                    loadAll = data["loadAll"].ToObject<bool>();

                int total;
                bool? asc;
                // The parameter dictionary starts as a copy of every top-level body property, and
                // the scope keys below are then added to it; Dictionary.Add throws if the body
                // already had one of those keys, and the catch returns that as a failed response.
                var queryParam = CreateQueryParam(data);
                // Yields a null expression and a null asc, so this controller passes no sort
                // choice to the service.
                var orderBy = CreateOrderByExpression(data, out asc);
                // Text filters from the body, each a substring match on the DTO; only keys that
                // are present with non-blank values add a condition.
                var whereExpression = CreateQueryDTOWhereExpression(data);
                // Session and global-context values give the service the caller's branch, league
                // setting, header branch, trade type, operator and supplier-visibility flag
                // alongside the client filters.
                queryParam.Add("branch_no", JToken.FromObject(CurrentBranchNo));
                queryParam.Add("IsBranchLeague", JToken.FromObject(GlobalContext.Gvar.IsBranchLeague));
                queryParam.Add("BranchHeader", JToken.FromObject(GlobalContext.Gvar.BranchHeader));
                queryParam.Add("TradeType", JToken.FromObject(CurrentBranchTradeType));
                queryParam.Add("OperId", JToken.FromObject(CurrentOperId));
                queryParam.Add("IsSupVisible", JToken.FromObject(CurrentBranchSupVisible));//是否加载供应商权限
                // total is filled by the service and passed through unchanged; a null or empty
                // list leaves rows as the response DTO created it.
                var list = AppService.LoadData(queryParam, whereExpression, page, rows, orderBy, asc, out total);

                response.total = total;
                if (list != null && list.Any())
                {
                    response.rows.AddRange(list);
                }

                return response;
            }
            catch (Exception ex)
            {
                response.success = false;
                response.message = ex.Message;
                return response;
            }
        }


        /// <summary>
        /// Turns up to six optional body keys into filter lambdas over SelfpurchaseInfoDTO and
        /// returns them as a list for the service. Each value is trimmed and, if still non-empty,
        /// matched with string.Contains, so a supcust_no of " 01 " becomes "01" and matches both
        /// "01" and "S0102".
        /// </summary>
        protected List<Expression<Func<SelfpurchaseInfoDTO, bool>>> CreateQueryDTOWhereExpression(JObject data)
        {
            var whereExpression = new List<Expression<Func<SelfpurchaseInfoDTO, bool>>>();
            if (data != null && data["supcust_no"] != null)
            {
                var supcust_no = data["supcust_no"].ToObject<string>().Trim();
                if (!string.IsNullOrEmpty(supcust_no))
                {
                    // The lambda captures the local supcust_no, so each expression carries its own
                    // trimmed value; the same pattern repeats for the other five keys.
                    whereExpression.Add(t => t.supcust_no.Contains(supcust_no));
                }
            }

            if (data != null && data["item_clsno"] != null)
            {
                var item_clsno = data["item_clsno"].ToObject<string>().Trim();
                if (!string.IsNullOrEmpty(item_clsno))
                {
                    whereExpression.Add(t => t.item_clsno.Contains(item_clsno));
                }
            }

            if (data != null && data["item_brand"] != null)
            {
                var item_brand = data["item_brand"].ToObject<string>().Trim();
                if (!string.IsNullOrEmpty(item_brand))
                {
                    whereExpression.Add(t => t.item_brand.Contains(item_brand));
                }
            }

            if (data != null && data["item_no"] != null)
            {
                var item_no = data["item_no"].ToObject<string>().Trim();
                if (!string.IsNullOrEmpty(item_no))
                {
                    whereExpression.Add(t => t.item_no.Contains(item_no));
                }
            }

            if (data != null && data["item_subno"] != null)
            {
                var item_subno = data["item_subno"].ToObject<string>().Trim();
                if (!string.IsNullOrEmpty(item_subno))
                {
                    whereExpression.Add(t => t.item_subno.Contains(item_subno));
                }
            }

            if (data != null && data["item_rem"] != null)
            {
                var item_rem = data["item_rem"].ToObject<string>().Trim();
                if (!string.IsNullOrEmpty(item_rem))
                {
                    whereExpression.Add(t => t.item_rem.Contains(item_rem));
                }
            }


            return whereExpression;
        }
        /// <summary>
        /// Returns no sort: both the expression and asc are null, and data is never read.
        /// </summary>
        protected  Expression<Func<SelfpurchaseInfoDTO, object>> CreateOrderByExpression(JObject data, out bool? asc)
        {
            asc = null;
            return null;
        }

        /// <summary>
        /// 查询供应商
        /// </summary>
        /// <param name="data">queryCode:查询编码 、orderField:排序字段 、orderDirection：升序or降序 、rows：每页行数 、page：页码</param>
        /// <returns></returns>
        [System.Web.Http.HttpPost]
        public GridResponseDTO<SupplyDTO> QuerySupplies([FromBody]JObject data)
        {
            // Paged supplier search. It keeps the same rows/page checks as LoadData, but the query
            // itself goes to CommonAppService.
            var response = new GridResponseDTO<SupplyDTO>();
            try
            {
                if (data == null)
                {
                    response.success = false;
                    response.message = string.Format(Message.ArgNull, "data");
                    return response;
                }
                if (data["rows"] == null)
                {
                    response.success = false;
                    response.message = string.Format(Message.ArgNull, "rows");
                    return response;
                }
                if (data["page"] == null)
                {
                    response.success = false;
                    response.message = string.Format(Message.ArgNull, "page");
                    return response;
                }
                var rows = data["rows"].ToObject<int?>();
                var page = data["page"].ToObject<int?>();
                // loadAll is optional and defaults to false; when it is true, rows and page are
                // cleared to null, so the supplier query receives no paging.
                var loadAll = data["loadAll"] != null ? data["loadAll"].ToObject<bool>() : false;

                if (loadAll)
                {
                    rows = null;
                    page = null;
                }

                // A missing query, clsNo or status key becomes an empty string rather than null
                // before it reaches the supplier query.
                var query = data["query"] == null ? "" : data["query"].ToObject<string>();
                var clsNo = data["clsNo"] == null ? "" : data["clsNo"].ToObject<string>();
                var status = data["status"] == null ? "" : data["status"].ToObject<string>();

                // A string-valued scope dictionary, unlike the JToken dictionary used by LoadData;
                // booleans are converted with ToString and so arrive as "True" or "False".
                Dictionary<string, string> param = new Dictionary<string, string>();
                param.Add("branch_no", CurrentBranchNo);
                param.Add("IsBranchLeague", GlobalContext.Gvar.IsBranchLeague.ToString());
                param.Add("BranchHeader", GlobalContext.Gvar.BranchHeader);
                param.Add("TradeType", CurrentBranchTradeType);
                param.Add("OperId", CurrentOperId);
                param.Add("IsSupVisible", CurrentBranchSupVisible.ToString());//是否加载供应商权限

                var total = 0;
                // total starts at 0 and is passed by ref for CommonAppService to fill;
                // CurrentBranchNo goes in both as an argument and inside param.
                var list = new CommonAppService().QuerySupplies(clsNo, query, page, rows, status, CurrentBranchNo, ref total, param);
                // Without paging, the service's total is replaced by the number of rows actually
                // returned; for example, 37 suppliers returned gives a total of 37.
                if (loadAll)
                {
                    total = list.Count();
                }
                if (list != null && list.Count > 0)
                {
                    response.rows.AddRange(list);
                }
                response.total = total;
                return response;
            }
            catch (Exception ex)
            {
                response.success = false;
                response.message = ex.Message;
                return response;
            }
        }

        /// <summary>
        /// 按供应商ID查询供应商
        /// </summary>
        /// <param name="data">supcustNo:供应商No</param>
        /// <returns></returns>
        [System.Web.Http.HttpPost]
        public QueryOneResponseDTO<SupplyDTO> QuerySupplyById([FromBody]JObject data)
        {
            var response = new QueryOneResponseDTO<SupplyDTO>();
            try
            {
                if (data == null)
                {
                    response.success = false;
                    response.message = string.Format(Message.ArgNull, "data");
                    return response;
                }
                if (data["id"] == null)
                {
                    response.success = false;
                    response.message = string.Format(Message.ArgNull, "id");
                    return response;
                }
                var id = data["id"].ToObject<string>();
                // A blank or whitespace-only id is rejected with a fixed prompt before the service
                // is called; the id passed on afterwards is the untrimmed original.
                if (string.IsNullOrEmpty(id.Trim()))
                {
                    response.success = false;
                    response.message = string.Format("请输入供应商编码！");
                    return response;
                }

                var dto = new SupplyDTO();
                var message = "";
                // The return value is the number of suppliers matched, while dto and message are
                // filled through out and ref.
                var total = AppService.QuerySupplyById(id, CurrentBranchNo, out dto, ref message);
                // Zero or several matches leave data unset and pass the count and the service's
                // message through, so the client can tell none from several. Only exactly one
                // match fills data, with a count of 1. Any other value, such as a negative one,
                // sets neither.
                if (total == 0 || total > 1)
                {
                    response.count = total;
                    response.message = message;
                }
                else if (total == 1)
                {


                    response.data = dto;
                    response.count = 1;
                }
                return response;
            }
            catch (Exception ex)
            {
                response.success = false;
                response.message = ex.Message;
                return response;
            }
        }
 

         /// <summary>
         /// Saves the body through the service. The details, branchNo and supcust_no keys must be
         /// present, and a key sent as JSON null still counts as present. If the service returns
         /// false, the response has success false and carries the service's msg.
         /// </summary>
         [System.Web.Http.HttpPost]
        public virtual BaseResponseDTO Update(
             [FromBody]JObject data)
        {
            var response = new BaseResponseDTO();
            try
            {
                if (data == null)
                {
                    response.success = false;
                    response.message = string.Format(Message.ArgNull, "data");
                    return response;
                }
                if (data["details"] == null)
                {
                    response.success = false;
                    response.message = string.Format(Message.ArgNull, "details");
                    return response;
                }
                if (data["branchNo"] == null)
                {
                    response.success = false;
                    response.message = string.Format(Message.ArgNull, "branchNo");
                    return response;
                }
                if (data["supcust_no"] == null)
                {
                    response.success = false;
                    response.message = string.Format(Message.ArgNull, "supcust_no");
                    return response;
                }
                var queryParam = CreateQueryParam(data);
                var msg = "";
                var b = AppService.Update(queryParam, CurrentOperId, CurrentOperName, CurrentBranchNo, CurrentBranchName, ref msg);
                if (!b)
                {
                    response.success = false;
                    response.message = msg;
                    return response;
                }
                response.success = true;
                return response;
            }
            catch (Exception ex)
            {
                response.success = false;
                response.message = ex.Message;
                return response;
            }
        }
        /// <summary>
        /// Follows the same flow as Update but requires only details and branchNo, so no supplier
        /// key is checked before AppService.Recover runs.
        /// </summary>
        [System.Web.Http.HttpPost]
        public virtual BaseResponseDTO Recover(
            [FromBody]JObject data)
        {
            var response = new BaseResponseDTO();
            try
            {
                if (data == null)
                {
                    response.success = false;
                    response.message = string.Format(Message.ArgNull, "data");
                    return response;
                }
                if (data["details"] == null)
                {
                    response.success = false;
                    response.message = string.Format(Message.ArgNull, "details");
                    return response;
                }
                if (data["branchNo"] == null)
                {
                    response.success = false;
                    response.message = string.Format(Message.ArgNull, "branchNo");
                    return response;
                }
                var queryParam = CreateQueryParam(data);
                var msg = "";
                var b = AppService.Recover(queryParam, CurrentOperId, CurrentOperName, CurrentBranchNo, CurrentBranchName, ref msg);
                if (!b)
                {
                    response.success = false;
                    response.message = msg;
                    return response;
                }
                response.success = true;
                return response;
            }
            catch (Exception ex)
            {
                response.success = false;
                response.message = ex.Message;
                return response;
            }
        }
        /// <summary>
        /// 创建参数字典
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        private Dictionary<string, JToken> CreateQueryParam(JObject data)
        {
            // Maps each top-level property name to its JToken value, so nested objects and arrays
            // such as details stay tokens for the service to read; a null body gives an empty
            // dictionary.
            var param = new Dictionary<string, JToken>();
            if (data == null)
            {
                return param;
            }
            foreach (var item in data.Properties())
            {
                param.Add(item.Name, item.Value);
            }
            return param;
        }
    }
}
