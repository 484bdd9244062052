/*
 * Serves mobile-client POST actions that either fan out to other mobile controllers or pass
 * request values to the ComAS application service, adding the caller's operator and branch context
 * where the action uses it. MQueryUnApproveOrders builds one shared filter of unapproved orders
 * from the last 30 days and asks each requested document-type controller for its matches, keeping
 * only non-zero counts. MQueryCostTypes and GetZJM check their input, call ComAS, and report
 * failures inside the response object instead of throwing. GetItemInfo fills branch, operator and
 * area fields into the incoming JSON before passing it to ComAS.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application;
using EVMETOR.ESHOP5.Application.Common;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.WebApi.DCM;
using EVMETOR.ESHOP5.WebApi.Phone;
using EVMETOR.ESHOP5.WebApi.Phone.Base;
using EVMETOR.ESHOP5.WebApi.Phone.Dcm;
using EVMETOR.ESHOP5.WebApi.Phone.Rtm;
using EVMETOR.ESHOP5.WebApi.Phone.Wsm;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Net.Http;
using System.Web;
using System.Web.Http;

namespace EVMETOR.ESHOP5.WebApi.Common
{
    /// <summary>
    /// 公共控制器
    /// </summary>
    public partial class CommonController : BaseController
    {
        /// <summary>
        /// 查询待审核的单据数量
        /// </summary>
        [HttpPost]

        public ResultResponse<int> MQueryUnApproveOrders(
            [FromBody]JObject data)
        {
            // The integer payload is never set; results travel only as named counts attached under
            // each requested two-letter document code.
            ResultResponse<int> res = new ResultResponse<int>();

            try
            {
                if (data == null)
                {
                    return res.SetError(string.Format(Message.ArgNull, "data"));
                }

                // If the body has no transNoList key, the indexer yields null and ToObject throws;
                // the catch block below turns that into an error response.
                var transNoList = data["transNoList"].ToObject<List<string>>();

                // A present but empty list is not an error: the response goes back with nothing
                // attached and no ComAS calls are made.
                if (transNoList == null || transNoList.Count == 0)
                {
                    return res;
                }

                // This one filter object is built once and passed to every controller called
                // below, so all document types share the same approval flag and date window.
                JObject newArgs = new JObject();
                newArgs.Add("approved", "FALSE");
                // The window runs from exactly 30 days before the current local time up to now,
                // not from midnight.
                newArgs.Add("beginDate", DateTime.Now.AddDays(-30));
                newArgs.Add("endDate", DateTime.Now);
                // The config key defaults to "0" when unset, so by default the memo filter is
                // added and only orders carrying that memo are counted; setting it to "1" counts
                // all orders in the window.
                if (ConfigManager.GetDBConfig<string>("ydgj_MQueryOrders_GetAll", "0") != "1")
                {
                    newArgs.Add("memo", "移动端做单");
                }

                // Each block runs only when its code appears in transNoList; Contains means
                // repeated codes are queried once and unknown codes are ignored. A count is
                // attached only when the call succeeds and returns rows, so for example a PO query
                // returning 3 rows attaches PO=3, while a failed or empty query leaves PO out.
                if (transNoList.Contains("PO"))
                {
                    MPOController poController = new MPOController();
                    var poRes = poController.MQueryOrders(newArgs);
                    if (poRes.success && poRes.data.Count > 0)
                    {
                        res.Attach("PO", poRes.data.Count);
                    }
                }

                if (transNoList.Contains("PI"))
                {
                    MPIController pIController = new MPIController();
                    var piRes = pIController.MQueryOrders(newArgs);
                    if (piRes.success && piRes.data.Count > 0)
                    {
                        res.Attach("PI", piRes.data.Count);
                    }
                }

                if (transNoList.Contains("RO"))
                {
                    MROController rOController = new MROController();
                    var roRes = rOController.MQueryOrders(newArgs);
                    if (roRes.success && roRes.data.Count > 0)
                    {
                        res.Attach("RO", roRes.data.Count);
                    }
                }

                if (transNoList.Contains("DY"))
                {
                    MDYController dYController = new MDYController();
                    var dyRes = dYController.MQueryOrders(newArgs);
                    if (dyRes.success && dyRes.data.Count > 0)
                    {
                        res.Attach("DY", dyRes.data.Count);
                    }
                }

                if (transNoList.Contains("PX"))
                {
                    MPXController mPXController = new MPXController();
                    var mRes = mPXController.MQueryOrders(newArgs);
                    if (mRes.success && mRes.data.Count > 0)
                    {
                        res.Attach("PX", mRes.data.Count);
                    }
                }
                if (transNoList.Contains("SS"))
                {
                    MSSController mSSController = new MSSController();
                    var mRes = mSSController.MQueryOrders(newArgs);
                    if (mRes.success && mRes.data.Count > 0)
                    {
                        res.Attach("SS", mRes.data.Count);
                    }
                }
                if (transNoList.Contains("SO"))
                {
                    MSOController mSOController = new MSOController();
                    var mRes = mSOController.MQueryOrders(newArgs);
                    if (mRes.success && mRes.data.Count > 0)
                    {
                        res.Attach("SO", mRes.data.Count);

                    }
                }
                if (transNoList.Contains("RI"))
                {
                    MRIController mRIController = new MRIController();
                    var mRes = mRIController.MQueryOrders(newArgs);
                    if (mRes.success && mRes.data.Count > 0)
                    {
                        res.Attach("RI", mRes.data.Count);
                    }
                }
                if (transNoList.Contains("AO"))
                {
                    MAOController mAOController = new MAOController();
                    var mRes = mAOController.MQueryOrders(newArgs);
                    if (mRes.success && mRes.data.Count > 0)
                    {
                        res.Attach("AO", mRes.data.Count);
                    }
                }
                if (transNoList.Contains("DI"))
                {
                    MDIController mDIController = new MDIController();
                    var mRes = mDIController.MQueryOrders(newArgs);
                    if (mRes.success && mRes.data.Count > 0)
                    {
                        res.Attach("DI", mRes.data.Count);
                    }
                }
                if (transNoList.Contains("DO"))
                {
                    MDOController mDOController = new MDOController();
                    var mRes = mDOController.MQueryOrders(newArgs);
                    if (mRes.success && mRes.data.Count > 0)
                    {
                        res.Attach("DO", mRes.data.Count);
                    }
                }
                if (transNoList.Contains("OO"))
                {
                    MOOController oOController = new MOOController();
                    var oRes = oOController.MQueryOrders(newArgs);
                    if (oRes.success && oRes.data.Count > 0)
                    {
                        res.Attach("OO", oRes.data.Count);
                    }
                }

                if (transNoList.Contains("CR"))
                {
                    MCRController cRController = new MCRController();
                    var cRRes = cRController.MQueryOrders(newArgs);
                    if (cRRes.success && cRRes.data.Count > 0)
                    {
                        res.Attach("CR", cRRes.data.Count);
                    }
                }




                // Success is returned even if every sub-query failed; the client sees that only as
                // missing codes.
                return res;
            }
            catch (Exception ex)
            {
                // Any exception, including one from a sub-controller, discards counts attached so
                // far from the client's view by marking the whole response as an error.
                res.SetError(ex.Message);
                return res;
            }

        }

        /// <summary>
        /// 纸架码管理查询费用支出方式
        /// </summary>
        [HttpPost]
        public QueryListResponseDTO<MItemDTO> MQueryCostTypes(
            [FromBody]JObject data)
        {
            // The response list is filled by AddRange below, so it relies on the DTO constructor
            // creating data.
            QueryListResponseDTO<MItemDTO> res = new QueryListResponseDTO<MItemDTO>();

            try
            {
                if (data == null)
                {
                    res.success = false;
                    res.message = string.Format(Message.ArgNull, "data");
                    return res;
                }

                // name stays empty when no searchVal is sent, which later selects the generic
                // not-found message.
                string name = "";
                Dictionary<string, object> filter = new Dictionary<string, object>();

                if (data["searchVal"] != null)
                {
                    name = data["searchVal"].ToObject<string>();
                    filter.Add("searchVal", name);
                }
                // Unlike searchVal, topNum is read without a null check, so a body without it
                // throws and is reported through the catch block.
                var topNum = data["topNum"].ToObject<string>();
                filter.Add("topNum", topNum);

                // The service receives the filter together with the current operator and branch,
                // so results can differ per logged-in user.
                var list = ComAS.MQueryCostTypes(filter, CurrentOperId, CurrentBranchNo);
                if (list != null && list.Count > 0)
                {
                    // Rows are sorted by item_no ascending before being returned, whatever order
                    // the service produced.
                    list = list.OrderBy(t => t.item_no).ToList();
                    res.data.AddRange(list);
                }
                else
                {
                    // An empty result gives null data, not an empty list, while success is not
                    // changed here, so clients must handle null.
                    res.data = null;
                    if (name == "")
                    {
                        // This format string has no placeholder, so name is ignored and the text
                        // is fixed.
                        res.message = string.Format("不存在相应的编号！", name);
                    }
                    else
                    {
                        res.message = string.Format("编号【{0}】不存在！", name);
                    }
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
        /// 根据编号或者名称取拼音简写
        /// </summary>
        [HttpPost]
        public BaseResponseDTO GetZJM(
            [FromBody]JObject data)
        {
            // The pinyin abbreviation is returned in the message field rather than in a data
            // payload.
            BaseResponseDTO res = new BaseResponseDTO();

            try
            {
                if (data == null)
                {
                    res.success = false;
                    res.message = string.Format(Message.ArgNull, "data");
                    return res;
                }
                // A missing code key is an error, but a present empty or null value falls through
                // to the early return below.
                if (data["code"] == null)
                {
                    res.success = false;
                    res.message = string.Format(Message.ArgNull, "code");
                    return res;
                }


                var code = data["code"].ToObject<string>();

                if (string.IsNullOrEmpty(code))
                {
                    // An empty code returns the untouched response without calling ComAS, so
                    // message carries no abbreviation.
                    return res;
                }


                string name = ComAS.GetZJM(code);


                // Whatever ComAS returns, including null, becomes the message text.
                res.message = name;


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
        /// Returns an untyped object with no try block, so exceptions reach the Web API pipeline.
        /// It also changes the request JObject in place before handing it to ComAS.
        /// </summary>
        [HttpPost]
        public virtual object GetItemInfo([FromBody]JObject args)
        {
            // A missing item_no key makes the indexer return null and ToObject throw; only a
            // present blank or whitespace value gets the "invalid style number" reply.
            string item_no = args["item_no"].ToObject<string>();
            if (string.IsNullOrWhiteSpace(item_no))
                return new
                {
                    success = false,
                    message = "款号无效！"
                };
            string branch_no = args["branch_no"] == null ? null : args["branch_no"].ToObject<string>();
            // The flag records whether the branch was defaulted: "0" when the client supplied
            // branch_no, "1" when the current login branch is used instead.
            args["showGrantBranchStock"] = "0";
            if (string.IsNullOrEmpty(branch_no))
            {
                branch_no = CurrentBranchNo;
                args["showGrantBranchStock"] = "1";
            }

            // These writes overwrite any operId, areaNo or isArea the client sent, so the service
            // always sees the server-side session values.
            args["branch_no"] = branch_no;
            args["operId"] = CurrentOperId;
            args["areaNo"] = CurrentAreaNo;
            args["isArea"] = IsAreaLogin;

            // The service result is passed back unchanged.
            object result = ComAS.GetItemInfo(args);
            return result;
        }

    }
}
