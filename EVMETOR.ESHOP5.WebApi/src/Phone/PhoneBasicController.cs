/*
 * Serves the phone client's goods entry, goods info, supplier, customer and personal menu screens.
 * Each endpoint turns a JSON body into a DTO, an id list or a key dictionary, then hands it to the
 * PhoneBasicAppService that the constructor gives the base controller. The JObject endpoints
 * answer with success and message, and the read endpoints add a data field. The write endpoints
 * pass msg by ref so the service supplies the text the user sees. Every endpoint catches all
 * exceptions and answers with a fixed failure text, so exception details never reach the client.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Phone;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.PublicComponent;
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Http;

namespace EVMETOR.ESHOP5.WebApi.Phone
{
    /// <summary>
    /// All endpoints share one service instance, reached through Srv, and the CreateDic helper at
    /// the bottom.
    /// </summary>
    public class PhoneBasicController : BaseController
    {
        /// <summary>
        /// The service created here is the object Srv later reads back, and each new controller
        /// instance builds its own.
        /// </summary>
        public PhoneBasicController()
            : base(new PhoneBasicAppService())
        {
        }

        protected PhoneBasicAppService Srv
        {
            get
            {
                // The as cast gives null instead of throwing if BaseAS holds some other type. It
                // matches only because the constructor passes a PhoneBasicAppService.
                return BaseAS as PhoneBasicAppService;
            }
        }

        /// <summary>
        /// 商品录入
        /// </summary>
        /// <param name="data"></param>
        [HttpPost]
        public JObject SaveGoodApplicate([FromBody]JObject data)
        {
            JObject result = new JObject();

            try
            {
                // An empty request body binds as null. The reply then names the missing argument
                // through the Message.ArgNull format, with "data" filled in.
                if (data == null)
                {
                    result.Add(new JProperty("success", false));
                    result.Add(new JProperty("message", string.Format(Message.ArgNull, "data")));
                    return result;
                }

                string msg = "";
                // JSON properties are mapped onto GoodApplicateDTO by name. A value that cannot
                // convert throws and ends in the catch block below.
                var dto = data.ToObject<GoodApplicateDTO>();
                // The service decides the outcome and writes the user-facing text into msg, which
                // is echoed unchanged whether success is true or false.
                bool success = Srv.SaveGoodApplicate(dto, ref msg);

                //返回msg
                result.Add(new JProperty("success", success));
                result.Add(new JProperty("message", msg));
            }
            catch (Exception ex)
            {
                // The caught exception is not reported, so the client only learns that the
                // operation failed.
                result.Add(new JProperty("success", false));
                result.Add(new JProperty("message", "您的操作失败!"));
            }

            return result;
        }

        /// <summary>
        /// 商品修改
        /// </summary>
        /// <param name="data"></param>
        [HttpPost]
        public JObject ModifyGoodApplicate([FromBody]JObject data)
        {
            JObject result = new JObject();

            try
            {
                if (data == null)
                {
                    result.Add(new JProperty("success", false));
                    result.Add(new JProperty("message", string.Format(Message.ArgNull, "data")));
                    return result;
                }

                string msg = "";
                var dto = data.ToObject<GoodApplicateDTO>();
                // Same flow as SaveGoodApplicate; only the service method differs, so any
                // difference between insert and update lives in the service.
                bool success = Srv.ModifyGoodApplicate(dto, ref msg);

                //返回msg
                result.Add(new JProperty("success", success));
                result.Add(new JProperty("message", msg));
            }
            catch (Exception ex)
            {
                result.Add(new JProperty("success", false));
                result.Add(new JProperty("message", "您的操作失败!"));
            }

            return result;
        }

        /// <summary>
        /// 商品录入--删除
        /// </summary>
        /// <param name="data"></param>
        [HttpPost]
        public JObject DelGoodApplicate([FromBody]JObject data)
        {
            JObject result = new JObject();

            try
            {
                if (data == null)
                {
                    result.Add(new JProperty("success", false));
                    result.Add(new JProperty("message", string.Format(Message.ArgNull, "data")));
                    return result;
                }

                string msg = "";

                // If the body has no item_no key, the indexer yields null and this call throws.
                // The request then gets the catch block's refresh-and-retry text, not the
                // selection prompt below.
                string item_no = data["item_no"].ToObject<string>();
                if (string.IsNullOrWhiteSpace(item_no))
                {
                    result.Add(new JProperty("success", false));
                    result.Add(new JProperty("message", "请选择要删除的项"));
                    return result;
                }

                // item_no is a comma-separated list. For example, "A1,,B2" becomes ["A1","B2"]
                // because empty entries are dropped. Spaces are not trimmed, so "A1, B2" gives
                // "A1" and " B2".
                bool success = Srv.DelGoodApplicate(item_no.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries), ref msg);

                //返回msg
                result.Add(new JProperty("success", success));
                result.Add(new JProperty("message", msg));
            }
            catch (Exception ex)
            {
                result.Add(new JProperty("success", false));
                result.Add(new JProperty("message", "您的操作失败,请刷新页面后重试!"));
            }

            return result;
        }

        /// <summary>
        /// 商品录入--审核
        /// </summary>
        /// <param name="data"></param>
        [HttpPost]
        public JObject ApproveGoodApplicates([FromBody]JObject data)
        {
            JObject result = new JObject();

            try
            {
                if (data == null)
                {
                    result.Add(new JProperty("success", false));
                    result.Add(new JProperty("message", string.Format(Message.ArgNull, "data")));
                    return result;
                }

                string msg = "";

                // Same parsing as DelGoodApplicate: a missing key throws into the catch block, and
                // a blank value returns the prompt below.
                string item_no = data["item_no"].ToObject<string>();
                if (string.IsNullOrWhiteSpace(item_no))
                {
                    result.Add(new JProperty("success", false));
                    result.Add(new JProperty("message", "请选择要审核的项"));
                    return result;
                }

                // Each id from the split list is passed to the service as one array, so one call
                // approves several goods entries.
                bool success = Srv.ApproveGoodApplicates(item_no.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries), ref msg);

                //返回msg
                result.Add(new JProperty("success", success));
                result.Add(new JProperty("message", msg));
            }
            catch (Exception ex)
            {
                result.Add(new JProperty("success", false));
                result.Add(new JProperty("message", "您的操作失败,请刷新页面后重试!"));
            }

            return result;
        }

        /// <summary>
        /// 获取单个商品录入信息
        /// </summary>
        /// <param name="data"></param>
        [HttpPost]
        public JObject FirstOrDefaultGoodApplicate([FromBody]JObject data)
        {
            JObject result = new JObject();

            try
            {
                if (data == null)
                {
                    result.Add(new JProperty("success", false));
                    result.Add(new JProperty("data", null));
                    result.Add(new JProperty("message", string.Format(Message.ArgNull, "data")));
                    return result;
                }

                // Working from the dictionary lets the code test for the key with ContainsKey
                // instead of failing on a missing property.
                var dic = CreateDic(data);
                // A missing or empty item_no gets the same ArgNull reply as a null body.
                if (!dic.ContainsKey("item_no") || string.IsNullOrEmpty(dic["item_no"].ToString()))
                {
                    result.Add(new JProperty("success", false));
                    result.Add(new JProperty("data", null));
                    result.Add(new JProperty("message", string.Format(Message.ArgNull, "data")));
                    return result;
                }

                // The lookup is by a single item_no string; only the first value is used even if a
                // list is sent.
                var dto = Srv.FirstOrDefaultGoodApplicate(dic["item_no"].ToString());

                result.Add(new JProperty("success", true));
                // data holds the DTO as a JSON string rather than a nested object, so the client
                // must parse it a second time. A null DTO serializes to the text "null" while
                // success stays true.
                result.Add(new JProperty("data", JsonConvert.SerializeObject(dto)));
                result.Add(new JProperty("message", null));
            }
            catch (Exception ex)
            {
                // On failure both data and message are null, so the client can only act on success
                // being false.
                result.Add(new JProperty("success", false));
                result.Add(new JProperty("data", null));
                result.Add(new JProperty("message", null));
            }

            return result;
        }

        /// <summary>
        /// 获取单个商品信息
        /// </summary>
        /// <param name="data"></param>
        [HttpPost]
        public JObject FirstOrDefaultGoodInfo([FromBody]JObject data)
        {
            JObject result = new JObject();

            try
            {
                if (data == null)
                {
                    result.Add(new JProperty("success", false));
                    result.Add(new JProperty("data", null));
                    result.Add(new JProperty("message", string.Format(Message.ArgNull, "data")));
                    return result;
                }

                var dic = CreateDic(data);
                if (!dic.ContainsKey("item_no") || string.IsNullOrEmpty(dic["item_no"].ToString()))
                {
                    result.Add(new JProperty("success", false));
                    result.Add(new JProperty("data", null));
                    result.Add(new JProperty("message", string.Format(Message.ArgNull, "data")));
                    return result;
                }

                // Same guard and reply shape as FirstOrDefaultGoodApplicate, but read through the
                // goods info service call.
                var dto = Srv.FirstOrDefaultGoodInfo(dic["item_no"].ToString());

                result.Add(new JProperty("success", true));
                result.Add(new JProperty("data", JsonConvert.SerializeObject(dto)));
                result.Add(new JProperty("message", null));
            }
            catch (Exception ex)
            {
                result.Add(new JProperty("success", false));
                result.Add(new JProperty("data", null));
                result.Add(new JProperty("message", null));
            }

            return result;
        }

        /// <summary>
        /// 商品信息修改
        /// </summary>
        /// <param name="data"></param>
        [HttpPost]
        public JObject ModifyGoodInfo([FromBody]JObject data)
        {
            JObject result = new JObject();

            try
            {
                if (data == null)
                {
                    result.Add(new JProperty("success", false));
                    result.Add(new JProperty("message", string.Format(Message.ArgNull, "data")));
                    return result;
                }

                string msg = "";
                // Goods info edits reuse GoodApplicateDTO.
                var dto = data.ToObject<GoodApplicateDTO>();
                // An empty item_no is rejected here before the service is called, and the user is
                // asked to enter it.
                if (string.IsNullOrEmpty(dto.item_no))
                {
                    result.Add(new JProperty("success", false));
                    result.Add(new JProperty("message", "保存失败，请录入款号!"));
                    return result;
                }

                bool success = Srv.ModifyGoodInfo(dto, ref msg);

                //返回msg
                result.Add(new JProperty("success", success));
                result.Add(new JProperty("message", msg));
            }
            catch (Exception ex)
            {
                result.Add(new JProperty("success", false));
                result.Add(new JProperty("message", "您的操作失败!"));
            }

            return result;
        }

        /// <summary>
        /// 商品资料--商品资料--商品在各营业部库存信息
        /// </summary>
        /// <param name="data"></param>
        public JObject GoodsFirstOrDefault([FromBody]JObject data)
        {
            JObject result = new JObject();

            try
            {
                if (data == null)
                {
                    result.Add(new JProperty("success", false));
                    result.Add(new JProperty("data", null));
                    result.Add(new JProperty("message", string.Format(Message.ArgNull, "data")));
                    return result;
                }

                //获取前台参数
                var dic = CreateDic(data);

                //获取数据
                var dto = Srv.GoodsFirstOrDefault(dic, CurrentBranchNo);

                // The whole parameter dictionary and CurrentBranchNo go to the service without any
                // key check, unlike the two single-item lookups. Success is true whenever the
                // service returns without throwing.
                result.Add(new JProperty("success", true));
                result.Add(new JProperty("data", JsonConvert.SerializeObject(dto)));
                result.Add(new JProperty("message", null));
            }
            catch (Exception ex)
            {
                result.Add(new JProperty("success", false));
                result.Add(new JProperty("data", null));
                result.Add(new JProperty("message", null));
            }

            return result;
        }

        /// <summary>
        /// 供应商保存
        /// </summary>
        /// <param name="data"></param>
        [HttpPost]
        public JObject SaveSupcust([FromBody]JObject data)
        {
            JObject result = new JObject();

            try
            {
                if (data == null)
                {
                    result.Add(new JProperty("success", false));
                    result.Add(new JProperty("message", string.Format(Message.ArgNull, "data")));
                    return result;
                }

                string msg = "";
                // Any shape mismatch between the body and SupcustDTO throws, and the catch block
                // asks the user to fill in the data correctly.
                var dto = data.ToObject<SupcustDTO>();
                bool success = Srv.SaveSupcust(dto, ref msg);

                //返回msg
                result.Add(new JProperty("success", success));
                result.Add(new JProperty("message", msg));
            }
            catch (Exception ex)
            {
                result.Add(new JProperty("success", false));
                result.Add(new JProperty("message", "您的操作失败,请正确填写数据!"));
            }

            return result;
        }

        /// <summary>
        /// 客户保存
        /// </summary>
        /// <param name="data"></param>
        [HttpPost]
        public JObject SaveCustomer([FromBody]JObject data)
        {
            JObject result = new JObject();

            try
            {
                if (data == null)
                {
                    result.Add(new JProperty("success", false));
                    result.Add(new JProperty("message", string.Format(Message.ArgNull, "data")));
                    return result;
                }

                string msg = "";
                // Customers bind to the same SupcustDTO as suppliers; only the service call
                // differs.
                var dto = data.ToObject<SupcustDTO>();
                bool success = Srv.SaveCustomer(dto, ref msg);

                //返回msg
                result.Add(new JProperty("success", success));
                result.Add(new JProperty("message", msg));
            }
            catch (Exception ex)
            {
                result.Add(new JProperty("success", false));
                result.Add(new JProperty("message", "您的操作失败,请正确填写数据!"));
            }

            return result;
        }

        /// <summary>
        /// 手机端栏目设置--查询
        /// </summary>
        [HttpPost]
        public List<MMenuPersonalDTO> QueryMenuPersonal()
        {
            
            try
            {

                // The list is returned as the bare response body, with no success or message
                // envelope.
                List<MMenuPersonalDTO> dtos = Srv.QueryMenuPersonal();
                return dtos;
            }
            catch (Exception ex)
            {

                // On any exception the client receives a null body rather than an error message.
                return null;
            }

        }

        /// <summary>
        /// 保存手机端用户图表权限
        /// </summary>
        /// <param name="data"></param>
        [HttpPost]
        public JObject SaveMenuPersonal([FromBody]JObject data)
        {
            JObject result = new JObject();
            try
            {
                if (data == null)
                {
                    result.Add(new JProperty("success", false));
                    result.Add(new JProperty("message", string.Format(Message.ArgNull, "data")));
                    return result;
                }
                string msg = "";
                // The body must wrap the list in a "data" property, for example {"data":[...]}. A
                // missing key makes the indexer return null, and the call then throws into the
                // catch block.
                List<MMenuPersonalDTO> dtos = data["data"].ToObject<List<MMenuPersonalDTO>>();
                bool success = Srv.SaveMenuPersonal(dtos, ref msg);
                //返回msg
                result.Add(new JProperty("success", success));
                result.Add(new JProperty("message", msg));
            }
            catch (Exception ex)
            {
                result.Add(new JProperty("success", false));
                result.Add(new JProperty("message", "您的操作失败，请刷新页面后重试!"));
            }
            return result;
        }

        /// <summary>
        /// Copies each top-level property of the body into a dictionary keyed by property name,
        /// keeping the values as raw JTokens. For example, {"item_no":"A1","page":2} gives two
        /// entries. JObject names are unique, so Add never meets a duplicate key. A null body gives
        /// an empty dictionary.
        /// </summary>
        protected Dictionary<string, JToken> CreateDic(JObject data)
        {
            var dic = new Dictionary<string, JToken>();
            if (data == null)
            {
                return dic;
            }

            foreach (JProperty property in data.Properties())
            {
                dic.Add(property.Name, property.Value);
            }

            return dic;
        }
    }
}
