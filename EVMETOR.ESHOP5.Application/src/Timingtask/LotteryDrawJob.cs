/*
 * Turns pending purchase records into lottery draw chances as a Quartz job. Execute checks a
 * system setting, then ProcLotteryDrawData loads the current activity, builds up to six ascending
 * amount tiers with AddCondition, prunes temp rows that cannot qualify, and takes the five oldest
 * remaining rows in the activity window. Each row is matched either by sale amount against the
 * tiers or by whether its sale flow holds a related item, and each match is posted encrypted
 * through UploadAwardNum. All steps share the repository and settings fields, and each handled row
 * is deleted and saved on its own.
 */
using Quartz;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Timingtask
{
    /// <summary>
    /// Quartz will not start this job while another run of the same job is still executing, so two
    /// runs never upload the same temp rows at once.
    /// </summary>
    [DisallowConcurrentExecution]
    public class LotteryDrawJob : IJob
    {
        /// <summary>
        /// Shared by every query and delete in this class; each Save call commits the removals made
        /// on it so far.
        /// </summary>
        private Infrastructure.Repositories.EvmetorRepository _repository;
        private ISysSettingService _sysSettingSrv;

        public LotteryDrawJob()
        {
            _repository = new Infrastructure.Repositories.EvmetorRepository();
            _sysSettingSrv = new SysSettingService();
        }

        /// <summary>
        /// Contains no await, so the work runs synchronously inside the returned task.
        /// </summary>
        public async System.Threading.Tasks.Task Execute(IJobExecutionContext context)
        {
            try
            {
                // Processing happens only when this setting check returns false.
                if (!_sysSettingSrv.ShowSysVarId("timely_wx_lottery"))
                {
                    ProcLotteryDrawData();
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and swallowed, so Quartz sees every run as successful.
                Logger.Debug(ex.ToString());
            }
        }
        /// <summary>
        /// 微信抽奖次数统计
        /// </summary>
        /// <returns></returns>
        public bool ProcLotteryDrawData()
        {
            // Stays false when no activity is current or an exception occurs; set to true at the
            // end even if no temp rows were found.
            bool rt = false;
            try
            {
                t_wx_lottery_draw_info info = GetCurrentLotteryDraw();
                if (info != null)
                {
                    //获取抽奖条件
                    List<DrawCondition> conditions = new List<DrawCondition>();
                    // Each of the six award slots becomes a tier only if its amount and count are
                    // both positive; null amounts and award ids become 0.
                    AddCondition(conditions, info.award_id ?? 0, info.fullmoney ?? 0, (int)info.num);
                    AddCondition(conditions, info.award_id2 ?? 0, info.fullmoney2 ?? 0, (int)info.num2);
                    AddCondition(conditions, info.award_id3 ?? 0, info.fullmoney3 ?? 0, (int)info.num3);
                    AddCondition(conditions, info.award_id4 ?? 0, info.fullmoney4 ?? 0, (int)info.num4);
                    AddCondition(conditions, info.award_id5 ?? 0, info.fullmoney5 ?? 0, (int)info.num5);
                    AddCondition(conditions, info.award_id6 ?? 0, info.fullmoney6 ?? 0, (int)info.num6);
                    //获取商品相关性
                    List<t_wx_relevance_info> refItems = null;
                    // Type 2 matches by related products; otherwise the amount tiers are used, and
                    // with no valid tier nothing is processed.
                    if (info.typeflag == 2)
                    {
                        refItems = GetRefItems(info);
                        // With no related items no row could win, so the run stops before touching
                        // the temp table.
                        if (refItems == null || refItems.Count == 0)
                        {
                            return false;
                        }
                        DeleteInvalidTempData(info, refItems);
                    }
                    else
                    {
                        if (conditions.Count == 0)
                        {
                            return false;
                        }
                        // conditions[0] has the smallest amount because AddCondition keeps the
                        // list sorted, so rows below it can never reach any tier.
                        DeleteInvalidTempData(info, conditions[0].Amount);
                    }

                    string wsd_url = _sysSettingSrv.GetSystemValByVarId("wsd_url", null);
                    bool isTestEnv = "true".Equals(_sysSettingSrv.GetSystemValByVarId("member_code_test", "false"));
                    string shopid = _sysSettingSrv.GetSystemValByVarId("wx_shopid", null);
                    // At most five rows are handled per run; the rest wait for later runs.
                    List<t_wx_lottery_draw_info_temp> tempData = GetTempDataList(info, 5);
                    foreach (var temp in tempData)
                    {
                        long awardId = -1;
                        int num = 0;
                        //消费总额满足条件
                        if (info.typeflag == 1)
                        {
                            // Walks the tiers from smallest to largest and keeps the last one
                            // reached. Example: tiers 100, 200, 500 and sale_amount 250 pass 100
                            // and 200, break at 500, and award the 200 tier.
                            for (int i = 0; i < conditions.Count; i++)
                            {
                                if (temp.sale_amount < conditions[i].Amount)
                                {
                                    break;
                                }
                                awardId = conditions[i].AwardId;
                                num = conditions[i].Num;
                            }
                        }
                        //消费商品满足条件
                        else
                        {
                            List<string> itemNos = GetSaleItems(temp.flow_no, temp.card_id);
                            foreach (var itemNo in itemNos)
                            {
                                // Any single related item in the sale is enough; the award is
                                // always the first slot's award and count.
                                if (refItems.FindAll(t => t.item_no == itemNo).Count > 0)
                                {
                                    awardId = info.award_id ?? 0;
                                    num = (int)info.num;
                                    break;
                                }
                            }
                        }

                        // Rows that matched nothing are left in the table.
                        if (awardId != -1)
                        {
                            string openId = GetOpenId(temp.card_id);
                            if (!string.IsNullOrEmpty(openId))
                            {
                                if (UploadAwardNum(wsd_url, isTestEnv, shopid, openId, info.id, awardId, num))
                                {
                                    DeleteTempData(temp);
                                }
                                else
                                {
                                    // A failed upload is logged to file, yet the row is still
                                    // deleted, so it is not tried again on a later run.
                                    FileOper.WriteLog(@"c:\LotteryDrawJob.txt", "未上传抽奖次数：" + temp.card_id + "," + temp.flow_no);
                                    DeleteTempData(temp);
                                }
                            }
                            else
                            {
                                // Members with no openid are dropped without an upload.
                                DeleteTempData(temp);
                            }
                        }
                    }

                    rt = true;
                }
            }
            catch (Exception ex)
            {
                rt = false;
                Logger.Debug(ex);
            }
            return rt;
        }

        /// <summary>
        /// 删除无效数据
        /// </summary>
        private void DeleteInvalidTempData(t_wx_lottery_draw_info info, decimal min)
        {
            // Removes every temp row in the activity window whose sale amount is below the lowest
            // tier.
            var tempList = (from t in _repository.t_wx_lottery_draw_info_temp
                            where t.oper_date >= info.starttime && t.oper_date <= info.endtime && t.sale_amount < min
                            select t).ToList();
            _repository.t_wx_lottery_draw_info_temp.RemoveRange(tempList);
            _repository.Save();
        }
        /// <summary>
        /// 删除无效数据
        /// </summary>
        private void DeleteInvalidTempData(t_wx_lottery_draw_info info, List<t_wx_relevance_info> refItems)
        {
            if (refItems == null || refItems.Count == 0)
            {
                return;
            }
            // Collects the flow numbers of window rows whose sale flow, joined on both flow_no and
            // card_id, contains at least one related item.
            List<string> itemNos = refItems.Select(x => x.item_no).ToList();
            var joinQuery = from t in _repository.t_wx_lottery_draw_info_temp
                            join s in _repository.t_rm_saleflow on new { t.flow_no, t.card_id } equals new { s.flow_no, s.card_id }
                            where t.oper_date >= info.starttime && t.oper_date <= info.endtime && itemNos.Contains(s.item_no)
                            select new { t, s };
            var flowNos = joinQuery.Select(h => h.t.flow_no).Distinct().ToList();

            // Every other temp row in the window is deleted; this second filter checks flow_no
            // only, not card_id.
            var tempList = _repository.t_wx_lottery_draw_info_temp.Where(
                t => t.oper_date >= info.starttime && t.oper_date <= info.endtime && !flowNos.Contains(t.flow_no)
                ).Distinct().ToList();
            _repository.t_wx_lottery_draw_info_temp.RemoveRange(tempList);
            _repository.Save();
        }

        /// <summary>
        /// 上传抽奖次数
        /// </summary>
        /// <returns></returns>
        private bool UploadAwardNum(string wsd_url, bool isTestEnv, string shopid, string openid, long id, long awardId, int num)
        {
            string url = string.Empty;
            string operation = "UpdateAwardVipNum";
            // The wsd_url setting is used as a prefix when set; otherwise a fixed test or live
            // host is picked by isTestEnv.
            if (!string.IsNullOrEmpty(wsd_url))
            {
                url = $"{wsd_url}OperAtion/T?operation={operation}";
            }
            else
            {
                if (isTestEnv)
                {
                    url = $"http://store.test-mall.example/OperAtion/T?operation={operation}";
                }
                else
                {

                    url = $"http://shop.mall.example/OperAtion/T?operation={operation}";
                }
            }

            try
            {
                using (WebClient wc = new WebClient())
                {
                    wc.Headers["Content-Type"] = "application/text";
                    wc.Encoding = Encoding.UTF8;
                    // Six newline-separated fields: shop id, an empty field, openid, activity id,
                    // award id and draw count, encrypted before sending.
                    string body = $"{shopid}\n{string.Empty}\n{openid}\n{id}\n{awardId}\n{num}";
                    body = EvmetorDES.TEncrypt(body);
                    string result = wc.UploadString(url, "POST", body);
                    // ErrorNo 0 means success; an empty response deserializes to null and the
                    // resulting exception is caught below as a failure.
                    DrawResult drawResult = Newtonsoft.Json.JsonConvert.DeserializeObject<DrawResult>(result);
                    if (drawResult.ErrorNo == 0)
                    {
                        return true;
                    }
                    else
                    {
                        Logger.Debug("上传抽奖次数失败：" + drawResult.ErrorInfo);
                        FileOper.WriteLog(@"c:\LotteryDrawJob.txt", "上传抽奖次数失败：" + drawResult.ErrorInfo);
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                FileOper.WriteLog(@"c:\LotteryDrawJob.txt", "上传抽奖次数失败：" + ex.Message);
                Logger.Debug("上传抽奖次数失败：" + ex.Message);
                return false;
            }
        }
        /// <summary>
        /// 获取会员openid
        /// </summary>
        /// <param name="cardId"></param>
        /// <returns></returns>
        private string GetOpenId(string cardId)
        {
            // Returns the openid of the first member row with this card, or null when no row
            // matches.
            string openid = (from t in _repository.t_rm_vip_info
                             where t.card_id == cardId
                             select t.openid).FirstOrDefault();
            return openid;
        }
        /// <summary>
        /// 获取消费商品
        /// </summary>
        /// <param name="cardId"></param>
        /// <returns></returns>
        private List<string> GetSaleItems(string flowNo, string cardId)
        {
            // Distinct item numbers bought in one sale flow by one card.
            List<string> itemNos = (from t in _repository.t_rm_saleflow
                                    where t.flow_no == flowNo && t.card_id == cardId
                                    select t.item_no).Distinct().ToList();
            return itemNos;
        }
        /// <summary>
        /// 获取当前抽奖设置
        /// </summary>
        /// <returns></returns>
        private t_wx_lottery_draw_info GetCurrentLotteryDraw()
        {
            // Picks the first active activity whose window contains the current time; with several
            // matches only that one is processed per run.
            t_wx_lottery_draw_info info = _repository.t_wx_lottery_draw_info.Where(t => t.starttime <= DateTime.Now && t.endtime >= DateTime.Now && t.useflag == "1" && (t.onlineoroffline == 0 || t.onlineoroffline == 1)).FirstOrDefault();
            return info;
        }
        /// <summary>
        /// 删除处理过的临时表数据
        /// </summary>
        /// <returns></returns>
        private void DeleteTempData(t_wx_lottery_draw_info_temp temp)
        {
            // Saved immediately, so each handled row is committed before the next upload.
            _repository.t_wx_lottery_draw_info_temp.Remove(temp);
            _repository.Save();
        }
        /// <summary>
        /// 获取商品相关性
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        private List<t_wx_relevance_info> GetRefItems(t_wx_lottery_draw_info info)
        {
            // Related items are those of the activity's shop whose awardorder_id equals the
            // activity id.
            List<t_wx_relevance_info> items = _repository.t_wx_relevance_info.Where(t => t.shopid == info.shopid && t.awardorder_id == info.id).ToList();
            return items;
        }
        /// <summary>
        /// 获取一批数据
        /// </summary>
        /// <param name="info">抽奖活动</param>
        /// <param name="pagesize"></param>
        /// <returns></returns>
        private List<t_wx_lottery_draw_info_temp> GetTempDataList(t_wx_lottery_draw_info info, int pagesize = 5)
        {
            // Oldest first by oper_date, limited to the activity window.
            List<t_wx_lottery_draw_info_temp> tempData = _repository.t_wx_lottery_draw_info_temp
                .Where(t => t.oper_date >= info.starttime && t.oper_date <= info.endtime)
                .OrderBy(t => t.oper_date)
                .Take(pagesize)
                .ToList();
            return tempData;
        }

        /// <summary>
        /// 添加抽奖条件
        /// </summary>
        /// <param name="target"></param>
        /// <param name="awardId"></param>
        /// <param name="amount"></param>
        /// <param name="n"></param>
        public void AddCondition(List<DrawCondition> target, long awardId, decimal amount, int n)
        {
            // Tiers with a non-positive amount or count are ignored.
            if (amount <= 0 || n <= 0)
            {
                return;
            }
            DrawCondition item = new DrawCondition();
            item.AwardId = awardId;
            item.Amount = amount;
            item.Num = n;

            int index = -1;
            // Inserts before the first tier with a larger amount, keeping the list ascending.
            // Example: [100, 300] plus 200 gives index 1 and [100, 200, 300]; adding another 100
            // lands after the existing 100.
            for (int i = 0; i < target.Count; i++)
            {
                if (item.Amount < target[i].Amount)
                {
                    index = i;
                    break;
                }
            }
            if (index > -1)
            {
                target.Insert(index, item);
            }
            else
            {
                target.Add(item);
            }
        }
    }
}
