/*
 * Builds the online prize report from a remote shop API rather than a local query, and can mark a
 * prize as redeemed through the same API. Query reads filters from the conditions and the shop id
 * and API domain from system settings. It then posts a form-encoded request through Post, reads
 * the WeiXinApiResult envelope and then its data as a list of RptOnlineAwardDTO, filters that list
 * in memory, maps each entry to RptOnlinePrizeDTO and sorts it with HandleSortColumn. savePrize
 * follows the same Post and envelope path with the update action. CreateReportSum returns no
 * summary row.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Infrastructure;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// 线上奖品记录
    /// </summary>
    public class RptOnlinePrizeDTO : BaseReportDTO
    {
        /// <summary>
        /// 门店号
        /// </summary>
        public string branch_no { get; set; }
        /// <summary>
        /// 门店名称
        /// </summary>
        public string branch_name { get; set; }
        /// <summary>
        /// 顾客姓名
        /// </summary>
        public string user_name { get; set; }
        /// <summary>
        /// 顾客手机
        /// </summary>
        public string user_mobile { get; set; }
        /// <summary>
        /// 关联订单
        /// </summary>
        public string order_no { get; set; }
        /// <summary>
        /// 奖品类型：1.积分 2.抽奖券 3.自定义奖品
        /// </summary>
        public string prize_type { get; set; }
        /// <summary>
        /// 奖品名称
        /// </summary>
        public string prize_name { get; set; }
        /// <summary>
        /// 是否已兑换（0.否 1.是）
        /// </summary>
        public bool is_accept_prize { get; set; }

        /// <summary>
        /// Display text for is_accept_prize: "是" when true, "否" otherwise. HandleSortColumn sorts
        /// on this text when asked for is_accept_prize_str.
        /// </summary>
        public string is_accept_prize_str
        {
            get
            {
                return is_accept_prize ? "是" : "否";
            }
        }
        /// <summary>
        /// 奖品类型类型 1.积分 2.抽奖券 3.自定义奖品
        /// </summary>
        public string prize_type_str
        {
            // Only "2" and "3" are matched, so "1", null or any other code shows as points. For
            // example, "3" gives "自定义奖品" and "5" gives "积分".
            get
            {
                string name = string.Empty;
                switch (prize_type)
                {
                    case "2":
                        name = "抽奖券";
                        break;
                    case "3":
                        name = "自定义奖品";
                        break;
                    default:
                        name = "积分";
                        break;
                }
                return name;
            }
        }
        /// <summary>
        /// 获得时间
        /// </summary>
        public DateTime? prize_date { get; set; }
        /// <summary>
        /// 兑换时间
        /// </summary>
        public DateTime? accept_prize_date { get; set; }
        /// <summary>
        /// 微信id
        /// </summary>
        public string open_id { get; set; }
        /// <summary>
        /// 商家编号
        /// </summary>
        public string shop_id { get; set; }

        /// <summary>
        /// Filled by Query from the API's win_award_prize. HandleSortColumn has no case for it, so
        /// sorting by it falls back to user_name.
        /// </summary>
        public string win_award_prize { get; set; }
    }


    /// <summary>
    /// Rows come from the remote award API, and settings are read through _sysSetSrv from the base
    /// report service.
    /// </summary>
    public class RptOnlinePrizeAppService : BaseReportAppService<RptOnlinePrizeDTO>
    {
        /// <summary>
        /// These action paths are joined to the configured domain with plain string formatting,
        /// with no separator added or removed.
        /// </summary>
        private string apiSearchAction = "/OperAtion/C?operation=GetAwardWinUser";
        private string apiPrizeAction = "/OperAtion/C?operation=UpdateAwardWinUserState";

        #region Api结果集对象
        /// <summary>
        /// Api结果集对象
        /// </summary>
        public class WeiXinApiResult
        {
            /// <summary>
            /// 返回错误码（0000才是正常的，其他的是异常的）
            /// </summary>
            public string errorCode { get; set; }
            /// <summary>
            /// 返回错误信息（没有异常的请忽略）
            /// </summary>
            public string errorMessage { get; set; }
            /// <summary>
            /// 返回绑定数据（没有异常判断的时候才有，错误时会为null）
            /// </summary>
            public object data { get; set; }
        }
        #endregion

        #region 线上奖品领取列表
        /// <summary>
        /// 线上奖品领取列表
        /// </summary>
        public class RptOnlineAwardDTO
        {
            /// <summary>
            /// 商家编号
            /// </summary>
            public string shopid { get; set; }
            /// <summary>
            /// 活动奖品id
            /// </summary>
            public string awardinfoid { get; set; }
            /// <summary>
            /// 发送中奖短信批次ID
            /// </summary>
            public string awardbatchid { get; set; }
            /// <summary>
            /// 订单号
            /// </summary>
            public string orderno { get; set; }
            /// <summary>
            /// 微信ID
            /// </summary>
            public string openid { get; set; }
            /// <summary>
            /// 中奖奖品类型(2：抽奖次数，3：自定义文本)
            /// </summary>
            public string win_award_type { get; set; }
            /// <summary>
            /// 中奖奖项类型：0.一等奖，1.二等奖，2.三等奖，3.未中奖，4.余额
            /// </summary>
            public string win_award_name { get; set; }
            /// <summary>
            /// 抽中奖品
            /// </summary>
            public string win_award_prize { get; set; }
            /// <summary>
            /// 奖品详细
            /// </summary>
            public string win_prize_detail { get; set; }
            /// <summary>
            /// 中奖人
            /// </summary>
            public string user_name { get; set; }
            /// <summary>
            /// 中奖人电话
            /// </summary>
            public string user_mobile { get; set; }
            /// <summary>
            /// 口令（领奖用口令）
            /// </summary>
            public string lucky_number { get; set; }
            /// <summary>
            /// 是否领取
            /// </summary>
            public bool is_expiry { get; set; }
            /// <summary>
            /// 过期时间
            /// </summary>
            public string expiry_date { get; set; }
            /// <summary>
            /// 创建时间
            /// </summary>
            public string create_date { get; set; }
            /// <summary>
            /// 交易类型：01积分，02 储值，03礼券，04抽奖次数，05奖品
            /// </summary>
            public string dealtype { get; set; }
            /// <summary>
            /// 发送电话
            /// </summary>
            public string phone { get; set; }
            /// <summary>
            /// 名字
            /// </summary>
            public string name { get; set; }
            /// <summary>
            /// 发送门店
            /// </summary>
            public string branchno { get; set; }
            /// <summary>
            /// 奖品地址
            /// </summary>
            public string address { get; set; }
        }

        #endregion

        #region 通过Api管理领奖操作
        /// <summary>
        ///  接口post统一调用方法
        /// </summary>
        /// <param name="url">接口url</param>
        /// <param name="data">接口参数</param>
        /// <returns></returns>
        public static string Post(string url, Dictionary<string, object> data)
        {
            // Declared outside the try so the finally block can close whatever was opened before a
            // failure.
            HttpWebRequest httpWebRequest = null;
            HttpWebResponse httpWebResponse = null;
            Stream streamOut = null;
            Stream streamIn = null;
            try
            {
                // The body is the form string from CreatePostParam, encoded as UTF-8.
                // ContentLength must be the byte count rather than the character count, because
                // non-ASCII characters take several bytes.
                byte[] postBytes = Encoding.UTF8.GetBytes(CreatePostParam(data));
                httpWebRequest = (HttpWebRequest)WebRequest.Create(url);
                httpWebRequest.Method = "POST";
                httpWebRequest.ContentLength = postBytes.Length;
                httpWebRequest.ContentType = "application/x-www-form-urlencoded";

                // The body is written and its stream closed before GetResponse, which is the call
                // that sends the request and waits for the reply.
                streamOut = httpWebRequest.GetRequestStream();
                streamOut.Write(postBytes, 0, postBytes.Length);
                streamOut.Close();

                // The timeout is in milliseconds, so GetResponse waits at most 5 seconds.
                httpWebRequest.Timeout = 5000;
                httpWebRequest.Headers.Set("Pragma", "no-cache");
                // GetResponse throws for transport errors and non-success HTTP statuses; such
                // errors end in the catch below.
                httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse();
                streamIn = httpWebResponse.GetResponseStream();
                // The whole body is returned as raw text, and each caller deserializes the JSON
                // envelope itself.
                using (StreamReader streamReader = new StreamReader(streamIn, Encoding.UTF8))
                {
                    string strResult = streamReader.ReadToEnd();
                    return strResult;
                }
            }
            catch
            {
                // Any failure, such as an invalid or relative URL, a timeout, an error status or a
                // read error, becomes an empty string. Both callers treat that as no result.
                return string.Empty;
            }
            finally
            {
                // The finally block also runs after the returns above, so the streams and the
                // response are closed on both success and failure.
                if (streamIn != null)
                {
                    streamIn.Close();
                }
                if (streamOut != null)
                {
                    streamOut.Close();
                }
                if (httpWebResponse != null)
                {
                    httpWebResponse.Close();
                }
            }
        }
        /// <summary>
        /// 传入参数转换
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        private static string CreatePostParam(Dictionary<string, object> data)
        {
            // A null or empty dictionary gives an empty body, and the POST is still sent.
            if (data == null || data.Count <= 0)
            {
                return string.Empty;
            }
            List<string> paramList = new List<string>();
            foreach (var item in data)
            {
                // Each entry becomes key=value, and the pairs are joined with "&". Values are
                // written exactly as ToString returns them. For example, orderno "A1" and shopid
                // "S" give "orderno=A1&shopid=S".
                paramList.Add(string.Format("{0}={1}", item.Key, item.Value.ToString()));
            }
            return string.Join("&", paramList);
        }
        #endregion

        #region 标记奖品已兑换
        /// <summary>
        /// 标记奖品已兑换
        /// </summary>
        /// <param name="shop_id">商家编号</param>
        /// <param name="order_no">订单编号</param>
        /// <returns></returns>
        public bool savePrize(string shop_id, string order_no)
        {
            // Both ids are required, and blank input returns false without any request.
            if (string.IsNullOrWhiteSpace(shop_id) || string.IsNullOrWhiteSpace(order_no))
            {
                return false;
            }
            //构造数据
            Dictionary<string, object> dicParameter = new Dictionary<string, object>();
            // Only the order number is trimmed; shop_id is sent as given.
            dicParameter.Add("orderno", order_no.Trim());
            dicParameter.Add("shopid", shop_id);
            dicParameter.Add("cashState", "1");//1为兑换已领取
            //请求url
            string apiDomain = _sysSetSrv.GetSystemValByVarId("evmetor_shop_api_domain", "");
            string strResult = Post(string.Format("{0}{1}", apiDomain, apiPrizeAction), dicParameter);
            if (string.IsNullOrWhiteSpace(strResult))
            {
                return false;
            }
            // Only the error code decides the result: "0000" is success, any other code is
            // failure, and data is ignored.
            WeiXinApiResult result = JsonConvert.DeserializeObject<WeiXinApiResult>(strResult);
            if (result.errorCode != "0000")
            {
                return false;
            }
            return true;
        }
        #endregion

        public override List<RptOnlinePrizeDTO> Query(int? beginPosition, int? endPosition, string sort, bool asc, Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo, DateTime? time)
        {
            List<RptOnlinePrizeDTO> outputList = new List<RptOnlinePrizeDTO>();
            string shopid = string.Empty;
            string apiDomain = string.Empty;
            string mobile = string.Empty;
            string startTime = string.Empty;
            string endTime = string.Empty;
            // These defaults apply when a bound is missing, blank or not a date. No start means 30
            // days before now, and no end means now.
            DateTime bbegintime = DateTime.Now.AddDays(-30);
            DateTime bendtime = DateTime.Now;
            // A null or empty condition set returns an empty list before any settings lookup or
            // request.
            if (conditions == null || conditions.Count <= 0)
            {
                return outputList;
            }
            // Missing keys become empty strings, and an empty mobile is still sent to the API as a
            // parameter.
            mobile = conditions.ContainsKey("mobile") ? conditions["mobile"].ToString().Trim() : string.Empty;
            startTime = conditions.ContainsKey("startTime") ? conditions["startTime"].ToString().Trim() : string.Empty;
            endTime = conditions.ContainsKey("endTime") ? conditions["endTime"].ToString().Trim() : string.Empty;
            if (!string.IsNullOrWhiteSpace(startTime))
            {
                DateTime? startdt = SIConverter.TryDateTime(startTime);
                bbegintime = startdt ?? bbegintime;
            }
            if (!string.IsNullOrWhiteSpace(endTime))
            {
                DateTime? enddt = SIConverter.TryDateTime(endTime);
                bendtime = enddt ?? bendtime;
            }
            // Equal bounds are widened by one day. For example, start and end both given as the
            // same midnight become a window that covers that whole day. The two defaults come from
            // separate DateTime.Now reads, so they are not expected to match.
            if (bbegintime == bendtime)
            {
                bendtime = bendtime.AddDays(1);
            }
            // Shop id and domain come from system settings, not from the caller. If either is
            // missing, the method returns an empty list with no request.
            shopid = _sysSetSrv.GetSystemValByVarId("wx_shopid", "");
            apiDomain = _sysSetSrv.GetSystemValByVarId("evmetor_shop_api_domain", "");
            if (string.IsNullOrWhiteSpace(shopid) || string.IsNullOrWhiteSpace(apiDomain))
            {
                return outputList;
            }
            //构造数据
            Dictionary<string, object> dicParameter = new Dictionary<string, object>();
            dicParameter.Add("mobile", mobile);
            // Bounds are sent as local-time strings in the "yyyy-MM-dd HH:mm:ss" format.
            dicParameter.Add("startTime", bbegintime.ToString("yyyy-MM-dd HH:mm:ss"));
            dicParameter.Add("endTime", bendtime.ToString("yyyy-MM-dd HH:mm:ss"));
            dicParameter.Add("shopid", shopid);
            string strResult = Post(string.Format("{0}{1}", apiDomain, apiSearchAction), dicParameter);
            if (string.IsNullOrWhiteSpace(strResult))
            {
                return outputList;
            }
            // Because data is typed as object, Json.NET fills it with a JToken. Its ToString gives
            // the JSON text that is parsed again below into the award list.
            WeiXinApiResult result = JsonConvert.DeserializeObject<WeiXinApiResult>(strResult);
            // Rows are built only when the code is "0000" and data has content. Otherwise
            // execution falls through and an empty list is returned after the sort step.
            if (result.data != null && result.errorCode == "0000" && result.data != null && !string.IsNullOrWhiteSpace(result.data.ToString()))
            {
                List<RptOnlineAwardDTO> dataList = JsonConvert.DeserializeObject<List<RptOnlineAwardDTO>>(result.data.ToString());
                if (dataList != null && dataList.Count > 0)
                {
                    // These filters run in memory on the list the API returned. Name filters use
                    // string.Contains, which is an ordinal, case-sensitive substring match.
                    if (conditions.ContainsKey("user_name") && !string.IsNullOrEmpty(conditions["user_name"].ToObject<string>().Trim()))
                    {
                        string user_name = conditions["user_name"].ToObject<string>().Trim();
                        dataList = dataList.Where(a => a.user_name.Contains(user_name)).ToList();
                    }
                    if (conditions.ContainsKey("winaward_name") && !string.IsNullOrEmpty(conditions["winaward_name"].ToObject<string>().Trim()))
                    {
                        string winaward_name = conditions["winaward_name"].ToObject<string>().Trim();
                        // The winaward_name condition is matched against win_award_name, which the
                        // mapping below stores as prize_name.
                        dataList = dataList.Where(a => a.win_award_name.Contains(winaward_name)).ToList();
                    }
                    if (conditions.ContainsKey("is_expiry") && !string.IsNullOrEmpty(conditions["is_expiry"].ToObject<string>().Trim()))
                    {
                        // The condition is first checked as non-empty text and then converted to a
                        // bool, which keeps only entries whose is_expiry equals that value.
                        bool is_expiry = conditions["is_expiry"].ToObject<bool>();
                        dataList = dataList.Where(a => a.is_expiry == is_expiry).ToList();
                    }
                    // rn numbers rows from 1 in API order after filtering. Sorting happens later,
                    // so rn keeps the pre-sort position. For example, rows numbered 1, 2 and 3 may
                    // show as 3, 1, 2 after a descending name sort.
                    int rn = 1;
                    foreach (var item in dataList)
                    {
                        RptOnlinePrizeDTO dto = new RptOnlinePrizeDTO();
                        dto.win_award_prize = item.win_award_prize;
                        dto.user_mobile = item.user_mobile;
                        dto.user_name = item.user_name;
                        dto.order_no = item.orderno;
                        dto.prize_type = item.win_award_type;
                        dto.prize_name = item.win_award_name;
                        // The redeemed flag is taken from is_expiry, and the redeem time below
                        // from expiry_date.
                        dto.is_accept_prize = item.is_expiry;
                        // Blank date strings give null without calling the converter.
                        dto.accept_prize_date = string.IsNullOrWhiteSpace(item.expiry_date) ? default(DateTime?) : SIConverter.TryDateTime(item.expiry_date);
                        dto.prize_date = string.IsNullOrWhiteSpace(item.create_date) ? default(DateTime?) : SIConverter.TryDateTime(item.create_date);
                        dto.open_id = item.openid;
                        dto.shop_id = item.shopid;
                        dto.rn = rn;
                        outputList.Add(dto);
                        rn++;
                    }
                }
            }
            // The full filtered list is sorted and returned, and the method does no paging of its
            // own.
            HandleSortColumn(ref outputList, sort, asc);
            return outputList;
        }

        private void HandleSortColumn(ref List<RptOnlinePrizeDTO> RptOnlinePrizeList, string sort, bool asc)
        {
            // A null or empty sort key keeps the API order.
            if (string.IsNullOrEmpty(sort))
            {
                return;
            }
            // The key is trimmed before matching. Unmatched keys, such as branch_no or
            // win_award_prize, reach the default case and sort by user_name.
            switch (sort.Trim())
            {
                case "user_name":
                    #region 姓名排序
                    RptOnlinePrizeList = asc ? RptOnlinePrizeList.OrderBy(o => o.user_name).ToList() : RptOnlinePrizeList.OrderByDescending(o => o.user_name).ToList();
                    #endregion
                    break;
                case "order_no":
                    #region 订单编号排序
                    RptOnlinePrizeList = asc ? RptOnlinePrizeList.OrderBy(o => o.order_no).ToList() : RptOnlinePrizeList.OrderByDescending(o => o.order_no).ToList();
                    #endregion
                    break;
                case "prize_type_str":
                    #region 奖品类型排序
                    // This sorts by the display label rather than the raw prize_type code.
                    RptOnlinePrizeList = asc ? RptOnlinePrizeList.OrderBy(o => o.prize_type_str).ToList() : RptOnlinePrizeList.OrderByDescending(o => o.prize_type_str).ToList();
                    #endregion
                    break;
                case "prize_name":
                    #region 奖品名称排序
                    RptOnlinePrizeList = asc ? RptOnlinePrizeList.OrderBy(o => o.prize_name).ToList() : RptOnlinePrizeList.OrderByDescending(o => o.prize_name).ToList();
                    #endregion
                    break;
                case "is_accept_prize_str":
                    #region 是否领取排序
                    RptOnlinePrizeList = asc ? RptOnlinePrizeList.OrderBy(o => o.is_accept_prize_str).ToList() : RptOnlinePrizeList.OrderByDescending(o => o.is_accept_prize_str).ToList();
                    #endregion
                    break;
                case "prize_date":
                    #region 获得时间排序
                    // Nullable dates compare with null as the smallest value, so rows without a
                    // date come first in ascending order and last in descending order.
                    RptOnlinePrizeList = asc ? RptOnlinePrizeList.OrderBy(o => o.prize_date).ToList() : RptOnlinePrizeList.OrderByDescending(o => o.prize_date).ToList();
                    #endregion
                    break;
                case "accept_prize_date":
                    #region 兑换时间排序
                    RptOnlinePrizeList = asc ? RptOnlinePrizeList.OrderBy(o => o.accept_prize_date).ToList() : RptOnlinePrizeList.OrderByDescending(o => o.accept_prize_date).ToList();
                    #endregion
                    break;
                case "open_id":
                    #region 微信ID排序
                    RptOnlinePrizeList = asc ? RptOnlinePrizeList.OrderBy(o => o.open_id).ToList() : RptOnlinePrizeList.OrderByDescending(o => o.open_id).ToList();
                    #endregion
                    break;
                case "shop_id":
                    #region 商家编号排序
                    RptOnlinePrizeList = asc ? RptOnlinePrizeList.OrderBy(o => o.shop_id).ToList() : RptOnlinePrizeList.OrderByDescending(o => o.shop_id).ToList();
                    #endregion
                    break;
                default:
                    #region 姓名排序
                    RptOnlinePrizeList = asc ? RptOnlinePrizeList.OrderBy(o => o.user_name).ToList() : RptOnlinePrizeList.OrderByDescending(o => o.user_name).ToList();
                    #endregion
                    break;
            }
        }

        public override ReportSumDTO<RptOnlinePrizeDTO> CreateReportSum(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // This report has no totals: the summary carries only the current time and a null row.
            ReportSumDTO<RptOnlinePrizeDTO> result = new ReportSumDTO<RptOnlinePrizeDTO>
            {
                time = DateTime.Now,
                row = null
            };

            return result;
        }
    }
}
