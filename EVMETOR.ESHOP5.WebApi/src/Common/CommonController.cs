/*
 * Web API controller that serves POST lookups for a sales back office: branches, branch change
 * history, areas, operators, payment ways, customers with balances, SMS settings and sending,
 * mobile binding checks, a payment plugin check, user roles and raw system settings. Each action
 * reads a JSON body, checks that required keys are present and converts the others to typed values
 * with defaults. It then adds session context from the base controller (CurrentBranchNo,
 * IsAreaLogin, CurrentAreaNo, CurrentOperId, CurrentBranchTradeType) and calls CommonAppService
 * through ComAS. The outcome goes back in a response DTO whose success and message fields carry
 * errors, and a caught exception becomes success=false with the exception's message. Settings are
 * read through the shared _sysSetting instance, except in GetOriginalSystemSetting, which evicts
 * cached entries and creates its own service per id.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Web.Http;
using EVMETOR.ESHOP5.Application.Common;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Common;
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.DCM.Implement;
using System.Web;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.WebApi.Common
{
    public partial class CommonController : BaseController
    {
        /// <summary>
        /// One settings service per controller instance, shared by MobleQueryPayWay and
        /// GetUserRoles to read flags such as supcust_async_vip, IsMobileBill and IsMobleIsSpec.
        /// </summary>
        private SysSettingService _sysSetting = new SysSettingService();

        /// <summary>
        /// The constructor hands a new CommonAppService to the base class, and this property reads
        /// BaseAS back as that type so actions can call its query methods; the as-cast yields null
        /// rather than throwing if BaseAS holds some other type.
        /// </summary>
        private CommonAppService ComAS
        {
            get
            {
                return this.BaseAS as CommonAppService;
            }
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="CommonController"/> class.
        /// </summary>
        public CommonController()
            : base(new CommonAppService())
        {
        }

        /// <summary>
        /// 根据分店编码查询分店详细信息
        /// </summary>
        /// <param name="data">
        /// {
        /// id: string,
        /// tradeType    string 业务类型 三方里面分店类型 2 : 批发方 3 : 加盟方
        /// /// 必传参数 批发方： 2
        ///          加盟方：3
        /// filterTradeType  string 查询时数据过滤，业务类型（用字符 ‘，’分隔，必传）
        /// 对自身或者表单带出的默认值为8 ，特殊值为 All
        /// clsNo -- 类型编码
        /// status 查询状态    String    ALL-所有,ENABLE-启用,DISABLE-禁用 选填 默认ALL
        /// isRptQuery : 1 是否是报表查询 简称不简称 默认 2
        /// queryType :  范围: (类型x供应商x品牌)
        ///  ItemClassAndItemSup----类型|供应商
        ///  StoreType--店铺类别
        ///  ItemClassAndItembrand--类型|品牌
        ///  ItemClassAndOper---类型|品牌[业务员]
        /// chainStoreType    String    连锁门店类型 0  门店, 1  直营, 2  加盟店 默认 0  必传
        /// }
        /// </param>
        /// <returns>{success:true/false,message:string,data:BranchDTO}</returns>
        [HttpPost]
        public QueryOneResponseDTO<BranchDTO> QueryBranchById([FromBody] JObject data)
        {
            // The envelope is created before the try so every early return and the catch block
            // fill in and return the same object.
            QueryOneResponseDTO<BranchDTO> result = new QueryOneResponseDTO<BranchDTO>();
            try
            {
                // Required keys are checked in a fixed order (data, id, tradeType,
                // filterTradeType, clsNo), and the first missing one is named in the ArgNull
                // message, so a request missing both id and clsNo reports only id.
                if (data == null)
                {
                    result.success = false;
                    result.message = string.Format(Message.ArgNull, "data");
                    return result;
                }
                if (data["id"] == null)
                {
                    result.success = false;
                    result.message = string.Format(Message.ArgNull, "id");
                    return result;
                }
                if (data["tradeType"] == null)
                {
                    result.success = false;
                    result.message = string.Format(Message.ArgNull, "tradeType");
                    return result;
                }
                if (data["filterTradeType"] == null)
                {
                    result.success = false;
                    result.message = string.Format(Message.ArgNull, "filterTradeType");
                    return result;
                }

                if (data["clsNo"] == null)
                {
                    result.success = false;
                    result.message = string.Format(Message.ArgNull, "clsNo");
                    return result;
                }
                var id = data["id"].ToObject<string>();
                // Trimming before the emptiness test rejects a whitespace-only id such as "   " as
                // well as "".
                if (string.IsNullOrEmpty(id.Trim()))
                {
                    result.success = false;
                    result.message = string.Format("请输入仓库编码！", id);
                    return result;
                }
                var tradeType = data["tradeType"] == null ? "" : data["tradeType"].ToObject<string>();
                var filterTradeType = data["filterTradeType"] == null ? "" : data["filterTradeType"].ToObject<string>();
                var clsno = data["clsNo"] == null ? "" : data["clsNo"].ToObject<string>();

                // chainStoreType is optional and defaults to "0" when the key is absent.
                string chainstoretype = data["chainStoreType"] == null ? "0" : data["chainStoreType"].ToObject<string>();
                //分店类型
                string trading = CurrentBranchTradeType;
                // status defaults to "" and isRptQuery to "0"; queryType defaults to "" and is
                // passed through to the service unchanged.
                var status = data["status"] == null ? "" : data["status"].ToObject<string>();
                var isRptQuery = data["isRptQuery"] == null ? "0" : data["isRptQuery"].ToObject<string>();
                var queryType = data["queryType"] == null ? "" : data["queryType"].ToObject<string>();
                List<BranchDTO> list = new List<BranchDTO>();

                // The status value is not sent to the service; it only picks the chain-store
                // argument. An empty status passes chainstoretype, and any non-empty status such
                // as "ENABLE" passes "" in its place.
                if (status == null || string.IsNullOrEmpty(status))
                {
                    list = ComAS.QueryBranchById(id, trading, tradeType, filterTradeType, clsno, CurrentBranchNo, IsAreaLogin, CurrentAreaNo, CurrentOperId, chainstoretype, isRptQuery, queryType);
                }
                else
                {
                    list = ComAS.QueryBranchById(id, trading, tradeType, filterTradeType, clsno, CurrentBranchNo, IsAreaLogin, CurrentAreaNo, CurrentOperId, "", isRptQuery, queryType);
                }

                // Exactly one match fills data with that branch. Several matches leave data null
                // but report how many, so a lookup hitting 3 branches returns data=null, count=3
                // and no message. No match gives count 0 and a not-found message naming the id.
                if (list != null && list.Count > 0)
                {
                    if (list.Count > 1)
                    {
                        result.data = null;
                        result.count = list.Count;
                    }
                    else
                    {
                        result.data = list[0];
                        result.count = list.Count;
                    }
                }
                else
                {
                    result.data = null;
                    result.count = 0;
                    result.message = string.Format("分店【{0}】不存在！", id);
                }
                return result;
            }
            catch (Exception ex)
            {
                // Any exception thrown while reading the body or querying is returned as a failed
                // response instead of propagating to Web API.
                result.success = false;
                result.message = ex.Message;
                return result;
            }
        }

        /// <summary>
        /// 根据分店编码查询分店历史信息
        /// </summary>
        /// <param name="data">
        /// {
        /// id: string
        /// }
        /// </param>
        /// <returns>{success:true/false,message:string,data:BranchDTO}</returns>
        [HttpPost]
        public QueryOneResponseDTO<BranchHisDTO> QueryBranchHisById([FromBody] JObject data)
        {
            QueryOneResponseDTO<BranchHisDTO> result = new QueryOneResponseDTO<BranchHisDTO>();
            try
            {
                // Only data and a non-blank id are required here; the history lookup takes no
                // trade-type or session filters.
                if (data == null)
                {
                    result.success = false;
                    result.message = string.Format(Message.ArgNull, "data");
                    return result;
                }
                if (data["id"] == null)
                {
                    result.success = false;
                    result.message = string.Format(Message.ArgNull, "id");
                    return result;
                }
                var id = data["id"].ToObject<string>();
                if (string.IsNullOrEmpty(id.Trim()))
                {
                    result.success = false;
                    result.message = string.Format("请输入仓库编码！", id);
                    return result;
                }
                // The one/many/none mapping matches QueryBranchById: a single history row fills
                // data, several rows leave data null with count set, and none produces the
                // not-found message.
                var list = ComAS.QueryBranchHisById(id);
                if (list != null && list.Count > 0)
                {
                    if (list.Count > 1)
                    {
                        result.data = null;
                        result.count = list.Count;
                    }
                    else
                    {
                        result.data = list[0];
                        result.count = list.Count;
                    }
                }
                else
                {
                    result.data = null;
                    result.count = 0;
                    result.message = string.Format("分店【{0}】不存在！", id);
                }
                return result;
            }
            catch (Exception ex)
            {
                result.success = false;
                result.message = ex.Message;
                return result;
            }
        }

        /// <summary>
        /// Returns the current values of the requested system settings as a JSON object keyed by
        /// setting id, e.g. {"sys_var_id":["a","b"]} yields {"a":...,"b":...}. Each id's entries
        /// under the key id and under "Model_"+id are first evicted from HttpRuntime.Cache, so no
        /// cached copy under those keys remains when the value is looked up. This action has no
        /// try/catch and no check for a null body, so exceptions reach the Web API pipeline.
        /// </summary>
        [HttpPost]
        public JObject GetOriginalSystemSetting([FromBody] JObject data)
        {
            JObject obj = new JObject();
            // A missing sys_var_id key gives an empty list, and the method then returns an empty
            // object {}.
            var ids = data["sys_var_id"] == null ? new List<string> { } : data["sys_var_id"].ToObject<List<string>>();
            if (ids != null && ids.Count > 0)
            {
                foreach (var id in ids)
                {
                    // Both cache keys are removed for every requested id, whether or not they were
                    // present.
                    System.Web.HttpRuntime.Cache.Remove(id);
                    System.Web.HttpRuntime.Cache.Remove("Model_" + id);
                    // A separate service instance is created for each id instead of using
                    // _sysSetting, and null is passed as the second argument.
                    SysSettingService sys = new SysSettingService();
                    string val = sys.GetSystemValByVarId(id, null);
                    // A null setting value is written as a JSON null property, so the caller still
                    // sees the requested id as a key. JObject.Add rejects a property name that is
                    // already present, so the ids are expected to be distinct.
                    if (val == null)
                    {
                        obj.Add(id, null);
                    }
                    else
                    {
                        obj.Add(id, JToken.FromObject(val));
                    }
                }
            }
            return obj;
        }

        /// <summary>
        /// 移动端查询员工
        /// </summary>
        /// <param name="data">
        /// {
        /// loadAll    bool 是否查询全部时为true 不需要分页数据   选填 默认false
        /// query    string    操作员编码/操作员名称/简助码   选填 默认""
        /// operType    string    员工类型  值范围(SALER/CASHIER)   选填 默认""
        /// status    string    状态 值范围(ALL/ENABLE/DISABLE)   选填 默认ALL
        /// }
        /// </param>
        /// <returns>{success:true/false,message:string,rows:[OperDTO]}</returns>
        [HttpPost]
        public QueryListResponseDTO<OperDTO> MobleQueryOpers([FromBody] JObject data)
        {
            // The response carries a list under data. Failures set success=false and a message; an
            // empty result sets data to null.
            QueryListResponseDTO<OperDTO> result = new QueryListResponseDTO<OperDTO>();
            try
            {
                if (data == null)
                {
                    result.success = false;
                    result.message = string.Format(Message.ArgNull, "data");
                    return result;
                }
                // The body fields are read with defaults: loadAll false, query "", operType "",
                // status "ALL".
                bool loadAll = data["loadAll"] == null ? false : data["loadAll"].ToObject<bool>();
                string query = data["query"] == null ? "" : data["query"].ToObject<string>();
                string operType = data["operType"] == null ? "" : data["operType"].ToObject<string>();
                string status = data["status"] == null ? "ALL" : data["status"].ToObject<string>();
                var branchno = CurrentBranchNo;
                int count = 0;
                List<OperDTO> list = new List<OperDTO>();
                // QueryOpers receives query and operType plus two null arguments. The total it
                // returns through count is not copied into the response.
                list = ComAS.QueryOpers(query, operType, null, null, out count);
                if (list != null && list.Count > 0)
                {
                    // Found operators are appended to the response's data list.
                    result.data.AddRange(list);
                }
                else
                {
                    result.data = null;
                    // An empty query gets a generic not-found message; a non-empty one gets a
                    // message naming the code that was searched for.
                    if (query == "")
                    {
                        result.message = string.Format("不存在相应的编号！", query);
                    }
                    else
                    {
                        result.message = string.Format("编号【{0}】不存在！", query);
                    }
                }
                return result;
            }
            catch (Exception ex)
            {
                result.success = false;
                result.message = ex.Message;
                return result;
            }
        }
        /// <summary>
        /// 查询支付方式接口
        /// </summary>
        /// <param name="data">
        /// query: 支付方式 选填 默认""
        /// </param>
        /// <returns>
        /// {success:true/false,
        /// message:string,
        /// rows:[PayWayDTO]}
        /// </returns>
        [HttpPost]
        public QueryListResponseDTO<PayWayDTO> MobleQueryPayWay([FromBody] JObject data)
        {
            // The payment-way list always comes from page 1 with a page size of 20, plus an
            // optional stored-value card entry.
            QueryListResponseDTO<PayWayDTO> result = new QueryListResponseDTO<PayWayDTO>();
            try
            {
                if (data == null)
                {
                    result.success = false;
                    result.message = string.Format(Message.ArgNull, "data");
                    return result;
                }
                string query = data["query"] == null ? "" : data["query"].ToObject<string>();
                int count;
                // The first 20 matches for query are fetched; the out count is not copied into the
                // response.
                var list = ComAS.QueryPayWay(query, 1, 20, out count);
                if (list != null && list.Count > 0)
                {
                    result.data.AddRange(list);
                }

                // When the supcust_async_vip setting equals "1", a fixed stored-value card entry
                // (pay_way "CZP", rate 1, jf_flag "0") is appended after the queried ways. It is
                // therefore added even when the query found nothing.
                if (_sysSetting.GetSystemValByVarId("supcust_async_vip", "0") == "1")
                {
                    result.data.Add(new PayWayDTO
                    {
                        pay_way = "CZP",
                        pay_name = "储值卡支付",
                        pay_memo = "系统默认",
                        rate = 1,
                        jf_flag = "0"
                    });
                }
                return result;
            }
            catch (Exception ex)
            {
                result.success = false;
                result.message = ex.Message;
                return result;
            }
        }

        /// <summary>
        /// 手机端-查询客户信息(用于余额差补)
        /// </summary>
        /// <param name="data">
        /// "clsNo": 客户类型,
        /// "balanceFlag": 是否有余额 查询条件 不选/True:有余额 False:无余额,
        /// "query": 查询条件 选填 默认""
        /// </param>
        [HttpPost]
        public QueryListResponseDTO<CustomerDTO> MQueryBalanceCustomers([FromBody] JObject data)
        {
            // Lists customers for balance adjustment, limited to the first 20 matches and filtered
            // by the caller's operator, trade type, branch and area context.
            QueryListResponseDTO<CustomerDTO> result = new QueryListResponseDTO<CustomerDTO>();
            try
            {
                if (data == null)
                {
                    result.success = false;
                    result.message = string.Format(Message.ArgNull, "data");
                    return result;
                }
                string query = data["query"] == null ? "" : data["query"].ToObject<string>();
                //加盟商的类型id
                string clsNo = data["clsNo"] == null ? "" : data["clsNo"].ToObject<string>();
                // balanceFlag defaults to "ALL" when absent; any supplied string is passed through
                // as is.
                var balanceFlag = data["balanceFlag"] == null ? "ALL" : data["balanceFlag"].ToObject<string>();

                int count;
                // The page is fixed at 1 with 20 rows, and the out count is discarded, so callers
                // cannot see how many customers matched beyond those 20.
                var list = ComAS.QueryBalanceCustomers(clsNo, query, balanceFlag, CurrentOperId, CurrentBranchTradeType, CurrentBranchNo, IsAreaLogin, CurrentAreaNo, 1, 20, out count);
                // An empty or null list leaves the response's data list as created, with no
                // not-found message.
                if (list != null && list.Count > 0)
                {
                    result.data.AddRange(list);
                }
                return result;
            }
            catch (Exception ex)
            {
                result.success = false;
                result.message = ex.Message;
                return result;
            }
        }

        /// <summary>
        /// app查询短信接口
        /// </summary>
        [HttpPost]
        public QueryOneResponseDTO<AutoMessSettingDTO> QueryAutoMessSetting([FromBody] JObject data)
        {
            // The request body is ignored; whatever the service returns, null included, is placed
            // in data with success=true.
            var result = new QueryOneResponseDTO<AutoMessSettingDTO>();
            try
            {
                var dto = ComAS.QueryAutoMessSetting();
                result.data = dto;
                result.success = true;
            }
            catch (Exception ex)
            {
                result.success = false;
                result.message = ex.Message;
            }
            return result;
        }

        /// <summary>
        /// app发送短信接口
        /// </summary>
        public QueryOneResponseDTO<AutoMessSettingDTO> SendMessageByJxt([FromBody] JObject data)
        {
            // Checks run in order NoteTitle, NotePhone, NoteContent, and the first empty one ends
            // the call with its own message. The title is validated but only the content and phone
            // number are sent to SendMessageByJxt.
            var result = new QueryOneResponseDTO<AutoMessSettingDTO>();
            try
            {
                if (data == null)
                {
                    result.success = false;
                    result.message = string.Format(Message.ArgNull, "data");
                    return result;
                }
                // An absent key and an empty string are treated alike, since both end up as "".
                string NoteTitle = data["NoteTitle"] == null ? "" : data["NoteTitle"].ToObject<string>();//短信标题
                if (NoteTitle == "")
                {
                    result.success = false;
                    result.message = string.Format("短信标题不能为空", data);
                    return result;
                }
                string NotePhone = data["NotePhone"] == null ? "" : data["NotePhone"].ToObject<string>();//手机号
                if (NotePhone == "")
                {
                    result.success = false;
                    result.message = string.Format("手机号码不能为空", data);
                    return result;
                }
                string NoteContent = data["NoteContent"] == null ? "" : data["NoteContent"].ToObject<string>();//短信内容
                if (NoteContent == "")
                {
                    result.success = false;
                    result.message = string.Format("发送内容不能为空", data);
                    return result;
                }
                string errormsg = "";
                // success mirrors the service's boolean. The service's error text is copied into
                // message only when sending fails.
                bool b = ComAS.SendMessageByJxt(NoteContent, NotePhone, out errormsg);
                result.success = b;
                if (!b)
                {
                    result.message = errormsg;
                }
            }
            catch (Exception ex)
            {
                result.success = false;
                result.message = ex.Message;
            }
            return result;
        }
        /// <summary>
        /// 判断是否已经绑定过手机号
        /// </summary>
        [HttpPost]
        public QueryOneResponseDTO<string> IsBindMobile([FromBody] JObject data)
        {
            // Reports the binding check through data instead of success: data is "warning" when
            // IsBindMobile returns false and stays null when it returns true, and success is true
            // either way.
            var result = new QueryOneResponseDTO<string>();
            try
            {
                if (data == null)
                {
                    result.success = false;
                    result.message = string.Format(Message.ArgNull, "data");
                    return result;
                }
                // The phone value is taken with ToString() instead of ToObject<string>(), and an
                // absent key becomes "".
                var phone = data["phone"] == null ? "" : (data["phone"]).ToString();
                if (phone == "")
                {
                    result.success = false;
                    result.message = string.Format("请输入手机号", data);
                    return result;
                }
                var b = ComAS.IsBindMobile(phone);
                if (!b)
                {
                    result.data = "warning";
                }
                result.success = true;
            }
            catch (Exception ex)
            {
                result.success = false;
                result.message = ex.Message;
            }
            return result;
        }

        /// <summary>
        /// app查询检测支付插件接口
        /// </summary>
        [HttpPost]
        public QueryOneResponseDTO<string> AutoPagload([FromBody] JObject data)
        {
            // The request body is ignored; the service's string result goes into data with
            // success=true.
            var result = new QueryOneResponseDTO<string>();
            try
            {
                result.data = ComAS.AutoPagload();
                result.success = true;
            }
            catch (Exception ex)
            {
                result.success = false;
                result.message = ex.Message;
            }
            return result;
        }

        /// <summary>
        /// 根据分店编码查询分店当期修改历史信息
        /// </summary>
        /// <param name="data">
        /// {
        /// query:string 查询参数 编码/名称/简助码
        /// rows: int? 页大小 选填默认
        /// page:int? 第几页 选填默认
        /// }
        /// </param>
        /// <returns>{success:true/false,message:string,rows:[BranchDTO],total:int}</returns>
        [HttpPost]
        public GridResponseDTO<BranchHisDTO> QueryBranchHises([FromBody] JObject data)
        {
            // Returns one page of branch change-history rows plus the total count, or all rows
            // when loadAll is true.
            GridResponseDTO<BranchHisDTO> result = new GridResponseDTO<BranchHisDTO>();
            try
            {
                if (data == null)
                {
                    result.success = false;
                    result.message = string.Format(Message.ArgNull, "data");
                    return result;
                }
                // rows and page must be present even when loadAll is set, although loadAll later
                // discards their values.
                if (data["rows"] == null)
                {
                    result.success = false;
                    result.message = string.Format(Message.ArgNull, "rows");
                    return result;
                }
                if (data["page"] == null)
                {
                    result.success = false;
                    result.message = string.Format(Message.ArgNull, "page");
                    return result;
                }
                int? rows = data["rows"].ToObject<int?>();
                int? page = data["page"].ToObject<int?>();
                var loadAll = data["loadAll"] != null ? data["loadAll"].ToObject<bool>() : false;
                // loadAll nulls both paging values so the service is asked for every row instead
                // of one page.
                if (loadAll)
                {
                    rows = null;
                    page = null;
                }
                string q = data["query"] == null ? "" : data["query"].ToObject<string>();
                int count = 0;
                List<BranchHisDTO> list = new List<BranchHisDTO>();
                list = ComAS.QueryBranchHises(q, page, rows, out count);
                // With loadAll the total is the number of rows returned rather than the service's
                // count; for example, 57 rows give total=57.
                if (loadAll) { count = list.Count; }
                if (list != null && list.Count > 0)
                {
                    result.rows.AddRange(list);
                }
                // total is set even when no rows are found, so an empty page reports the service's
                // count.
                result.total = count;

                return result;
            }
            catch (Exception ex)
            {
                result.success = false;
                result.message = ex.Message;
                return result;
            }
        }

        /// <summary>
        /// 根据分店编码查询分店详细信息
        /// </summary>
        /// <param name="data">
        /// {
        /// id: string,
        /// tradeType    string 业务类型 三方里面分店类型 2 : 批发方 3 : 加盟方
        /// /// 必传参数 批发方： 2
        ///          加盟方：3
        /// filterTradeType  string 查询时数据过滤，业务类型（用字符 ‘，’分隔，必传）
        /// 对自身或者表单带出的默认值为8 ，特殊值为 All
        /// clsNo -- 类型编码
        /// }
        /// </param>
        /// <returns>{success:true/false,message:string,data:BranchDTO}</returns>
        [HttpPost]
        public QueryOneResponseDTO<BranchDTO> QueryBranchStockQueryById([FromBody] JObject data)
        {
            // Same validation and one/many/none result mapping as QueryBranchById. The branch-kind
            // argument here is the global league flag IsBranchLeague instead of
            // CurrentBranchTradeType, and no operator, status or report options are sent.
            QueryOneResponseDTO<BranchDTO> result = new QueryOneResponseDTO<BranchDTO>();
            try
            {
                if (data == null)
                {
                    result.success = false;
                    result.message = string.Format(Message.ArgNull, "data");
                    return result;
                }
                if (data["id"] == null)
                {
                    result.success = false;
                    result.message = string.Format(Message.ArgNull, "id");
                    return result;
                }
                if (data["tradeType"] == null)
                {
                    result.success = false;
                    result.message = string.Format(Message.ArgNull, "tradeType");
                    return result;
                }
                if (data["filterTradeType"] == null)
                {
                    result.success = false;
                    result.message = string.Format(Message.ArgNull, "filterTradeType");
                    return result;
                }

                if (data["clsNo"] == null)
                {
                    result.success = false;
                    result.message = string.Format(Message.ArgNull, "clsNo");
                    return result;
                }
                var id = data["id"].ToObject<string>();
                if (string.IsNullOrEmpty(id.Trim()))
                {
                    result.success = false;
                    result.message = string.Format("请输入仓库编码！", id);
                    return result;
                }
                var tradeType = data["tradeType"] == null ? "" : data["tradeType"].ToObject<string>();
                var filterTradeType = data["filterTradeType"] == null ? "" : data["filterTradeType"].ToObject<string>();
                var clsno = data["clsNo"] == null ? "" : data["clsNo"].ToObject<string>();
                //分店类型
                bool isLeagure = EVMETOR.ESHOP5.PublicComponent.GlobalContext.Gvar.IsBranchLeague;
                // The league flag is passed along with the trade filters and the caller's branch
                // and area context.
                var list = ComAS.QueryBranchStockQueryById(id, isLeagure, tradeType, filterTradeType, clsno, CurrentBranchNo, IsAreaLogin, CurrentAreaNo);

                if (list != null && list.Count > 0)
                {
                    if (list.Count > 1)
                    {
                        result.data = null;
                        result.count = list.Count;
                    }
                    else
                    {
                        result.data = list[0];
                        result.count = list.Count;
                    }
                }
                else
                {
                    result.data = null;
                    result.count = 0;
                    result.message = string.Format("分店【{0}】不存在！", id);
                }
                return result;
            }
            catch (Exception ex)
            {
                result.success = false;
                result.message = ex.Message;
                return result;
            }
        }

        /// <summary>
        /// Builds a UserRolesDTO whose content depends on "type". "SheetRole" replaces the DTO with
        /// the service's sheet-role result, or a fresh DTO if that is null. "SheetRoleandDISetting"
        /// stores a JSON string holding Istransin, Issend and the sheet-role resultData. "main"
        /// only marks success. Validation failures return early and use the messing field for their
        /// text.
        /// </summary>
        [HttpPost]
        public UserRolesDTO GetUserRoles([FromBody] JObject data)
        {
            UserRolesDTO dto = new UserRolesDTO();
            if (data == null)
            {
                dto.success = false;
                dto.messing = string.Format(Message.ArgNull, "data");
                return dto;
            }
            if (data["type"] == null)
            {
                dto.success = false;
                dto.messing = string.Format("缺失类型", "data");
                return dto;
            }
            var type = data["type"].ToObject<string>();
            // Both sheet-role branches need a menuid; without it the method returns at once with
            // success=false.
            if (type == "SheetRole")
            {
                //获得单据主键菜单
                if (data["menuid"] == null)
                {
                    dto.success = false;
                    dto.messing = string.Format("缺失菜单", "data");
                    return dto;
                }
                var menuno = data["menuid"].ToObject<string>();
                // The DTO is replaced here, so the mobile flags set at the end are written onto
                // the object the service returned.
                dto = ComAS.GetSystemSheetRole(CurrentOperId, menuno);
                if (dto == null)
                {
                    dto = new UserRolesDTO();
                }
                dto.success = true;
            }
            else if (type == "SheetRoleandDISetting")
            {
                //获得单据主键菜单
                if (data["menuid"] == null)
                {
                    dto.success = false;
                    dto.messing = string.Format("缺失菜单", "data");
                    return dto;
                }
                var menuno = data["menuid"].ToObject<string>();
                var sdto = ComAS.GetSystemSheetRole(CurrentOperId, menuno);
                DISetting diset = new DISetting();
                // The anonymous object is serialized into resultData, so the client gets nested
                // JSON as a string. data is null when the service found no sheet role.
                var obj = new
                {
                    Istransin = diset.TransInBySheet(),
                    Issend = diset.TransInBySend(),
                    data = sdto == null ? null : sdto.resultData
                };
                dto.resultData = JsonConvert.SerializeObject(obj);
                dto.success = true;
            }
            else if (type == "main")
            {
                dto.success = true;
            }
            //手机单据设置
            dto.MobleIsBill = _sysSetting.GetSystemValByVarId("IsMobileBill", "0");
            dto.IsMobleIsSpec = _sysSetting.GetSystemValByVarId("IsMobleIsSpec", "0");
            dto.IsAppLogin = PublicComponent.GlobalContext.Gvar.IsAppLogin;

            return dto;
        }

        /// <summary>
        /// 查询分店信息 省、市、区查询和供应商的包括兼容供应
        /// </summary>
        [HttpPost]
        public QueryOneResponseDTO<BranchDTO> QueryBranchByIdNotLimited([FromBody] JObject data)
        {
            // Follows the same validation and one/many/none mapping as QueryBranchById, without
            // the current trade type, operator or chain-store filters.
            QueryOneResponseDTO<BranchDTO> result = new QueryOneResponseDTO<BranchDTO>();
            try
            {
                if (data == null)
                {
                    result.success = false;
                    result.message = string.Format(Message.ArgNull, "data");
                    return result;
                }
                if (data["id"] == null)
                {
                    result.success = false;
                    result.message = string.Format(Message.ArgNull, "id");
                    return result;
                }
                if (data["tradeType"] == null)
                {
                    result.success = false;
                    result.message = string.Format(Message.ArgNull, "tradeType");
                    return result;
                }
                if (data["filterTradeType"] == null)
                {
                    result.success = false;
                    result.message = string.Format(Message.ArgNull, "filterTradeType");
                    return result;
                }

                if (data["clsNo"] == null)
                {
                    result.success = false;
                    result.message = string.Format(Message.ArgNull, "clsNo");
                    return result;
                }
                var id = data["id"].ToObject<string>();
                if (string.IsNullOrEmpty(id.Trim()))
                {
                    result.success = false;
                    result.message = string.Format("请输入仓库编码！", id);
                    return result;
                }
                var tradeType = data["tradeType"] == null ? "" : data["tradeType"].ToObject<string>();
                var filterTradeType = data["filterTradeType"] == null ? "" : data["filterTradeType"].ToObject<string>();
                var clsno = data["clsNo"] == null ? "" : data["clsNo"].ToObject<string>();

                // Only the id, the trade and class filters and the caller's branch and area
                // context are passed.
                var list = ComAS.QueryBranchByIdNotlimited(id, tradeType, filterTradeType, clsno, CurrentBranchNo, IsAreaLogin, CurrentAreaNo);
                if (list != null && list.Count > 0)
                {
                    if (list.Count > 1)
                    {
                        result.data = null;
                        result.count = list.Count;
                    }
                    else
                    {
                        result.data = list[0];
                        result.count = list.Count;
                    }
                }
                else
                {
                    result.data = null;
                    result.count = 0;
                    // The not-found message swaps its label by trade type: "8" selects the first
                    // label and any other value the second. The two format arguments are used out
                    // of order, {1} then {0}.
                    result.message = string.Format("{1}【{0}】不存在！", id, tradeType == "8" ? "加盟店" : "分店");
                }
                return result;
            }
            catch (Exception ex)
            {
                result.success = false;
                result.message = ex.Message;
                return result;
            }
        }

        /// <summary>
        /// Looks up an area by code within the caller's area login scope, mapping one match to
        /// data, several to a count with data null, and none to a not-found message naming the
        /// code.
        /// </summary>
        [HttpPost]
        public QueryOneResponseDTO<BranchAreaDTO> QueryBranchAreasById([FromBody] JObject data)
        {
            QueryOneResponseDTO<BranchAreaDTO> result = new QueryOneResponseDTO<BranchAreaDTO>();
            try
            {
                if (data == null)
                {
                    result.success = false;
                    result.message = string.Format(Message.ArgNull, "data");
                    return result;
                }
                if (data["id"] == null)
                {
                    result.success = false;
                    result.message = string.Format(Message.ArgNull, "id");
                    return result;
                }
                var id = data["id"].ToObject<string>();
                // A whitespace-only area code is rejected as blank before the service is called.
                if (string.IsNullOrEmpty(id.Trim()))
                {
                    result.success = false;
                    result.message = string.Format("请输入区域编码！", id);
                    return result;
                }
                // IsAreaLogin and CurrentAreaNo are passed ahead of the id.
                var list = ComAS.QueryBranchAreasById(IsAreaLogin, CurrentAreaNo, id);
                if (list != null && list.Count > 0)
                {
                    if (list.Count > 1)
                    {
                        result.data = null;
                        result.count = list.Count;
                    }
                    else
                    {
                        result.data = list[0];
                        result.count = list.Count;
                    }
                }
                else
                {
                    result.data = null;
                    result.count = 0;
                    result.message = string.Format("区域【{0}】不存在！", id);
                }
                return result;
            }
            catch (Exception ex)
            {
                result.success = false;
                result.message = ex.Message;
                return result;
            }
        }

    }
}
