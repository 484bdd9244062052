/*
 * Talks to an external scan-login platform over HTTP and stores the results through
 * EvmetorRepository. SetWeiXinConfiguration saves the shop code in the system settings table and
 * sets the global flags that turn scan login on or off. PostWeiXinConfiguration registers this
 * install with the platform. BindOperWeiXinUser asks the platform to confirm an operator, then
 * records the shop code on that operator. Every HTTP call blocks on .Result, and these methods
 * report failure as a result with state false instead of throwing.
 */
using System;
using System.Data.SqlClient;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Web;
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Domain.WeiXin;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.PublicComponent;

namespace EVMETOR.ESHOP5.Application.WeiXin
{
    public class WeiXinService : IWeiXinService
    {
        // 数据访问层实例
        EvmetorRepository _Repository;
        public WeiXinService()
        {
            // All methods of this instance share this one repository.
            _Repository = new EvmetorRepository();
        }

        /// <summary>
        /// 配置微信扫码登录KEY
        /// </summary>
        /// <param name="shopCode"></param>
        public object SetWeiXinConfiguration(string shopCode)
        {
            // An empty code turns scan login off and stores the empty value globally, without
            // touching the database.
            if (string.IsNullOrEmpty(shopCode))
            {
                GlobalContext.EnableWeiXinLogin = false;
                GlobalContext.PublicShopCodeToken = shopCode;
                return new { state = false };
            }
            try
            {
                // Upserts the single wx_shopCode setting row: it is created if missing, otherwise
                // its value is overwritten.
                t_sys_system sysObj = _Repository.t_sys_system.FirstOrDefault(f => f.sys_var_id == "wx_shopCode");
                if (sysObj == null)
                {
                    t_sys_system entity = new t_sys_system()
                    {
                        sys_var_id = "wx_shopCode",
                        sys_var_value = shopCode,
                        sys_var_name = "微信扫码登录平台Key",
                        is_changed = "否",
                        sys_ver_flag = "1"
                    };
                    _Repository.t_sys_system.Add(entity);
                    _Repository.SaveChanges();
                }
                else
                {
                    sysObj.sys_var_value = shopCode;
                    _Repository.Update(sysObj); 
                    _Repository.SaveChanges();
                }
                // The global flags change only after the save succeeds. If anything above throws,
                // they keep their previous values and state false is returned.
                GlobalContext.EnableWeiXinLogin = true;
                GlobalContext.PublicShopCodeToken = shopCode;
                return new { state = true };
            }
            catch
            {
                return new { state = false };
            }
        }

        /// <summary>
        /// 根据操作员工号获取操作员
        /// </summary>
        /// <param name="operid"></param>
        /// <returns></returns>
        public t_sys_operator GetOperatorById(string operid)
        {
            t_sys_operator oper;
            try
            {
                // Any query error is swallowed and reported as null, the same result as an unknown
                // operator id.
                oper = _Repository.t_sys_operator.FirstOrDefault(f => f.oper_id == operid);
            }
            catch (Exception)
            {
                return null;
            }
            return oper;
        }

        /// <summary>
        /// 推送门店开通微信扫码登录
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        public object PostWeiXinConfiguration(string url)
        {
            // The URL is decoded and given a trailing slash so the callback paths below join
            // correctly. For example, a base ending in "shop" yields "shop/Do.aspx" and
            // "shop/api/WeiXin/Config".
            url = HttpUtility.UrlDecode(url);
            if (!url.EndsWith("/"))
            {
                url += "/";
            }
            HttpClient httpClient = new HttpClient()
            {
                Timeout = new TimeSpan(0, 2, 0)//超时时间
            };
            System.Data.SqlClient.SqlConnectionStringBuilder co = new System.Data.SqlClient.SqlConnectionStringBuilder(_Repository.Database.Connection.ConnectionString);
            // 无法开通试用的扫码登陆
            if (string.IsNullOrEmpty(GlobalContext.Gvar.LockKey) || GlobalContext.Gvar.LockKey == "00000000")
            {
                return new WeiXinResultDTO
                {
                    State = false,
                    Message = "演示版不支持扫码登录"
                };
            }
            // 链接且注册
            var contentObj = new WeiXinConfigurationDTO()
            {
                LockNo = GlobalContext.Gvar.LockKey,
                DataName = co.InitialCatalog,
                Type = "eshopfs5",
                RedirectUri = HttpUtility.UrlDecode(string.Format("{0}Do.aspx", url)),
                ReportUri = HttpUtility.UrlDecode(string.Format("{0}api/WeiXin/Config", url)),
                ShopName = GlobalContext.Gvar.ArrLockUser[0].ToString()//门店名称
            };
            // The body is the DTO's ToString output, sent as UTF-8 with a JSON content type.
            var content = new StringContent(
                contentObj.ToString(),
                Encoding.UTF8,
                "application/json");
            string postUrl = "http://www.shoplogin-platform.example/wx/api/shopreg";
            try
            {
                // Only HTTP 200 is read, and its body is deserialized as the result. Other
                // statuses and any exception, including the two-minute timeout, give a generic
                // failure.
                HttpResponseMessage reponse = httpClient.PostAsync(postUrl, content).Result;
                if (reponse.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    string resultStr = reponse.Content.ReadAsStringAsync().Result;
                    return JsonConvert.DeserializeObject<WeiXinResultDTO>(resultStr) as object;
                }
                else
                {
                    return new WeiXinResultDTO
                    {
                        State = false,
                        Message = "微信扫码登录开通失败"
                    };
                }
            }
            catch
            {
                return new WeiXinResultDTO
                {
                    State = false,
                    Message = "微信扫码登录开通失败"
                };
            }
        }

        /// <summary>
        /// 绑定操作员微信登录扫码用户
        /// </summary>
        /// <param name="operId"></param>
        /// <param name="eshopCode"></param>
        /// <returns></returns>
        public object BindOperWeiXinUser(string operId, string eshopCode)
        {
            try
            {
                HttpClient httpClient = new HttpClient()
                {
                    Timeout = new TimeSpan(0, 2, 0)//超时时间
                };
                // 链接且注册
                var content = new
                {
                    shopCode = eshopCode,
                    operatorCode = operId
                };
                var postContent = new StringContent(
                    JsonConvert.SerializeObject(content),
                    Encoding.UTF8,
                    "application/json");
                // Verification is a GET request that carries shopCode and operatorCode in the
                // query string.
                var url = string.Format("http://www.shoplogin-platform.example/wx/api/shopreg/CheckUser?shopCode={0}&operatorCode={1}", eshopCode, operId);
                HttpResponseMessage reponse = httpClient.GetAsync(url).Result;
                // The operator's sopen_flag is set only when the platform answers 200 with State
                // true and the operator exists. Any other 200 answer gives a failure result.
                if (reponse.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    string resultStr = reponse.Content.ReadAsStringAsync().Result;
                    var result = JsonConvert.DeserializeObject<WeiXinResultDTO>(resultStr);
                    bool bound = false;
                    if (result != null && result.State)
                    {
                        // 修改操作员的微信扫码登录商户编号
                        t_sys_operator oper = _Repository.t_sys_operator.FirstOrDefault(f => f.oper_id == operId);
                        if (oper != null)
                        {
                            oper.sopen_flag = eshopCode;
                            _Repository.Update(oper);
                            _Repository.SaveChanges();
                            bound = true;
                        }
                    }
                    return new WeiXinResultDTO
                    {
                        State = bound,
                        Message = bound ? "绑定成功" : "操作员扫码关注绑定失败"
                    } as object;
                }
            }
            catch
            {

            }
            // Non-200 responses and any exception, whose details are discarded, end here with the
            // same failure message.
            return new WeiXinResultDTO
            {
                State = false,
                Message = "操作员扫码关注绑定失败"
            };
        }
    }
}
