/*
 * Mobile item quick-lookup controller; the report queries come from its base class. Its own
 * addition is an image update: the request names an item number and a picture value, and both must
 * be present and non-blank. The app service's boolean outcome is reported as success, with a
 * matching message.
 */
namespace EVMETOR.ESHOP5.WebApi.Rpt
{
    using System.Net.Http;
    using System.Web.Http;

    using EVMETOR.ESHOP5.Application.Core;
    using EVMETOR.ESHOP5.Application.Rpt;
    using EVMETOR.ESHOP5.Common;
    using EVMETOR.ESHOP5.WebApi;

    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;

    /// <summary>
    /// 商品速查  api/mrptitemquery
    /// </summary>
    public class MRptItemQueryController : BasePhoneReportController<MRptItemQueryDTO>
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        public MRptItemQueryController() : base(new MRptItemQueryAppservice())
        {
        }
        /// <summary>
        /// Typed view of BaseAS. It is valid because the constructor passes an
        /// MRptItemQueryAppservice.
        /// </summary>
        protected MRptItemQueryAppservice ItemAS
        {
            get
            {
                return (MRptItemQueryAppservice)this.BaseAS;
            }
        }
        /// <summary>
        /// 基本信息修改图片
        /// </summary>
        /// <param name="data">查询条件</param>
        /// <returns>商品列表</returns>
        /// <remarks>
        /// 基本信息修改图片
        /// </remarks>
        [HttpPost]
        public BaseResponseDTO UpdateItemImage([FromBody]JObject data)
        {
            BaseResponseDTO result = new BaseResponseDTO();
            // Each missing input returns early with an ArgNull message naming the first field that
            // failed.
            if (data == null)
            {
                result.success = false;
                result.message = string.Format(Message.ArgNull, "data");
                return result;
            }

            // The null check runs first so ToObject is only called on a present token. A
            // whitespace-only value is rejected the same as a missing one.
            if (data["item_no"] == null || string.IsNullOrWhiteSpace(data["item_no"].ToObject<string>()))
            {
                result.success = false;
                result.message = string.Format(Message.ArgNull, "item_no");
                return result;
            }
            if (data["picture"] == null || string.IsNullOrWhiteSpace(data["picture"].ToObject<string>()))
            {
                result.success = false;
                result.message = string.Format(Message.ArgNull, "picture");
                return result;
            }
            string itemNo = data["item_no"].ToObject<string>();
            string picture = data["picture"].ToObject<string>();

            // The picture string goes to the service as received, with no decoding or length check
            // here.
            bool IsSucces = ItemAS.UpdateItemImage(itemNo, picture);
            if (IsSucces)
            {
                result.message = "上传成功";
            }
            else
            {
                result.message = "上传失败";
            }
            // success mirrors the service's return value. A false return gives an unsuccessful
            // response with 上传失败, not an exception.
            result.success = IsSucces;
            return result;
        }

    }
}
