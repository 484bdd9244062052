/*
 * Builds the paged query over lottery-draw activities in t_wx_lottery_draw_info and refreshes that
 * table from a remote store service. GetSqlString and GetParams use identical key-and-non-blank
 * tests, so each WHERE placeholder gets exactly one matching parameter. CASE expressions turn the
 * typeflag, onlineoroffline and useflag codes into display labels. DownloadLotteryDraw posts the
 * configured shop id, rewrites escaped /Date(n)/ literals into plain date text, deletes the stored
 * activity, and then deserializes the reply. It saves the returned activity together with its
 * product rows.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Vip.Contract;
using EVMETOR.ESHOP5.Domain.Vip.Implement;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// Report service for lottery-draw activities. Besides the base report hooks, it adds a
    /// download that replaces the stored activity with the one returned by the remote store.
    /// </summary>
    public class RptLotteryDrawQueryAppService : BaseReportAppService<RptLotteryDrawQueryDTO>
    {
        private IVipSettingService _sysVipSet = null;

        public RptLotteryDrawQueryAppService()
        {
            _sysVipSet = new VipSettingService();
        }

        /// <summary>
        /// Builds the query text without sorting or paging; sorting comes from GetDefaultSort. Only
        /// placeholders are written here and their values come from GetParams, so any condition
        /// added here needs the same key test there, or the query will reference an undeclared
        /// parameter.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {

            StringBuilder sbSelect = new StringBuilder();
            sbSelect.Append(@"SELECT flow_id,Id,
                        case typeflag when 1 then '订单满金额' when 2 then '指定商品' else '' end as strTypeFlag,
                        fullmoney,starttime,endtime,num,
                        case onlineoroffline when 0 then '全部场景' when 1 then '线下消费' when 2 then '线上消费' else '' end as strOnlineOrOffline,
                        award_id,
                        case convert(bit,useflag) when 1 then '上架' when 0 then '下架' else '' end as strUseFlag,
                        num2,num3,num4,num5,num6,fullmoney2,fullmoney3,fullmoney4,fullmoney5,fullmoney6,
                        award_id2,award_id3,award_id4,award_id5,award_id6,shopid,award_name 
                    FROM t_wx_lottery_draw_info");
            StringBuilder sbWhere = new StringBuilder();
            // Both ends of the date range filter on starttime, so an activity is found by when it
            // starts, not by whether it overlaps the range.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND starttime >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND starttime <= @endDate ");
            }

            // plan_name is matched against award_name and branch_no against shopid. Both are
            // contains searches, because GetParams wraps the text in % on each side.
            if (conditions.ContainsKey("plan_name") && !string.IsNullOrEmpty(conditions["plan_name"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND award_name LIKE @plan_name");
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND shopid LIKE @branch_no");
            }

            // The fixed 1=1 lets every fragment start with AND, so none, one or all of the
            // conditions combine without special cases.
            return sbSelect + " where 1=1  " + sbWhere;
        }
        protected override string GetSumSqlString()
        {
            return string.Empty;
        }

        /// <summary>
        /// Produces values for the placeholders GetSqlString adds, using the same tests. time is
        /// the reference moment that caps an end date of today or later.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> resultList = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? beginDate = conditions["beginDate"].ToObject<DateTime?>();
                // If beginDate is non-blank text that converts to null, the lower bound falls back
                // to the fixed early value built here.
                DateTime beginDateTime = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDate != null)
                {
                    beginDateTime = beginDate.Value;
                }
                resultList.Add(new SqlParameter("@beginDate", beginDateTime));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? endDate = conditions["endDate"].ToObject<DateTime?>();
                DateTime endDateTime = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate != null)
                {
                    // An end date of today or later is replaced by time when one is passed, so the
                    // bound is that moment. Otherwise the date is stretched to 23:59:59 of that
                    // day, so a midnight-only value still covers the whole day's starttime values.
                    if (DateTime.Compare(endDate.Value, DateTime.Now.Date) >= 0 && time != null)
                    {
                        endDateTime = time.Value;
                    }
                    else
                    {
                        endDateTime = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }

                resultList.Add(new SqlParameter("@endDate", endDateTime));
            }

            if (conditions.ContainsKey("plan_name") && !string.IsNullOrEmpty(conditions["plan_name"].ToObject<string>().Trim()))
            {
                // Wrapping in % makes a contains match: "abc" becomes "%abc%" and matches any
                // award_name holding abc anywhere.
                resultList.Add(new SqlParameter("@plan_name", "%" + conditions["plan_name"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                resultList.Add(new SqlParameter("@branch_no", "%" + conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }

            return resultList;
        }

        /// <summary>
        /// Default order: highest flow_id first.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "  flow_id desc ";
        }

        /// <summary>
        /// Returns false with message set when wx_shopid is empty or any step throws. Otherwise it
        /// returns true, setting message to a notice when the reply carries no activity id.
        /// </summary>
        public bool DownloadLotteryDraw(ref string message)
        {
            string requestUrl = string.Empty;
            string yhqOperation = "getawardorderinfo";
            // A configured wsd_url is used as the base and must end with a slash, because the path
            // is appended directly. Without it, member_code_test chooses between the two built-in
            // hosts.
            string wsd_url = _sysSetSrv.GetSystemValByVarId("wsd_url");
            if (string.IsNullOrEmpty(wsd_url))
            {
                bool isTestMember = "true".Equals(_sysSetSrv.GetSystemValByVarId("member_code_test", "false"));

                if (isTestMember)
                {
                    requestUrl = string.Format("http://store.vendor.example/OperAtion/C?operation={0}", yhqOperation);
                }
                else
                {
                    requestUrl = string.Format("http://shop.vendor.example/OperAtion/C?operation={0}", yhqOperation);
                }
            }
            else
            {
                requestUrl = string.Format("{0}OperAtion/C?operation={1}", wsd_url, yhqOperation);
            }

            // Without wx_shopid no request is made, and the stored activity is left unchanged.
            string shopId = _sysSetSrv.GetSystemValByVarId("wx_shopid");
            if (!string.IsNullOrEmpty(shopId))
            {
                try
                {
                    string postParm = "shopid=" + shopId;
                    WebClient client = new WebClient();
                    client.Headers["Content-Type"] = "application/x-www-form-urlencoded";
                    client.Encoding = Encoding.UTF8;
                    // The body is sent as the form field shopid=<value> without URL encoding, so
                    // the shop id must not contain & or = characters.
                    string jsonText = client.UploadString(requestUrl, "POST", postParm);

                    // Matches a JSON-escaped \/Date(n)\/ literal holding only digits, with no sign
                    // or offset. Each match is replaced by local yyyy-MM-dd HH:mm:ss text that
                    // JsonConvert can read into the DateTime? fields. Replace changes every
                    // identical occurrence at once, so a repeated literal is already gone by its
                    // later match.
                    string pattern2 = "\\\\/Date\\((?<date>\\d+)\\)\\\\/";// JavaScript 时间格式 
                    Regex regex2 = new Regex(pattern2);
                    MatchCollection matches = regex2.Matches(jsonText);
                    foreach (Match match in matches)
                    {
                        if (match.Success)
                        {
                            string rawStr = match.Groups["date"].Value;
                            rawStr = ConvertStringToDateTime(rawStr).ToString("yyyy-MM-dd HH:mm:ss");
                            jsonText = jsonText.Replace(match.Value, rawStr);
                        }
                    }

                    // The deletion is saved before the reply is parsed. A reply that fails to
                    // deserialize, or has no id, therefore still leaves the table without the old
                    // activity.
                    DeleteLotteryDraw();
                    RptLotteryDrawQueryDTO lotteryDraw = JsonConvert.DeserializeObject<RptLotteryDrawQueryDTO>(jsonText);
                    if (lotteryDraw != null)
                    {
                        // A null id is treated as an empty reply: nothing is saved, and the call
                        // still succeeds.
                        if (lotteryDraw.id == null)
                        {
                            message = "没有可更新的抽奖活动";
                            return true;
                        }
                        SaveLotteryDraw(lotteryDraw);
                    }

                    return true;
                }
                catch (Exception ex)
                {
                    message = ex.Message;
                    return false;
                }
            }
            else
            {
                message = "未开通微商店";
                return false;
            }
        }

        /// <summary>
        /// Removes and commits the first t_wx_lottery_draw_info row, if there is one.
        /// </summary>
        private void DeleteLotteryDraw()
        {
            t_wx_lottery_draw_info lotteryDraw = Repository.t_wx_lottery_draw_info.FirstOrDefault();
            if (lotteryDraw != null)
            {
                Repository.Remove(lotteryDraw);
                Repository.Save();
            }
        }

        /// <summary>
        /// Converts a count of milliseconds since the Unix epoch to a DateTime. The epoch start is
        /// passed through TimeZone.CurrentTimeZone.ToLocalTime, so the result carries the local
        /// offset.
        /// </summary>
        private DateTime ConvertStringToDateTime(string timeStamp)
        {
            DateTime dtStart = TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1));
            // Appending four zeros multiplies by 10,000, which turns milliseconds into
            // 100-nanosecond ticks. For example, "1500" becomes 15000000 ticks, which is 1.5
            // seconds after the epoch start.
            long lTime = long.Parse(timeStamp + "0000");
            TimeSpan toNow = new TimeSpan(lTime);
            return dtStart.Add(toNow);
        }

        /// <summary>
        /// Adds the activity and its product rows, then commits them with one Save. Product rows
        /// are created only when the list is non-empty.
        /// </summary>
        private void SaveLotteryDraw(RptLotteryDrawQueryDTO dto)
        {
            t_wx_lottery_draw_info lotteryDrawEntity = CreateLotteryDrawEntity(dto);
            Repository.Add(lotteryDrawEntity);

            if (dto.lstProductDataDetail != null && dto.lstProductDataDetail.Count > 0)
            {
                List<t_wx_relevance_info> productDataList = new List<t_wx_relevance_info>();
                foreach (RptLotteryDrawProductDataDTO dtoDetail in dto.lstProductDataDetail)
                {
                    t_wx_relevance_info productDataEntity = CreateLotteryDrawDetailEntity(dtoDetail);
                    productDataList.Add(productDataEntity);
                }
                Repository.Add(productDataList);
            }
            Repository.Save();
        }

        #region private methods
        /// <summary>
        /// Maps the DTO to the entity. Null numeric fields become 0, null start and end times
        /// become today's date, and the fullmoney and award_id values are copied as they are.
        /// </summary>
        private t_wx_lottery_draw_info CreateLotteryDrawEntity(RptLotteryDrawQueryDTO dto)
        {
            t_wx_lottery_draw_info lotteryDrawEntity = new t_wx_lottery_draw_info();
            lotteryDrawEntity.id = dto.id.HasValue ? dto.id.GetValueOrDefault() : 0;
            lotteryDrawEntity.shopid = dto.shopid;
            lotteryDrawEntity.award_name = dto.award_name;
            lotteryDrawEntity.typeflag = dto.typeflag.HasValue ? dto.typeflag.GetValueOrDefault() : 0;
            lotteryDrawEntity.fullmoney = dto.fullmoney;
            lotteryDrawEntity.starttime = dto.starttime.HasValue ? dto.starttime.GetValueOrDefault() : DateTime.Today;
            lotteryDrawEntity.endtime = dto.endtime.HasValue ? dto.endtime.GetValueOrDefault() : DateTime.Today;
            lotteryDrawEntity.num = dto.num.HasValue ? dto.num.GetValueOrDefault() : 0;
            lotteryDrawEntity.onlineoroffline = dto.onlineoroffline.HasValue ? dto.onlineoroffline.GetValueOrDefault() : 0;
            lotteryDrawEntity.award_id = dto.award_id;
            // useflag is stored as text: true gives "1", while false or null give "0".
            // GetSqlString converts it back to bit to pick its label.
            lotteryDrawEntity.useflag = (dto.useflag == true ? "1" : "0");
            lotteryDrawEntity.num2 = dto.num2.HasValue ? dto.num2.GetValueOrDefault() : 0;
            lotteryDrawEntity.num3 = dto.num3.HasValue ? dto.num3.GetValueOrDefault() : 0;
            lotteryDrawEntity.num4 = dto.num4.HasValue ? dto.num4.GetValueOrDefault() : 0;
            lotteryDrawEntity.num5 = dto.num5.HasValue ? dto.num5.GetValueOrDefault() : 0;
            lotteryDrawEntity.num6 = dto.num6.HasValue ? dto.num6.GetValueOrDefault() : 0;
            lotteryDrawEntity.fullmoney2 = dto.fullmoney2;
            lotteryDrawEntity.fullmoney3 = dto.fullmoney3;
            lotteryDrawEntity.fullmoney4 = dto.fullmoney4;
            lotteryDrawEntity.fullmoney5 = dto.fullmoney5;
            lotteryDrawEntity.fullmoney6 = dto.fullmoney6;
            lotteryDrawEntity.award_id2 = dto.award_id2;
            lotteryDrawEntity.award_id3 = dto.award_id3;
            lotteryDrawEntity.award_id4 = dto.award_id4;
            lotteryDrawEntity.award_id5 = dto.award_id5;
            lotteryDrawEntity.award_id6 = dto.award_id6;
            return lotteryDrawEntity;
        }

        /// <summary>
        /// Maps one product entry to a relevance row built from its shop, item and awardorder_id.
        /// </summary>
        private t_wx_relevance_info CreateLotteryDrawDetailEntity(RptLotteryDrawProductDataDTO dto)
        {
            t_wx_relevance_info lotteryDrawDetailEntity = new t_wx_relevance_info()
            {
                shopid = dto.shopid,
                item_no = dto.item_no,
                awardorder_id = dto.awardorder_id
            };
            return lotteryDrawDetailEntity;
        }
        #endregion
    }
}
