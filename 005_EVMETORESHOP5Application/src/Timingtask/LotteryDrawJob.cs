using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Quartz;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Common;
using System.Xml.Linq;
using System.Net;
using System.Security.Cryptography;

namespace EVMETOR.ESHOP5.Application.Timingtask
{
    [DisallowConcurrentExecution]
    public partial class LotteryDrawJob : IJob
    {
        private EvmetorRepository _repository;

        private ISysSettingService _sysSettingSrv;
        public LotteryDrawJob()
        {
            this._repository = new EvmetorRepository();
            _sysSettingSrv = new SysSettingService();
        }

        public async System.Threading.Tasks.Task Execute(IJobExecutionContext context)
        {
            try
            {
                if (!_sysSettingSrv.ShowSysVarId("timely_wx_lottery"))
                {
                    this.ProcLotteryDrawData();
                }
            }
            catch (Exception ex)
            {
                Logger.Debug(ex.ToString());
            }
        }

        public bool ProcLotteryDrawData()
        {
            bool result = false;

            try
            {
                t_wx_lottery_draw_info info = GetCurrentLotteryDraw();
                if (info == null)
                    return result;

                List<DrawCondition> list = new List<DrawCondition>();
                AddCondition(list, info.award_id ?? 0, info.fullmoney ?? 0, (int)info.num);
                AddCondition(list, info.award_id2 ?? 0, info.fullmoney2 ?? 0, (int)info.num2);
                AddCondition(list, info.award_id3 ?? 0, info.fullmoney3 ?? 0, (int)info.num3);
                AddCondition(list, info.award_id4 ?? 0, info.fullmoney4 ?? 0, (int)info.num4);
                AddCondition(list, info.award_id5 ?? 0, info.fullmoney5 ?? 0, (int)info.num5);
                AddCondition(list, info.award_id6 ?? 0, info.fullmoney6 ?? 0, (int)info.num6);

                List<t_wx_relevance_info> refItems = null;
                if (info.typeflag == 2)
                {
                    refItems = GetRefItems(info);
                    if (refItems == null || refItems.Count == 0)
                        return false;
                    DeleteInvalidTempData(info, refItems);
                }
                else
                {
                    if (list.Count == 0)
                        return false;
                    DeleteInvalidTempData(info, list[0].Amount);
                }

                string wsd_url = _sysSettingSrv.GetSystemValByVarId("wsd_url");
                bool isTestEnv = "true".Equals(_sysSettingSrv.GetSystemValByVarId("member_code_test", "false"));
                string shopid = _sysSettingSrv.GetSystemValByVarId("wx_shopid");
                List<t_wx_lottery_draw_info_temp> lst = GetTempDataList(info);
                foreach (t_wx_lottery_draw_info_temp temp in lst)
                {
                    long awardId = -1;
                    int num = 0;
                    if (info.typeflag == 1)
                    {
                        for (int j = 0; j < list.Count; j++)
                        {
                            if (temp.sale_amount < list[j].Amount)
                                break;
                            awardId = list[j].AwardId;
                            num = list[j].Num;
                        }
                    }
                    else
                    {
                        List<string> itemList = GetSaleItems(temp.flow_no, temp.card_id);
                        foreach (string itemNo in itemList)
                        {
                            if (refItems.FindAll(t => t.item_no == itemNo).Count > 0)
                            {
                                awardId = info.award_id ?? 0;
                                num = (int)info.num;
                                break;
                            }
                        }
                    }

                    if (awardId != -1)
                    {
                        string openid = GetOpenId(temp.card_id);
                        if (!string.IsNullOrEmpty(openid))
                        {
                            bool flag = UploadAwardNum(wsd_url, isTestEnv, shopid, openid, info.id, awardId, num);
                            if (flag)
                                DeleteTempData(temp);
                        }

                    }
                }

                result = true;
            }
            catch (Exception ex)
            {
                result = false;
                Logger.Debug(ex);
            }
            return result;
        }

        private bool UploadAwardNum(string wsd_url, bool isTestEnv, string shopid, string openid, long id, long awardId, int num)
        {
            string wApiUrl = string.Empty;
            string operation = "UpdateAwardVipNum";

            if (!String.IsNullOrEmpty(wsd_url))
            {
                wApiUrl = String.Format("{0}OperAtion/T?operation={1}", wsd_url, operation);
            }
            else if (isTestEnv)
            {
                wApiUrl = String.Format("http://store.shop-host.example/OperAtion/T?operation={0}", operation);
            }
            else
            {
                wApiUrl = String.Format("http://shop.shop-host.example/OperAtion/T?operation={0}", operation);
            }

            try
            {
                using (WebClient wc = new WebClient())
                {
                    wc.Headers["Content-Type"] = "application/text";
                    wc.Encoding = Encoding.UTF8;
                    string postData = string.Format("{0}\n{1}\n{2}\n{3}\n{4}\n{5}",
                        shopid, string.Empty, openid, id, awardId, num); ;
                    postData = EvmetorDES.TEncrypt(postData);
                    string responseData = wc.UploadString(wApiUrl, "POST", postData);
                    DrawResult dr = JsonConvert.DeserializeObject<DrawResult>(responseData);
                    if (dr.ErrorNo == 0)
                        return true;
                    Logger.Debug("上传抽奖次数失败：" + dr.ErrorInfo);
                    FileOper.WriteLog("c:\\LotteryDrawJob.txt", "上传抽奖次数失败：" + dr.ErrorInfo);
                    return false;
                }
            }
            catch (Exception ex)
            {
                FileOper.WriteLog("c:\\LotteryDrawJob.txt", "上传抽奖次数失败：" + ex.Message);
                Logger.Debug("上传抽奖次数失败：" + ex.Message);
                return false;
            }
        }

        private void DeleteTempData(t_wx_lottery_draw_info_temp temp)
        {
            _repository.t_wx_lottery_draw_info_temp.Remove(temp);
            _repository.Save();
        }

        private List<t_wx_lottery_draw_info_temp> GetTempDataList(t_wx_lottery_draw_info info, int pagesize = 5)
        {
            var lst = _repository.t_wx_lottery_draw_info_temp
                .Where(t => t.oper_date >= info.starttime && t.oper_date <= info.endtime)
                .OrderBy(t => t.oper_date)
                .Take(pagesize)
                .ToList();
            return lst;
        }

        public void AddCondition(List<DrawCondition> target, long awardId, decimal amount, Int32 n)
        {
            if (amount <= 0 || n <= 0)
                return;
            DrawCondition dc = new DrawCondition();
            dc.AwardId = awardId;
            dc.Amount = amount;
            dc.Num = n;
            int index = -1;
            for (int i = 0; i < target.Count; i++)
            {
                if (dc.Amount < target[i].Amount)
                {
                    index = i;
                    break;
                }
            }
            if (index > -1)
                target.Insert(index, dc);
            else
                target.Add(dc);
        }

    }

    public class DrawCondition
    {
        public long AwardId { get; set; }

        public decimal Amount { get; set; }

        public int Num { get; set; }
    }
    public class DrawResult
    {
        public int ErrorNo { get; set; }

        public string ErrorInfo { get; set; }

        public string Data { get; set; }
    }

    public class EvmetorDES
    {
        /// <summary>
        /// DES加密，返回十六进制字符串
        /// </summary>
        /// <param name="Text">要加密的原文</param>
        /// <returns>加密后的密文</returns>
        public static string TEncrypt(string Text)
        {
            return TEncrypt(Text, "DES_KEY_PLACEHOLDER");
        }

        /// <summary>
        /// DES加密，返回十六进制字符串
        /// </summary>
        /// <param name="Text">要加密的原文</param>
        /// <param name="sKey">密钥</param>
        /// <returns>加密后的密文</returns>
        public static string TEncrypt(string Text, string sKey)
        {
            DESCryptoServiceProvider des = new DESCryptoServiceProvider();
            byte[] inputByteArray;
            inputByteArray = Encoding.Default.GetBytes(Text);
            des.Key = System.Text.Encoding.ASCII.GetBytes(System.Web.Security.FormsAuthentication.HashPasswordForStoringInConfigFile(sKey, "md5").Substring(0, 8));
            des.IV = System.Text.Encoding.ASCII.GetBytes(System.Web.Security.FormsAuthentication.HashPasswordForStoringInConfigFile(sKey, "md5").Substring(0, 8));
            System.IO.MemoryStream ms = new System.IO.MemoryStream();
            CryptoStream cs = new CryptoStream(ms, des.CreateEncryptor(), CryptoStreamMode.Write);
            cs.Write(inputByteArray, 0, inputByteArray.Length);
            cs.FlushFinalBlock();
            StringBuilder ret = new StringBuilder();
            foreach (byte b in ms.ToArray())
            {
                ret.AppendFormat("{0:X2}", b);
            }
            return ret.ToString();
        }

        public static string simEncrypt(string strSource)
        {
            if (strSource.Length == 0)
            {
                return "";
            }
            char[] c = strSource.ToCharArray();
            for (int j = 0; j < c.Length; j++)
            {
                if (j <= c.Length / 2 - 1)
                {
                    char c1 = c[j];
                    c[j] = c[c.Length - 1 - j];
                    c[c.Length - 1 - j] = c1;
                }
            }
            StringBuilder sb = new StringBuilder();
            string i = new string(c);
            byte[] array = System.Text.Encoding.GetEncoding("gb2312").GetBytes(i);
            for (int iLoop = 0; iLoop < array.Length; iLoop++)
            {
                sb.AppendFormat("{0:X2}", array[iLoop]);
            }
            return sb.ToString();
        }

        public static string simDecrypt(string strSource)
        {
            if (strSource.Length == 0)
            {
                return "";
            }
            int k = strSource.Length;

            StringBuilder sb = new StringBuilder();
            k = strSource.Length / 2;
            byte[] array = new byte[k];
            for (int i = 0; i < k; i++)
            {
                int t = Convert.ToInt32(strSource.Substring(i * 2, 2), 16);
                array[i] = (byte)t;
            }
            char[] c = System.Text.Encoding.GetEncoding("gb2312").GetChars(array);
            for (int j = 0; j < c.Length; j++)
            {
                if (j <= c.Length / 2 - 1)
                {
                    char c1 = c[j];
                    c[j] = c[c.Length - 1 - j];
                    c[c.Length - 1 - j] = c1;
                }
            }
            return new string(c);
        }
    }
}
