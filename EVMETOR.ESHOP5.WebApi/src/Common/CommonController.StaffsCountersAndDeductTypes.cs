/*
 * Serves HTTP POST lookups over several kinds of reference records: delivery staff, card types,
 * combo-box lists, coupon bags, gift goods, counters, payment ways and deduct types, plus phone
 * pictures. Each action reads a Newtonsoft JObject body, checks the keys it needs, calls an
 * application service (mostly ComAS, sometimes a freshly created AppService) and wraps the result.
 * The by-id actions fill a QueryOneResponseDTO and put a record in data only when exactly one row
 * matches. The grid actions fill a GridResponseDTO from rows, page, query and loadAll; loadAll
 * clears paging and makes total the returned list count. Failures come back as success=false with
 * a message instead of an exception, and the current branch, area and operator come from inherited
 * controller properties.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Http; 
using Newtonsoft.Json.Linq;
using Evmetor.Payments;
using EVMETOR.ESHOP5.Application.Bas;
using EVMETOR.ESHOP5.Application.Bas.ClothProperty;
using EVMETOR.ESHOP5.Application.Common;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.Vip;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.WebApi.Common

{
    /// <summary>
    /// 通用控制器
    /// </summary>
    public partial class CommonController : BaseController
    {
        #region 送奶员

        /// <summary>
        /// 根据人员编码获取送奶员信息
        /// </summary>
        /// <param name="data">{id:送奶员编码,operType:状态(在用=1,停用=0,全部=2)}</param>
        /// <returns>送奶员信息队列</returns>
        [HttpPost]
        public QueryOneResponseDTO<DeliveryStaffDTO> QueryDeliveryStaffById([FromBody]JObject data)
        {
            // The response is created before the try so the catch can fill and return this same
            // object when validation or the service call throws.
            QueryOneResponseDTO<DeliveryStaffDTO> res = new QueryOneResponseDTO<DeliveryStaffDTO>();
            try
            {
                // Input checks run in order (body, then key, then blank value), and each failure
                // returns at once with success=false and a message.
                if (data == null)
                {
                    res.success = false;
                    res.message = string.Format(EVMETOR.ESHOP5.Common.Message.ArgNull, "data");
                    return res;
                }
                if (data["id"] == null)
                {
                    res.success = false;
                    res.message = string.Format(EVMETOR.ESHOP5.Common.Message.ArgNull, "id");
                    return res;
                }
              
                // ToObject<string> converts whatever JSON value was sent, so a numeric id such as
                // 1001 becomes the string "1001" before the blank check.
                string _id = data["id"].ToObject<string>();
                // Trim makes an id made only of spaces count as blank; the untrimmed value is what
                // goes on to the service.
                if (string.IsNullOrEmpty(_id.Trim()))
                {
                    res.success = false;
                    res.message = string.Format("请输入人员编码！", _id);
                    return res;
                }

                if (data["operType"] != null)
                {
                    string _opertype = data["operType"].ToObject<string>();//当前操作送奶员状态
                }
              
                #region 获取送奶员信息

                // The second argument is fixed to true and the branch is the caller's current
                // branch, so the lookup is limited to that branch.
                List<DeliveryStaffDTO> ls = ComAS.QueryDeliveryStaffById(_id, true, CurrentBranchNo);
                // Three outcomes: one row goes into data; several rows leave data null and report
                // the row count; no row leaves data null with count 0 and a not-found message. A
                // client must read count to tell "ambiguous" from "missing".
                if (ls != null && ls.Count > 0)
                {
                    if (ls.Count > 1)//只返回1行数据，如前端需要，可以放开
                    {
                        res.data = null;
                        res.count = ls.Count;
                    }
                    else
                    {
                        res.data = ls[0];
                        res.count = ls.Count;
                    }
                }
                else
                {
                    res.data = null;
                    res.count = 0;
                    res.message = string.Format("送奶员【{0}】不存在或已被停用！", _id);
                }
                #endregion
                // In the not-found case success is not set here, so it keeps whatever value the
                // response object was built with.
                return res;
            }
            catch (Exception ex)
            {
                // Any exception, including a failed JSON conversion, ends up here, and only its
                // message reaches the client.
                res.success = false;
                res.message = ex.Message;
                return res;
            }
        }

        /// <summary>
        /// 模糊查询获取送奶员信息
        /// </summary>
        /// <param name="data">{rows:数据行,page:页码,query:查询条件,operType:状态(在用=1,停用=0,全部=2),loadAll:数据不分页}</param>
        /// <returns>送奶员信息队列</returns>
        [HttpPost]
        public GridResponseDTO<DeliveryStaffDTO> QueryDeliveryStaffs([FromBody]JObject data)
        {
            // Grid variant: rows and page are both required, even when loadAll later discards
            // them.
            GridResponseDTO<DeliveryStaffDTO> res = new GridResponseDTO<DeliveryStaffDTO>();
            try
            {
                if (data == null)
                {
                    res.success = false;
                    res.message = string.Format(EVMETOR.ESHOP5.Common.Message.ArgNull, "data");
                    return res;
                }
                // The rows and page keys are checked for presence only; their values are converted
                // below and may be JSON null, giving a null int?.
                if (data["rows"] == null)
                {
                    res.success = false;
                    res.message = string.Format(EVMETOR.ESHOP5.Common.Message.ArgNull, "rows");
                    return res;
                }
                if (data["page"] == null)
                {
                    res.success = false;
                    res.message = string.Format(EVMETOR.ESHOP5.Common.Message.ArgNull, "page");
                    return res;
                }

                // Nullable ints let loadAll pass null for both values, which the service receives
                // as "no paging".
                int? rows = data["rows"].ToObject<int?>();
                int? page = data["page"].ToObject<int?>();
                // A missing loadAll means false; a value that cannot convert to bool throws and is
                // reported through the catch.
                bool loadAll = data["loadAll"] == null ? false : data["loadAll"].ToObject<bool>();
                if (loadAll)
                {
                    rows = null;//查询全部数据
                    page = null;//查询全部数据
                }
                // A missing query becomes an empty string, so the service always gets a non-null
                // key.
                string queryKey = data["query"] == null ? "" : data["query"].ToObject<string>();
                if (data["operType"] != null)
                {
                    string _opertype = data["operType"].ToObject<string>();//当前操作送奶员状态
                }
                if (data["status"] != null)
                {
                    string _status = data["status"].ToObject<string>();//当前操作送奶员状态
                }
                // The branch is taken from the current session, not from the request body.
                string _branchNo = CurrentBranchNo;
                int total = 0;
              
                #region  获取送奶员信息列表
                List<DeliveryStaffDTO> ls = new List<DeliveryStaffDTO>();
                // The service returns one page and the overall match count through total; for
                // example rows=20, page=2 over 45 matches gives up to 20 rows and total 45.
                ls = ComAS.QueryDeliveryStaffs(queryKey, true, page, rows, _branchNo, out total);
                // With loadAll the whole set comes back in one list, so its count is the total;
                // e.g. 45 rows gives total 45.
                if (loadAll)
                {
                    total = ls.Count;//查询全部数据
                }
                // The null check comes after ls.Count has already been read in the loadAll branch,
                // so only the AddRange step depends on it.
                if (ls != null && ls.Count > 0)
                {
                    res.rows.AddRange(ls);
                }
                // total is copied to the response on every successful path, whether or not rows
                // were found.
                res.total = total;
                #endregion

                return res;
            }
            catch (Exception ex)
            {
                res.success = false;
                res.message = ex.Message;
                return res;
            }
        }


        #endregion


        #region 卡类型
        /// <summary>
        /// 获取卡类型
        /// </summary>
        /// <param name="data">FromBody</param>
        /// <returns>GridResponseDTO<CardTypeDTO></returns>
        [HttpPost]
        public GridResponseDTO<CardTypeDTO> QueryCardTypes([FromBody]JObject data)
        {
            // Card types: rows and page are optional here, unlike the other grid actions.
            GridResponseDTO<CardTypeDTO> res = new GridResponseDTO<CardTypeDTO>();
            try
            {
                if (data == null)
                {
                    res.success = false;
                    res.message = string.Format(EVMETOR.ESHOP5.Common.Message.ArgNull, "data");
                    return res;
                }
                // ToString on the token gives "2" for both a JSON number 2 and a string "2", so
                // either form takes this early return, which skips the service call and hands back
                // the response object as constructed.
                if (data["page"] != null && data["page"].ToString() == "2")
                {
                    // 第2页不返回数据
                    return res;
                }
                // A missing rows or page becomes null, which the service receives the same way as
                // a loadAll request.
                int? rows = data["rows"] == null ? null : data["rows"].ToObject<int?>();
                int? page = data["page"] == null ? null : data["page"].ToObject<int?>();
                bool loadAll = data["loadAll"] == null ? false : data["loadAll"].ToObject<bool>();
                if (loadAll)
                {
                    rows = null;//查询全部数据
                    page = null;//查询全部数据
                }
                string queryKey = data["query"] == null ? "" : data["query"].ToObject<string>();
                // A missing clsNo becomes an empty string before it is passed to the service.
                string clsNo = data["clsNo"] == null ? "" : data["clsNo"].ToObject<string>();
                int total = 0;

                // A new CardTypeAppService is created on each call and also receives the
                // area-login flag and the current area and branch numbers, so the visible set
                // depends on how the caller is logged in.
                List<CardTypeDTO> ls = new CardTypeAppService().QueryCardTypes(clsNo, queryKey, IsAreaLogin, CurrentAreaNo, CurrentBranchNo, page, rows, out total);
                // The pid filter runs in memory on the rows already returned, after the service
                // has applied paging.
                if(data["pid"] != null) // 有parent的过滤
                {
                    string pid  = data["pid"].ToObject<string>();
                    // Both sides are trimmed before comparing, so a stored pid of "01 " matches a
                    // request pid of "01".
                    ls = ls.Where(t => t.pid.Trim() == pid.Trim()).ToList();
                }
                // With loadAll the count is taken after the pid filter, so it counts only the rows
                // that passed it.
                if (loadAll)
                {
                    total = ls.Count;//查询全部数据
                }
                if (ls != null && ls.Count > 0)
                {
                    res.rows.AddRange(ls);
                }
                return res;
            }
            catch (Exception ex)
            {
                res.success = false;
                res.message = ex.Message;
                return res;
            }
        }
        #endregion

        #region 获取ComBox数据
        /// <summary>
        /// 获取ComBox数据
        /// </summary>
        /// <param name="data">{dataType:类型(年份)}</param>
        /// <returns>队列<ComboxModel></returns>
        [HttpPost]
        public QueryOneResponseDTO<List<ComboxModel>> GetComboxList([FromBody]JObject data)
        {

            // Combo-box data: the list starts empty, so an absent or unrecognised dataType returns
            // an empty list in data rather than null.
            QueryOneResponseDTO<List<ComboxModel>> res = new QueryOneResponseDTO<List<ComboxModel>>();
            List<ComboxModel> _dblist = new List<ComboxModel>();
            // This action has no try/catch, so exceptions from the indexer or the services are not
            // turned into a response message.
            if (data["dataType"] != null)
            {
                // dataType is trimmed and compared with enum member names, case-sensitive; e.g.
                // "year" matches EComboxType.year but "Year" falls through to the empty list.
                string _dataType = data["dataType"].ToString().Trim();
                if (_dataType == EComboxType.year.ToString())//季节
                {
                    // The season list service is called with true.
                    _dblist = new ClothSeasonAppService().GetSeasonComboxList(true);
                }
                else if (_dataType == EComboxType.countername.ToString())//柜组名称
                {
                    // sltid is optional and becomes an empty string when absent; ToString is used
                    // rather than ToObject, so a numeric value is passed on as its text.
                    string _sltid = data["sltid"] == null ? "" : data["sltid"].ToString();
                    // The counter list is requested with false, while the big-class list below
                    // uses true for the same position.
                    _dblist = new RmCounterInfoAppService().GetRmCounterComboxList(_sltid, false);
                }
                else if (_dataType == EComboxType.itembigcls.ToString())//大类
                {
                    string _sltid = data["sltid"] == null ? "" : data["sltid"].ToString();
                    _dblist = new RmCounterInfoAppService().GetItemBigClsComboxList(_sltid, true);
                }
            }
            // success and message are not touched here, so the response carries only the list.
            res.data = _dblist;
            return res;

        }

        #endregion


        #region 券包
        /// <summary>
        /// 根据券包编码获取券包信息
        /// </summary>
        /// <param name="data">{id:券包编码}</param>
        /// <returns>券包信息队列</returns>
        [HttpPost]
        public QueryOneResponseDTO<CertBagDTO> QueryCertBagById([FromBody]JObject data)
        {
            // Same single-record pattern as the delivery-staff lookup, but the service takes only
            // the id, with no branch or status.
            QueryOneResponseDTO<CertBagDTO> res = new QueryOneResponseDTO<CertBagDTO>();
            try
            {
                if (data == null)
                {
                    res.success = false;
                    res.message = string.Format(EVMETOR.ESHOP5.Common.Message.ArgNull, "data");
                    return res;
                }
                if (data["id"] == null)
                {
                    res.success = false;
                    res.message = string.Format(EVMETOR.ESHOP5.Common.Message.ArgNull, "id");
                    return res;
                }
                string _id = data["id"].ToObject<string>();
                // A blank or whitespace-only id is rejected before any lookup.
                if (string.IsNullOrEmpty(_id.Trim()))
                {
                    res.success = false;
                    res.message = string.Format("请输入券包编号！", _id);
                    return res;
                }
                #region 获取券包信息
                // Only the id reaches the service, so the result is not narrowed to the current
                // branch.
                List<CertBagDTO> ls = ComAS.QueryCertBagById(_id);
                if (ls != null && ls.Count > 0)
                {
                    // When the code matches several bags, data stays null and count tells the
                    // client how many matched.
                    if (ls.Count > 1)//只返回1行数据，如前端需要，可以放开
                    {
                        res.data = null;
                        res.count = ls.Count;
                    }
                    else
                    {
                        res.data = ls[0];
                        res.count = ls.Count;
                    }
                }
                else
                {
                    res.data = null;
                    res.count = 0;
                    // The not-found text is built from the id as received from the client.
                    res.message = string.Format("券包【{0}】不存在！", _id);
                }
                #endregion
                return res;
            }
            catch (Exception ex)
            {
                res.success = false;
                res.message = ex.Message;
                return res;
            }
        }

        /// <summary>
        /// 获取券包队列
        /// </summary>
        /// <param name="data">GridRequestDTO<CertBagDTO></param>
        /// <returns>GridResponseDTO<CertBagDTO></returns>
        [HttpPost]
        public GridResponseDTO<CertBagDTO> QueryCertBags([FromBody]JObject data)
        {
            // total is declared outside the try but is copied into the response only on the
            // success path.
            GridResponseDTO<CertBagDTO> res = new GridResponseDTO<CertBagDTO>();
            int total = 0;
            try
            {
                if (data == null)
                {
                    res.success = false;
                    res.message = string.Format(EVMETOR.ESHOP5.Common.Message.ArgNull, "data");
                    return res;
                }
                if (data["rows"] == null)
                {
                    res.success = false;
                    res.message = string.Format(EVMETOR.ESHOP5.Common.Message.ArgNull, "rows");
                    return res;
                }
                if (data["page"] == null)
                {
                    res.success = false;
                    res.message = string.Format(EVMETOR.ESHOP5.Common.Message.ArgNull, "page");
                    return res;
                }

                // The values are nullable so that loadAll can clear both to null, which the
                // service takes as no paging.
                int? rows = data["rows"].ToObject<int?>();
                int? page = data["page"].ToObject<int?>();
                bool loadAll = data["loadAll"] == null ? false : data["loadAll"].ToObject<bool>();
                if (loadAll)
                {
                    rows = null;//查询全部数据
                    page = null;//查询全部数据
                }
                string queryKey = data["query"] == null ? "" : data["query"].ToObject<string>();
                // The service returns the requested page and reports the overall match count
                // through total.
                List<CertBagDTO> ls = ComAS.QueryCertBags(queryKey, page, rows, out total);
                // With loadAll the list holds every match, so its own count replaces the count
                // from the service.
                if (loadAll)
                {
                    total = ls.Count;//查询全部数据
                }
                if (ls != null && ls.Count > 0)
                {
                    res.rows.AddRange(ls);
                }
                res.total = total;
                return res;
            }
            catch (Exception ex)
            {
                res.success = false;
                res.message = ex.Message;
                return res;
            }
        }
        #endregion

        #region 赠品档案

        /// <summary>
        /// 获取赠品档案
        /// </summary>
        /// <param name="data">赠品档案集合</param>
        /// <returns>赠品档案集合</returns>
        [HttpPost]
        public GridResponseDTO<GiftGoodsDTO> QueryGiftGoods([FromBody]JObject data)
        {

            // Gift goods follow the same grid flow as the coupon bags: required rows and page,
            // optional query and loadAll.
            GridResponseDTO<GiftGoodsDTO> res = new GridResponseDTO<GiftGoodsDTO>();
            int total = 0;
            try
            {
                if (data == null)
                {
                    res.success = false;
                    res.message = string.Format(EVMETOR.ESHOP5.Common.Message.ArgNull, "data");
                    return res;
                }
                if (data["rows"] == null)
                {
                    res.success = false;
                    res.message = string.Format(EVMETOR.ESHOP5.Common.Message.ArgNull, "rows");
                    return res;
                }
                if (data["page"] == null)
                {
                    res.success = false;
                    res.message = string.Format(EVMETOR.ESHOP5.Common.Message.ArgNull, "page");
                    return res;
                }

                int? rows = data["rows"].ToObject<int?>();
                int? page = data["page"].ToObject<int?>();
                bool loadAll = data["loadAll"] == null ? false : data["loadAll"].ToObject<bool>();
                if (loadAll)
                {
                    rows = null;//查询全部数据
                    page = null;//查询全部数据
                }
                string queryKey = data["query"] == null ? "" : data["query"].ToObject<string>();
                // Paging values go to the service unchanged unless loadAll has cleared them to
                // null.
                List<GiftGoodsDTO> ls = ComAS.QueryGiftGoods(queryKey, page, rows, out total);
                if (loadAll)
                {
                    total = ls.Count;//查询全部数据
                }
                if (ls != null && ls.Count > 0)
                {
                    res.rows.AddRange(ls);
                }
                res.total = total;
                return res;
            }
            catch (Exception ex)
            {
                res.success = false;
                res.message = ex.Message;
                return res;
            }
        }

        #endregion

        #region 柜组档案

        /// <summary>
        /// 获取柜组档案
        /// </summary>
        /// <param name="data">{id:柜组编码,status:状态}</param>
        /// <returns>柜组档案集合</returns>
        [HttpPost]
        public QueryOneResponseDTO<RmCounterInfoDTO> QueryRmCounterById([FromBody]JObject data)
        {
            // Counter lookup by code within the current branch, with an optional status filter.
            QueryOneResponseDTO<RmCounterInfoDTO> res = new QueryOneResponseDTO<RmCounterInfoDTO>();
            try
            {
                if (data == null)
                {
                    res.success = false;
                    res.message = string.Format(EVMETOR.ESHOP5.Common.Message.ArgNull, "data");
                    return res;
                }
                if (data["id"] == null)
                {
                    res.success = false;
                    res.message = string.Format(EVMETOR.ESHOP5.Common.Message.ArgNull, "id");
                    return res;
                }
                string _id = data["id"].ToObject<string>();
                // The id is trimmed only for the blank check; the untrimmed value is sent to the
                // service.
                if (string.IsNullOrEmpty(_id.Trim()))
                {
                    res.success = false;
                    res.message = string.Format("请输入柜组编码！", _id);
                    return res;
                }
                // The current branch trade type is read into trade_type, but no later line in this
                // method reads that variable.
                var trade_type = this.CurrentBranchTradeType;
                // A missing status becomes an empty string before it is passed on.
                string status = data["status"] == null ? "" : data["status"].ToObject<string>();

                #region 获取柜组信息
                List<RmCounterInfoDTO> ls = new List<RmCounterInfoDTO>();

                // The current operator id is passed along with branch and status, so results can
                // differ between operators of the same branch.
                ls = ComAS.QueryRmCounterInfoById(_id, CurrentBranchNo, status, CurrentOperId);

                #endregion
                if (ls != null && ls.Count > 0)
                {
                    // More than one matching counter leaves data null and reports the count, as in
                    // the other by-id actions.
                    if (ls.Count > 1)//只返回1行数据，如前端需要，可以放开
                    {
                        res.data = null;
                        res.count = ls.Count;
                    }
                    else
                    {
                        res.data = ls[0];
                        res.count = ls.Count;
                    }
                }
                else
                {
                    res.data = null;
                    res.count = 0;
                    // This not-found message is set together with a null data and a count of 0.
                    res.message = string.Format("柜组【{0}】不存在！", _id);
                }
                return res;
            }
            catch (Exception ex)
            {
                res.success = false;
                res.message = ex.Message;
                return res;
            }
        }

        /// <summary>
        /// 模糊查询柜组队列
        /// </summary>
        /// <param name="data">{rows:数据行,page:页码,query:查询条件,operType:状态(在用=1,停用=0,全部=2),loadAll:数据不分页}</param>
        /// <returns>柜组档案集合</returns>
        [HttpPost]
        public GridResponseDTO<RmCounterInfoDTO> QueryRmCounters([FromBody]JObject data)
        {
            // Counter grid: rows and page are required and loadAll clears them, but neither value
            // is passed to the service call below.
            GridResponseDTO<RmCounterInfoDTO> res = new GridResponseDTO<RmCounterInfoDTO>();
            try
            {
                if (data == null)
                {
                    res.success = false;
                    res.message = string.Format(EVMETOR.ESHOP5.Common.Message.ArgNull, "data");
                    return res;
                }
                if (data["rows"] == null)
                {
                    res.success = false;
                    res.message = string.Format(EVMETOR.ESHOP5.Common.Message.ArgNull, "rows");
                    return res;
                }
                if (data["page"] == null)
                {
                    res.success = false;
                    res.message = string.Format(EVMETOR.ESHOP5.Common.Message.ArgNull, "page");
                    return res;
                }

                int? rows = data["rows"].ToObject<int?>();
                int? page = data["page"].ToObject<int?>();
                bool loadAll = data["loadAll"] == null ? false : data["loadAll"].ToObject<bool>();
                if (loadAll)
                {
                    rows = null;//查询全部数据
                    page = null;//查询全部数据
                }
                // Missing status or query each become empty strings.
                string status = data["status"] == null ? "" : data["status"].ToObject<string>();
                string queryKey = data["query"] == null ? "" : data["query"].ToObject<string>();
                int total = 0;

                #region  获取柜组信息列表
                List<RmCounterInfoDTO> ls = new List<RmCounterInfoDTO>();
                // The service receives branch, status, operator and query key only, so the full
                // matching list comes back in one call.
                ls = ComAS.QueryRmCounters(CurrentBranchNo, status, CurrentOperId, queryKey);
                // Rows are ordered by counter_id in memory; e.g. "003","001","002" come back as
                // "001","002","003" under string ordering.
                ls = ls.OrderBy(t => t.counter_id).ToList();
                // total takes the list count only when loadAll is set; otherwise it keeps its
                // initial 0.
                if (loadAll)
                {
                    total = ls.Count;//查询全部数据
                }
                if (ls != null && ls.Count > 0)
                {
                    res.rows.AddRange(ls);
                }
                res.total = total;
                #endregion
                return res;
            }
            catch (Exception ex)
            {
                res.success = false;
                res.message = ex.Message;
                return res;
            }
        }
        #endregion

        #region 付款方式
        /// <summary>
        /// 根据付款方式编码获取付款方式信息
        /// </summary>
        /// <param name="data">{type:类型编码(即payflag 0:付款方式，1:转账方式)，id:付款方式编码}</param>
        /// <returns>付款方式信息队列</returns>
        [HttpPost]
        public QueryOneResponseDTO<PayWayDTO> QueryPayInfoByPayway([FromBody]JObject data)
        {
            // Payment-way lookup: accepts either key spelling for both the code and the type flag.
            QueryOneResponseDTO<PayWayDTO> res = new QueryOneResponseDTO<PayWayDTO>();
            try
            {
                if (data == null)
                {
                    res.success = false;
                    res.message = string.Format(EVMETOR.ESHOP5.Common.Message.ArgNull, "data");
                    return res;
                }
                // "id" is preferred and "payway" is the fallback; if neither key is present, the
                // fallback indexer yields null and the call throws, which the catch reports.
                string _id = data["id"] == null ? data["payway"].ToObject<string>() : data["id"].ToObject<string>();
                // "payflag" is preferred and "payFlag" the fallback; according to the summary, 0
                // means a payment way and 1 a transfer way.
                string _type = data["payflag"] == null ? data["payFlag"].ToObject<string>() : data["payflag"].ToObject<string>();

                // The code is checked for blank only after both values have been read, so a
                // missing type key fails first, through the catch.
                if (string.IsNullOrEmpty(_id.Trim()))
                {
                    res.success = false;
                    res.message = string.Format("请输账务代码类型编码！", _id);
                    return res;
                }
                #region 获取账务代码信息
                // This instance is replaced by the out parameter of the service call.
                PayWayDTO ls = new PayWayDTO();
                // info is passed by ref to the service and is not read afterwards in this method.
                string info = string.Empty;
                // The service reports its result through out and ref parameters, not a return
                // value.
                ComAS.QueryPayWayByIdWithType(_id, _type, out ls, ref info);

                // A record counts as found only when pay_way is non-empty, so an empty DTO handed
                // back by the service is treated as not found.
                if (ls != null && !string.IsNullOrEmpty(ls.pay_way))
                {
                    res.data = ls;
                    // count is fixed at 1 because this lookup yields at most one DTO.
                    res.count = 1;
                }
                else
                {
                    res.data = null;
                    res.count = 0;
                    res.message = string.Format("付款方式【{0}】不存在！", _id);
                }
                #endregion
                return res;
            }
            catch (Exception ex)
            {
                res.success = false;
                res.message = ex.Message;
                return res;
            }
        }

        /// <summary>
        /// 模糊查询付款方式队列
        /// </summary>
        /// <param name="data">{rows:数据行,page:页码,query:查询条件,type:类型编码,loadAll:数据不分页}</param>
        /// <returns>付款方式队列</returns>
        [HttpPost]
        public GridResponseDTO<PayWayDTO> QueryPayInfos([FromBody]JObject data)
        {
            // Payment-way grid: rows and page must be present, though the service call below takes
            // neither.
            GridResponseDTO<PayWayDTO> res = new GridResponseDTO<PayWayDTO>();
            try
            {
                if (data == null)
                {
                    res.success = false;
                    res.message = string.Format(EVMETOR.ESHOP5.Common.Message.ArgNull, "data");
                    return res;
                }
                if (data["rows"] == null)
                {
                    res.success = false;
                    res.message = string.Format(EVMETOR.ESHOP5.Common.Message.ArgNull, "rows");
                    return res;
                }
                if (data["page"] == null)
                {
                    res.success = false;
                    res.message = string.Format(EVMETOR.ESHOP5.Common.Message.ArgNull, "page");
                    return res;
                }

                int? rows = data["rows"].ToObject<int?>();
                int? page = data["page"].ToObject<int?>();
                // loadAll still decides whether total is filled from the list count.
                bool loadAll = data["loadAll"] == null ? false : data["loadAll"].ToObject<bool>();
                if (loadAll)
                {
                    rows = null;//查询全部数据
                    page = null;//查询全部数据
                }
                // payflag is read without a null check; if the key is missing this throws and the
                // catch returns success=false.
                var _type = data["payflag"].ToObject<string>();

                int total = 0;

                #region 获取账务代码信息
                List<PayWayDTO> ls = new List<PayWayDTO>();
                // The service is called with an empty first argument and the type only, so the
                // query, rows and page values are not passed.
                ls = ComAS.QueryPayWayWithTypePay("", _type);
                // Without loadAll, total stays 0 even when rows are returned.
                if (loadAll)
                {
                    total = ls.Count;//查询全部数据
                }
                if (ls != null && ls.Count > 0)
                {
                    res.rows.AddRange(ls);
                }
                res.total = total;
                #endregion
                return res;
            }
            catch (Exception ex)
            {
                res.success = false;
                res.message = ex.Message;
                return res;
            }
        }
        #endregion

        #region 计算方法

        /// <summary>
        /// 计算方法
        /// </summary>
        /// <param name="data">计算方法队列</param>
        /// <returns>计算方法队列</returns>
        [HttpPost]
        public GridResponseDTO<DeductTypeDTO> QueryDeductTypes([FromBody]JObject data)
        {
            // Deduct types: the same grid flow, with an extra tradeVersions filter passed to the
            // service.
            GridResponseDTO<DeductTypeDTO> res = new GridResponseDTO<DeductTypeDTO>();
            try
            {
                if (data == null)
                {
                    res.success = false;
                    res.message = string.Format(EVMETOR.ESHOP5.Common.Message.ArgNull, "data");
                    return res;
                }
                if (data["rows"] == null)
                {
                    res.success = false;
                    res.message = string.Format(EVMETOR.ESHOP5.Common.Message.ArgNull, "rows");
                    return res;
                }
                if (data["page"] == null)
                {
                    res.success = false;
                    res.message = string.Format(EVMETOR.ESHOP5.Common.Message.ArgNull, "page");
                    return res;
                }

                int? rows = data["rows"].ToObject<int?>();
                int? page = data["page"].ToObject<int?>();
                bool loadAll = data["loadAll"] == null ? false : data["loadAll"].ToObject<bool>();
                if (loadAll)
                {
                    rows = null;//查询全部数据
                    page = null;//查询全部数据
                }
                string queryKey = data["query"] == null ? "" : data["query"].ToObject<string>();
                // A missing tradeVersions defaults to "1"; the value is passed to the service as a
                // plain string.
                string tradeVersions = data["tradeVersions"] == null ? "1" : data["tradeVersions"].ToObject<string>();// 提成类型集合
                int total = 0;
                #region 获取提成类型
                List<DeductTypeDTO> ls = new List<DeductTypeDTO>();
                // Paging is passed to the service, which reports the overall match count through
                // total.
                ls = ComAS.QueryDeductTypes(queryKey, tradeVersions, page, rows, out total);
                if (loadAll)
                {
                    total = ls.Count;//查询全部数据
                }
                if (ls != null && ls.Count > 0)
                {
                    res.rows.AddRange(ls);
                }
                res.total = total;
                #endregion
                return res;
            }
            catch (Exception ex)
            {
                res.success = false;
                res.message = ex.Message;
                return res;
            }
        }

        /// <summary>
        /// 根据编码获取计算方法信息
        /// </summary>
        /// <param name="data">{id:计算方法编码}</param>
        /// <returns>计算方法信息</returns>
        [HttpPost]
        public QueryOneResponseDTO<DeductTypeDTO> QueryDeductTypesById([FromBody]JObject data)
        {
            // Single-record deduct-type lookup; tradeVersions defaults to "1", as in the list
            // action.
            QueryOneResponseDTO<DeductTypeDTO> res = new QueryOneResponseDTO<DeductTypeDTO>();
            try
            {
                if (data == null)
                {
                    res.success = false;
                    res.message = string.Format(EVMETOR.ESHOP5.Common.Message.ArgNull, "data");
                    return res;
                }
                if (data["id"] == null)
                {
                    res.success = false;
                    res.message = string.Format(EVMETOR.ESHOP5.Common.Message.ArgNull, "id");
                    return res;
                }
                string _id = data["id"].ToObject<string>();
                // tradeVersions is read before the blank-id check, so a value that cannot convert
                // fails here first.
                string tradeVersions = data["tradeVersions"] == null ? "1" : data["tradeVersions"].ToObject<string>();// 提成类型集合
                if (string.IsNullOrEmpty(_id.Trim()))
                {
                    res.success = false;
                    res.message = string.Format("请输入提成类型编码！", _id);
                    return res;
                }

                #region 获取计算方法信息
                // The lookup uses both id and tradeVersions, so the same code can match under one
                // version and not under another.
                List<DeductTypeDTO> ls = ComAS.QueryDeductTypesById(_id, tradeVersions);
                if (ls != null && ls.Count > 0)
                {
                    // Several matching rows leave data null with the count set, so the client must
                    // choose the right tradeVersions.
                    if (ls.Count > 1)//多行时不返回数据
                    {
                        res.data = null;
                        res.count = ls.Count;
                    }
                    else
                    {
                        res.data = ls[0];
                        res.count = ls.Count;
                    }
                }
                else
                {
                    res.data = null;
                    res.count = 0;
                    res.message = string.Format("提成类型编码【{0}】不存在或已被停用！", _id);
                }
                #endregion
                return res;
            }
            catch (Exception ex)
            {
                res.success = false;
                res.message = ex.Message;
                return res;
            }
        }
        #endregion
        /// <summary>
        /// 获取图片
        /// </summary>
        [HttpPost]
        public List<PhonePicture> QueryPhonePicture([FromBody]JObject data)
        {
            // Phone pictures: returns a bare list instead of a response wrapper.
            var ls = new List<PhonePicture>();
            try
            {
                // The body goes through CreateQueryParamDic, and that result is the only input the
                // service receives.
                var ts = CreateQueryParamDic(data);
                // filterColForGrid is created here and no later line of this method reads it.
                Dictionary<string, object> filterColForGrid = new Dictionary<string, object>();
                // typeNo is read into a local only; it reaches the service only if the dictionary
                // built above already holds it.
                if (data["typeNo"] != null)
                {
                    var typeNo = data["typeNo"].ToString();
                }
                // The service result is appended to the list created at the start of the method.
                var td = ComAS.QueryPhonePicture(ts);
                ls.AddRange(td);
            }
            catch (Exception ex)
            {
                // On any exception this action returns null rather than an empty list, so callers
                // must handle a null result.
                return null;
            }
            return ls;
        }
    }
}
