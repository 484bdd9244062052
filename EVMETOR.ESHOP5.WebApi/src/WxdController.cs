/*
 * Handles the wxd shop registration handshake and its QR-code images through POST actions.
 * RegisterBack stores the shop id, mobile and password as received as system values. UpdateLockKey
 * records the current GlobalContext.Gvar.LockKey under wxd_reg_lockkey. Polling returns the stored
 * mobile and decrypted password only while the caller's LockKey still equals that stored value, so
 * UpdateLockKey must run first, and a later call from another LockKey shuts earlier pollers out.
 * GetWxdQrCode has operSer name and save QR images, then turns their physical paths into
 * site-relative URLs. Failures are reported through success and message fields.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using EVMETOR.Common;
using EVMETOR.ESHOP5.Application.Common;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.PublicComponent;
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Web;
using System.Web.Http;

namespace EVMETOR.ESHOP5.WebApi
{
    public class WxdController : ApiController
    {
        /// <summary>
        /// Reads and writes system values; it is set to null after a successful UpdateLockKey or
        /// Polling, so it serves one such call per controller instance.
        /// </summary>
        private ISysSettingService sysSetSrv;
        /// <summary>
        /// Looks up and saves the QR images, and reports whether the feature is enabled.
        /// </summary>
        private IOperGrantService operSer;

        /// <summary>
        /// Creates the concrete services directly, so each controller instance gets its own pair.
        /// </summary>
        public WxdController()
        {
            this.sysSetSrv = new SysSettingService();
            this.operSer = new OperGrantService();
        }

        /// <summary>
        /// 更新登陆成功的唯一号
        /// </summary>
        [HttpPost]
        public WxdResponse UpdateLockKey()
        {
            // Starts as success with an empty message (see WxdResponse), so only failures need to
            // set fields.
            var result = new WxdResponse();
            // Without a Gvar carrying a LockKey there is nothing to record, so the request is
            // refused as not logged in.
            if (GlobalContext.Gvar != null && !string.IsNullOrEmpty(GlobalContext.Gvar.LockKey))
            {
                try
                {
                    // This is the value Polling compares against; a later call from another
                    // LockKey replaces it and makes earlier sessions fail Polling's check.
                    this.sysSetSrv.SetSystemValByVarId("wxd_reg_lockkey", GlobalContext.Gvar.LockKey);
                    this.sysSetSrv = null;
                }
                catch (Exception ex)
                {
                    result.success = false;
                    result.message = ex.Message;
                }
            }
            else
            {
                result.success = false;
                result.message = "未登陆";
            }
            return result;
        }

        /// <summary>
        /// 轮询读取保存的注册信息
        /// </summary>
        [HttpPost]
        public WxdResponse Polling()
        {
            var result = new WxdResponse();
            if (GlobalContext.Gvar != null && !string.IsNullOrEmpty(GlobalContext.Gvar.LockKey))
            {
                try
                {
                    //验证是否是相同的会话
                    string lockKey = this.sysSetSrv.GetSystemValByVarId("wxd_reg_lockkey", null);
                    // Equals is called on the session's key, so a stored value that was never set
                    // just fails the check instead of throwing.
                    if (!GlobalContext.Gvar.LockKey.Equals(lockKey))
                    {
                        result.success = false;
                        result.message = "锁号验证不通过";
                        return result;
                    }
                    // These reads fetch the values RegisterBack inserted; unlike the lock-key
                    // read, they pass false as a third argument.
                    string mobile = this.sysSetSrv.GetSystemValByVarId("wxd_mobile", null, false);
                    if (string.IsNullOrEmpty(mobile))
                    {
                        result.success = false;
                        result.message = "用户名(手机号码)获取失败";
                        return result;
                    }
                    string psw = this.sysSetSrv.GetSystemValByVarId("wxd_psw", null, false);
                    if (string.IsNullOrEmpty(psw))
                    {
                        result.success = false;
                        result.message = "密码获取失败";
                        return result;
                    }
                    // The stored password is decrypted with the same fixed key RegisterBack uses;
                    // a bad value surfaces as the CryptographicException caught below.
                    string psw2 = WShopEncryptHelper.Decrypt(psw, "YOUR_WXD_ENCRYPT_KEY");
                    // On success the credentials travel as JSON text inside message, shaped like
                    // {"mobile":"...","psw":"..."}, while success stays true.
                    result.message = JsonConvert.SerializeObject(new
                    {
                        mobile = mobile,
                        psw = psw2
                    });
                    this.sysSetSrv = null;
                }
                catch (CryptographicException)
                {
                    result.success = false;
                    result.message = "密码解密失败";
                }
                catch (Exception ex)
                {
                    result.success = false;
                    result.message = ex.Message;
                }
            }
            else
            {
                result.success = false;
                result.message = "未登陆";
            }
            return result;
        }

        /// <summary>
        /// 微小店注册成功后回传一些必要的信息：shopid,password,phone='',checkcode=
        /// </summary>
        [HttpPost]
        public string RegisterBack([FromBody] JObject data)
        {
            WxdResponse result = new WxdResponse();
            if (data == null)
            {
                result.success = false;
                result.message = "参数为空";
            }
            else
            {
                // Fields are checked in the order shopid, password, phone, and the first blank or
                // whitespace-only one decides the message.
                string shopid = SIString.TryStr(data["shopid"]);
                if (string.IsNullOrWhiteSpace(shopid))
                {
                    result.success = false;
                    result.message = "传入店铺号为空";
                }
                else if (!shopid.StartsWith("88"))
                {
                    // Shop ids must start with 88; for example, 88001 passes and 77001 is refused.
                    result.success = false;
                    result.message = "传入的店铺号不是微小店";
                }
                else
                {
                    string psw = SIString.TryStr(data["password"]);
                    if (string.IsNullOrWhiteSpace(psw))
                    {
                        result.success = false;
                        result.message = "传入店铺密码为空";
                    }
                    else
                    {
                        string phone = SIString.TryStr(data["phone"]);
                        if (string.IsNullOrWhiteSpace(phone))
                        {
                            result.success = false;
                            result.message = "传入手机号码为空";
                        }
                        else
                        {
                            try
                            {
                                // Values are trimmed before storage, so " 88001 " is stored as
                                // 88001; Polling later reads wxd_mobile and wxd_psw from these
                                // entries.
                                CommonAppService appService = new CommonAppService();
                                appService.InsertSysValue("wxd_shopid", shopid.Trim());
                                appService.InsertSysValue("wxd_mobile", phone.Trim());
                                appService.InsertSysValue("wxd_psw", psw.Trim());
                                appService = null;

                                // Decryption runs after the three inserts, so if it throws, the
                                // values stay stored while the response carries the exception
                                // message.
                                psw = WShopEncryptHelper.Decrypt(psw, "YOUR_WXD_ENCRYPT_KEY");
                                result.message = JsonConvert.SerializeObject(new { mobile = phone, psw = psw });
                            }
                            catch (Exception ex)
                            {
                                result.success = false;
                                result.message = ex.Message;
                            }
                        }
                    }
                }
            }

            // The result is serialized by hand, so the action returns JSON text as a string rather
            // than a WxdResponse object.
            return JsonConvert.SerializeObject(result);
        }

        /// <param name="data">{qrcode_type:'1'}</param>
        [HttpPost]
        public ResponseDto<List<string>> GetWxdQrCode([FromBody] JObject data)
        {
            // ResponseDto.success defaults to false; it becomes true only at the end of the try.
            var result = new ResponseDto<List<string>>();
            if (data == null)
            {
                result.success = false;
                result.message = "参数为空";
                return result;
            }
            if (data["qrcode_type"] == null)
            {
                result.success = false;
                result.message = string.Format(Message.ArgNull, "qrcode_type");
                return result;
            }
            try
            {
                string qrcode_type = data["qrcode_type"].ToObject<string>().Trim();
                string msg = string.Empty;
                string picFile = "";

                // This is the physical site root that the later Replace calls strip off. With root
                // D:\site\, the file D:\site\Photo\wxdQrCode\a.png becomes /Photo\wxdQrCode\a.png
                // and then /Photo/wxdQrCode/a.png.
                string applicationPath = HttpContext.Current.Server.MapPath("~/");
                //二维码参数
                if (qrcode_type == "65535")
                {
                    // Type 65535 asks for all four images, types 0 to 3 in that order; any failed
                    // save aborts the whole request with that message.
                    List<string> files = new List<string>();
                    string[] qrTypes = new string[] { "0", "1", "2", "3" };
                    for (int i = 0; i < qrTypes.Length; i++)
                    {
                        string qc = qrTypes[i];
                        if (!this.SaveWxdImageFile(qc, out picFile, ref msg))
                        {
                            result.success = false;
                            result.message = msg;
                            return result;
                        }
                        // Files that report a successful save but are not on disk are skipped
                        // without error, so the list can hold fewer than four entries.
                        if (File.Exists(picFile))
                        {
                            picFile = picFile.Replace(applicationPath, "/");
                            picFile = picFile.Replace("\\", "/");
                            files.Add(picFile);
                        }
                    }
                    // After the loop, picFile is reset to the name for type 0, and that is what
                    // ends up in message below.
                    if (!this.operSer.GetWxdQrCodeName("0", ref picFile, ref msg))
                    {
                        result.success = false;
                        result.message = msg;
                        return result;
                    }
                    result.Result = files;
                }
                else
                {
                    // When the feature is off, nothing is saved and the default image path under
                    // Photo/wxdQrCode is returned instead.
                    if (operSer.IsWxdEnabled)
                    {
                        if (!this.SaveWxdImageFile(qrcode_type, out picFile, ref msg))
                        {
                            result.success = false;
                            result.message = msg;
                            return result;
                        }
                    }
                    else
                    {
                        picFile = Path.Combine(applicationPath, "Photo/wxdQrCode/Wxd_default.png");
                    }
                    // Result gets the single path, already made site-relative the same way as in
                    // the loop.
                    result.Result = new List<string> { picFile.Replace(applicationPath, "/").Replace("\\", "/") };
                }
                // message mirrors the relative path of picFile for callers that read message
                // instead of Result.
                picFile = picFile.Replace(applicationPath, "/");
                picFile = picFile.Replace("\\", "/");

                result.message = picFile;
                result.success = true;
            }
            catch (Exception exc)
            {
                // The full exception text, stack included, is both logged and returned in message.
                Logger.Error(exc);
                result.success = false;
                result.message = exc.ToString();
            }
            return result;
        }

        /// <summary>
        /// Asks operSer for the file name of the type into picFile, then asks it to save, in that
        /// order on the same instance. The first false return stops the method, passing back
        /// whatever msg the service wrote.
        /// </summary>
        private bool SaveWxdImageFile(string qrcode_type, out string picFile, ref string msg)
        {
            picFile = "";

            if (!this.operSer.GetWxdQrCodeName(qrcode_type, ref picFile, ref msg))
            {
                return false;
            }

            if (!this.operSer.SaveWxdQrCode(ref msg))
            {
                return false;
            }
            return true;
        }
    }
    /// <summary>
    /// Defaults to success with an empty message; handlers change the fields only on failure or to
    /// carry data.
    /// </summary>
    public class WxdResponse
    {
        public WxdResponse()
        {
            this.success = true;
            this.message = string.Empty;
        }

        /// <summary>
        /// 处理成功与否
        /// </summary>
        public bool success { get; set; }

        /// <summary>
        /// 错误或成功信息
        /// </summary>
        public string message { get; set; }
    }

    /// <summary>
    /// Unlike WxdResponse this has no constructor, so success starts false and the strings start
    /// null.
    /// </summary>
    public class ResponseDto
    {
        /// <summary>
        /// 错误代码
        /// </summary>
        public string ErrorCode { get; set; }

        /// <summary>
        /// 返回的Json字符串数据
        /// </summary>
        public string JsonContent { get; set; }

        /// <summary>
        /// 错误或成功信息
        /// </summary>
        public string message { get; set; }

        public bool success { get; set; }
    }
    /// <summary>
    /// Adds a typed payload; GetWxdQrCode fills it with a List&lt;string&gt; of image URLs.
    /// </summary>
    public class ResponseDto<T> : ResponseDto
    {
        /// <summary>
        /// 返回的结构体数据T
        /// </summary>
        public T Result { get; set; }
    }
}
