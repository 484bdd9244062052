/*
 * Web API actions for mobile clients fall into two groups. Two image uploads save the first posted
 * file under ~/Photo with a GUID prefix. The other POST actions read keys from a JSON body, pass
 * them to a ComAS method, and wrap the result. Every action builds its own response object,
 * returns early with an error where input is required and missing, and turns any exception into a
 * failure response instead of letting it reach the client. Uploads report through a "result"
 * property holding an UploadError or UploadSuccess with a numeric code, while the other actions
 * fill a data or rows list and set success and message. Several queries add the current branch,
 * area, operator or trade type from the controller's own state to the parameters built by
 * CreateQueryParamDic.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Http;
using EVMETOR.ESHOP5.Application;
using EVMETOR.ESHOP5.Application.Common;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.PublicComponent;
using static EVMETOR.ESHOP5.PublicComponent.GlobalContext;
using Newtonsoft.Json.Linq;

namespace EVMETOR.ESHOP5.WebApi.Common
{
    public partial class CommonController : BaseController
    {
        /// <summary>
        /// Saves the first file of the multipart request into ~/Photo/Item and returns its virtual
        /// path inside a "result" property. Unlike UpLoadFileMobbile, it takes no caller-supplied
        /// extension list or folder choice. Codes: 999 when no file is posted or anything throws,
        /// 22 when the type check fails, and 0 with the path on success.
        /// </summary>
        public JObject UpLoadFileMobbile2()
        {
            var outjson = new JObject();
            try
            {

                string strPath = "~/Photo/Item";

                // Files come from HttpContext.Current rather than from a bound parameter, so this
                // only works inside an ASP.NET request carrying a multipart body; without one, the
                // access throws and ends in the 999 catch.
                var fileCollections = System.Web.HttpContext.Current.Request.Files;

                if (fileCollections == null || fileCollections.Count <= 0)
                {
                    var result = new UploadError<int, string>(999, "请选择文件");
                    outjson.Add("result", JObject.FromObject(result));
                    return outjson;
                }

                // Any further files in the same request are ignored.
                var file = fileCollections[0];

                // GetMimeMapping derives the type from the file name's extension. Example:
                // photo.png maps to image/png and passes, logo.svg maps to image/svg+xml and is
                // rejected because it contains xml, and notes.txt maps to text/plain and fails the
                // first test.
                if (!System.Web.MimeMapping.GetMimeMapping(System.IO.Path.GetFileName(file.FileName)).StartsWith("image/", StringComparison.OrdinalIgnoreCase)
                    || System.Web.MimeMapping.GetMimeMapping(System.IO.Path.GetFileName(file.FileName)).IndexOf("xml", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    var result = new UploadError<int, string>(22, "文件格式不合法");
                    outjson.Add("result", JObject.FromObject(result));
                    return outjson;
                }

                // MapPath turns the ~/ virtual path into a physical folder under the application
                // root, and the folder is created on first use.
                if (!System.IO.Directory.Exists(System.Web.HttpContext.Current.Server.MapPath(strPath)))
                {
                    System.IO.Directory.CreateDirectory(System.Web.HttpContext.Current.Server.MapPath(strPath));
                }

                // The GUID is joined with no separator to the client's bare file name, so a.jpg
                // becomes a 36-character GUID followed by a.jpg, and two uploads with the same
                // name never overwrite each other.
                var newFileName = Guid.NewGuid().ToString() + System.IO.Path.GetFileName(file.FileName);

                file.SaveAs(System.Web.HttpContext.Current.Server.MapPath(strPath + "/" + newFileName));

                // The returned path keeps the ~/ prefix and the same separator used for saving, so
                // the client gets the virtual path rather than a physical one.
                outjson.Add("result", JObject.FromObject(new UploadSuccess<int, string>(0, strPath + "/" + newFileName)));
                return outjson;
            }
            catch (System.Exception)
            {
                // Exception details are dropped; any failure, such as a disk error or a missing
                // context, surfaces as code 999 with the same retry text.
                outjson.Add("result", JObject.FromObject(new UploadError<int, string>(999, "出现错误!请刷新页面重试!")));
                return outjson;
            }

        }

        /// <summary>
        /// Returns only a boolean: whatever ComAS.WapRegisterService returns, or false when it
        /// throws. Callers therefore cannot tell a refusal from an error.
        /// </summary>
        [HttpPost]
        public JObject WapRegisterService()
        {
            var outjson = new JObject();
            try
            {
                var b = ComAS.WapRegisterService();
                outjson.Add(new JProperty("success", b));
            }
            catch (Exception)
            {
                outjson.Add(new JProperty("success", false));
            }
            return outjson;
        }

        /// <summary>
        /// Works like UpLoadFileMobbile2 but is driven by two request values: relateType picks the
        /// subfolder and extension lists the file extensions the caller allows. Both must be
        /// non-blank before the file is examined, and each missing one yields code 999.
        /// </summary>
        public JObject UpLoadFileMobbile()
        {
            var outjson = new JObject();
            try
            {
                string strPath = "~/Photo/";

                // HttpRequest's indexer searches the query string, form, cookies and server
                // variables, so these values can arrive by any of those routes.
                var extension = System.Web.HttpContext.Current.Request["extension"] != null
                    ? System.Web.HttpContext.Current.Request["extension"].ToString()
                    : "";

                var relateType = System.Web.HttpContext.Current.Request["relateType"] != null
                    ? System.Web.HttpContext.Current.Request["relateType"].ToString()
                    : "";

                var fileCollections = System.Web.HttpContext.Current.Request.Files;


                if (string.IsNullOrWhiteSpace(relateType))
                {
                    var result = new UploadError<int, string>(999, "参数错误");
                    outjson.Add("result", JObject.FromObject(result));
                    return outjson;
                }
                if (string.IsNullOrWhiteSpace(extension))
                {
                    var result = new UploadError<int, string>(999, "参数错误");
                    outjson.Add("result", JObject.FromObject(result));
                    return outjson;
                }

                if (fileCollections == null || fileCollections.Count <= 0)
                {
                    var result = new UploadError<int, string>(999, "请选择文件");
                    outjson.Add("result", JObject.FromObject(result));
                    return outjson;
                }

                var file = fileCollections[0];

                // ext is the extension with every dot removed, e.g. photo.JPG gives JPG.
                var ext = System.IO.Path.GetExtension(file.FileName).Replace(".", "");

                // The extension test is a case-sensitive substring search in the caller's list.
                // With extension "jpg,png", a.png passes because "png" occurs in it, while a.PNG
                // fails. The blank-extension test comes first because IndexOf of an empty string
                // returns 0 and would otherwise count as found. The MIME checks then match
                // UpLoadFileMobbile2.
                if (string.IsNullOrWhiteSpace(System.IO.Path.GetExtension(file.FileName)) || extension.IndexOf(ext) < 0
                    || !System.Web.MimeMapping.GetMimeMapping(System.IO.Path.GetFileName(file.FileName)).StartsWith("image/", StringComparison.OrdinalIgnoreCase)
                    || System.Web.MimeMapping.GetMimeMapping(System.IO.Path.GetFileName(file.FileName)).IndexOf("xml", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    var result = new UploadError<int, string>(22, "文件格式不合法");

                    outjson.Add("result", JObject.FromObject(result));
                    return outjson;
                }

                // Only relateType "Item" changes the folder; any other non-blank value is accepted
                // and the file is saved directly under ~/Photo.
                switch (relateType)
                {
                    case "Item":
                        strPath += "Item";
                        break;
                    default:
                        break;
                }

                if (!System.IO.Directory.Exists(System.Web.HttpContext.Current.Server.MapPath(strPath)))
                {
                    System.IO.Directory.CreateDirectory(System.Web.HttpContext.Current.Server.MapPath(strPath));
                }

                // Uses the same naming scheme as UpLoadFileMobbile2: the GUID followed by the
                // original file name.
                var newFileName = Guid.NewGuid().ToString() + System.IO.Path.GetFileName(file.FileName);

                file.SaveAs(System.Web.HttpContext.Current.Server.MapPath(strPath + "/" + newFileName));

                outjson.Add("result", JObject.FromObject(new UploadSuccess<int, string>(0, strPath + "/" + newFileName)));
                return outjson;
            }
            catch (System.Exception)
            {
                outjson.Add("result", JObject.FromObject(new UploadError<int, string>(999, "出现错误!请刷新页面重试!")));
                return outjson;
            }

        }

        /// <summary>
        /// 获取中文拼音首字母
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public virtual QueryListResponseDTO<string> GetChineseCap([FromBody]JObject data)
        {
            var response = new QueryListResponseDTO<string>();
            try
            {
                // A body without chrstr still counts as an answer, returning a list with one empty
                // string rather than an empty list. A null body makes the indexer throw, which the
                // catch reports as success false with the exception text. The value is trimmed
                // before ComAS sees it.
                if (data["chrstr"] == null)
                {
                    response.data = new List<string>() { "" };
                    return response;
                }

                var resultList = ComAS.GetChineseCap(data["chrstr"].ToString().Trim());
                response.data.AddRange(resultList);

                return response;
            }
            catch (Exception ex)
            {
                response.success = false;
                response.message = ex.Message;
                return response;
            }
        }

        /// <summary>
        /// 获取供应商销售标识
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public virtual QueryListResponseDTO<Object> GetSelSupFlagBySupplierNo([FromBody]JObject data)
        {
            var response = new QueryListResponseDTO<Object>();
            try
            {
                // Unlike GetChineseCap, a missing supplierNo yields an empty list rather than a
                // list holding one blank entry; the supplier number is trimmed before the lookup.
                if (data["supplierNo"] == null)
                {
                    response.data = new List<Object>();
                    return response;
                }

                var resultList = ComAS.GetSelSupFlagBySupplierNo(data["supplierNo"].ToString().Trim());
                response.data.AddRange(resultList);

                return response;
            }
            catch (Exception ex)
            {
                response.success = false;
                response.message = ex.Message;
                return response;
            }
        }

        /// <summary>
        /// 获取颜色、尺码信息
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public virtual QueryListResponseDTO<Object> GetColorAndSizeInfo([FromBody]JObject data)
        {
            // The request body is never read here, so every caller gets the same
            // ComAS.GetColorAndSizeInfo result.
            var response = new QueryListResponseDTO<Object>();
            try
            {
                //获取颜色、尺码信息
                var resultList = ComAS.GetColorAndSizeInfo();
                response.data.AddRange(resultList);

                return response;
            }
            catch (Exception ex)
            {
                response.success = false;
                response.message = ex.Message;
                return response;
            }
        }

        /// <summary>
        /// 获取商品默认值信息
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public virtual QueryListResponseDTO<t_bd_item_setup> GetDefaultItemValue([FromBody]JObject data)
        {
            // As with GetColorAndSizeInfo, the body is ignored and the rows come straight from
            // ComAS.GetDefaultItemValue.
            var response = new QueryListResponseDTO<t_bd_item_setup>();
            try
            {
                var resultList = ComAS.GetDefaultItemValue();
                response.data.AddRange(resultList);

                return response;
            }
            catch (Exception ex)
            {
                response.success = false;
                response.message = ex.Message;
                return response;
            }
        }

        /// <summary>
        /// 根据商品编码获取颜色、尺码信息
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public virtual QueryListResponseDTO<Object> GetColorAndSizeByIteimNo([FromBody]JObject data)
        {
            var response = new QueryListResponseDTO<Object>();
            try
            {
                // Here a null body is tested explicitly, and a missing item_no is reported as a
                // failure with a message rather than as an empty list.
                if (data==null||data["item_no"] == null)
                {
                    response.success = false;
                    response.message = "请选择商品信息";
                    return response;
                }

                //获取颜色、尺码信息
                var resultList = ComAS.GetColorAndSizeByIteimNo(data["item_no"].ToString().Trim());
                response.data.AddRange(resultList);

                return response;
            }
            catch (Exception ex)
            {
                response.success = false;
                response.message = ex.Message;
                return response;
            }
        }

        /// <summary>
        /// 根据商品编码获取图片
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public virtual QueryOneResponseDTO<string> GetImgByIteimNo([FromBody]JObject data)
        {
            var response = new QueryOneResponseDTO<string>();
            try
            {
                // Uses the same guard as GetColorAndSizeByIteimNo; the single string from ComAS is
                // then returned as data without further checks.
                if (data == null || data["item_no"] == null)
                {
                    response.success = false;
                    response.message = "请选择商品信息";
                    return response;
                }

                //获取图片
                var img = ComAS.GetImgByItemNo(data["item_no"].ToString().Trim());
                response.data = img;

                return response;
            }
            catch (Exception ex)
            {
                response.success = false;
                response.message = ex.Message;
                return response;
            }
        }

        /// <summary>
        /// 手机获取颜色、尺码信息
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public virtual QueryListResponseDTO<Object> GetColorAndSizeByAppItemNo([FromBody]JObject data)
        {
            var response = new QueryListResponseDTO<Object>();
            try
            {
                // Uses the same guard and trimming as GetColorAndSizeByIteimNo; only the ComAS
                // method called differs.
                if (data == null || data["item_no"] == null)
                {
                    response.success = false;
                    response.message = "请选择商品信息";
                    return response;
                }

                //获取颜色、尺码信息
                var resultList = ComAS.GetColorAndSizeByAppItemNo(data["item_no"].ToString().Trim());
                response.data.AddRange(resultList);

                return response;
            }
            catch (Exception ex)
            {
                response.success = false;
                response.message = ex.Message;
                return response;
            }
        }

        /// <summary>
        /// 根据编码获取颜色、尺码信息
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public virtual QueryListResponseDTO<Object> GetColorAndSizeInfoAppEdit([FromBody]JObject data)
        {
            var response = new QueryListResponseDTO<Object>();
            try
            {
                // Uses the same guard and trimming as GetColorAndSizeByIteimNo, with
                // ComAS.GetColorAndSizeInfoAppEdit supplying the rows.
                if (data == null || data["item_no"] == null)
                {
                    response.success = false;
                    response.message = "请选择商品信息";
                    return response;
                }

                //获取颜色、尺码信息
                var resultList = ComAS.GetColorAndSizeInfoAppEdit(data["item_no"].ToString().Trim());
                response.data.AddRange(resultList);

                return response;
            }
            catch (Exception ex)
            {
                response.success = false;
                response.message = ex.Message;
                return response;
            }
        }

        /// <summary>
        /// 网格查询供应区域无分页
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public GridResponseDTO<SupplyAreaDTO> QueryGridSupplyAreas([FromBody]JObject data)
        {
            var response = new GridResponseDTO<SupplyAreaDTO>();
            try
            {

                if (data == null)
                {
                    response.success = false;
                    response.message = string.Format(Message.ArgNull, "data");
                    return response;
                }
                // Page "2", compared as text, returns an empty grid straight away. Paging is
                // cleared below, so page 1 already carries every row, and a grid asking for a
                // second page gets nothing more.
                if (data["page"] != null && data["page"].ToString() == "2")
                {
                    return response;

                }


                //每页多少行
                int? limit = data["rows"] != null ? data["rows"].ToObject<int?>() : default(int?);

                //从第几条开始
                int? start = data["page"] != null ? data["page"].ToObject<int?>() : default(int?);

                //后台强制屏蔽分页,以免影响导出
                limit = default(int?);


                // With start fixed at 0 and limit left null, ComAS gets an unpaged query. The page
                // and rows values read above must still convert to int; otherwise the conversion
                // throws into the catch.
                start = 0;





                //查询关键字
                var query = data["query"] == null ? "" : data["query"].ToObject<string>();

                // pid defaults to an empty string when the key is absent, while a key present with
                // JSON null converts to a null string.
                var pId = data["pid"] != null ? data["pid"].ToObject<string>() : "";

                //总记录数
                var total = 0;
                // The total count comes back through the out parameter but is not put in the
                // response; only rows are filled, and a null or empty result leaves rows as the
                // response created them.
                var detailInfos = ComAS.QuerySupplyAreas(pId, query, start, limit, out total);

                if (detailInfos != null && detailInfos.Count > 0)
                {
                    response.rows.AddRange(detailInfos);
                }

                return response;
            }
            catch (Exception ex)
            {
                response.success = false;
                response.message = ex.Message;
                return response;
            }
        }


        /// <summary>
        /// 网格查询客户区域无分页
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public GridResponseDTO<SupplyAreaDTO> QueryGridCustomerAreas([FromBody]JObject data)
        {
            // Follows the same flow as QueryGridSupplyAreas, including the early empty answer for
            // page 2 and the forced unpaged query. Only the ComAS call differs, and the rows are
            // still typed as SupplyAreaDTO.
            var response = new GridResponseDTO<SupplyAreaDTO>();
            try
            {

                if (data == null)
                {
                    response.success = false;
                    response.message = string.Format(Message.ArgNull, "data");
                    return response;
                }
                if (data["page"] != null && data["page"].ToString() == "2")
                {
                    return response;

                }


                //每页多少行
                int? limit = data["rows"] != null ? data["rows"].ToObject<int?>() : default(int?);

                //从第几条开始
                int? start = data["page"] != null ? data["page"].ToObject<int?>() : default(int?);

                //后台强制屏蔽分页,以免影响导出
                limit = default(int?);


                start = 0;





                //查询关键字
                var query = data["query"] == null ? "" : data["query"].ToObject<string>();

                var pId = data["pid"] != null ? data["pid"].ToObject<string>() : "";

                //总记录数
                var total = 0;
                var detailInfos = ComAS.QueryCustomerAreas(pId, query, start, limit, out total);

                if (detailInfos != null && detailInfos.Count > 0)
                {
                    response.rows.AddRange(detailInfos);
                }

                return response;
            }
            catch (Exception ex)
            {
                response.success = false;
                response.message = ex.Message;
                return response;
            }
        }

        /// <summary>
        /// 单据
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public virtual QueryListResponseDTO<BranchDTO> MQueryBranchesForSheet([FromBody]JObject data)
        {
            var response = new QueryListResponseDTO<BranchDTO>();

            try
            {
                // The checks below require tradeType and filterTradeType to be present as keys,
                // but this method never reads their values; each missing key fails with its own
                // ArgNull message.
                if (data == null)
                {
                    response.success = false;
                    response.message = string.Format(Message.ArgNull, "data");
                    return response;
                }

                //交易
                if (data["tradeType"] == null)
                {
                    response.success = false;
                    response.message = string.Format(Message.ArgNull, "tradeType");
                    return response;
                }

                //供应商要求交易
                if (data["filterTradeType"] == null)
                {
                    response.success = false;
                    response.message = string.Format(Message.ArgNull, "filterTradeType");
                    return response;
                }

                var queryParam = CreateQueryParamDic(data);

                //登录门店
                queryParam.Add("loginBranchNo", CurrentBranchNo);

                // loginBranchNo and loginTradeType come from CurrentBranchNo and Gvar.TradeType
                // rather than from the body.
                queryParam.Add("loginTradeType", Gvar.TradeType);

                // IsAreaLogin and CurrentAreaNo are passed alongside the parameters, so the same
                // body can return different branches depending on how the user logged in.
                var resultList = ComAS.MQueryBranchesForSheet(IsAreaLogin, CurrentAreaNo, queryParam);

                // Sorting by id here gives clients a fixed order whatever order ComAS returns.
                resultList = resultList.OrderBy(t => t.id).ToList();

                response.data.AddRange(resultList);

                return response;
            }
            catch (Exception ex)
            {
                response.success = false;
                response.message = ex.Message;
                return response;
            }
        }
        [HttpPost]
        public virtual QueryListResponseDTO<Object> MQuerySizeForSheet([FromBody]JObject data)
        {
            // query is optional, untrimmed and defaults to an empty string. A null body throws on
            // the indexer and is reported through the catch.
            var response = new QueryListResponseDTO<Object>();
            try
            {
                String query = "";
                if (data["query"] != null)
                {
                    query = data["query"].ToString();
                }
                var resultList = ComAS.GetSizeInfo(query);
                response.data.AddRange(resultList);

                return response;
            }
            catch (Exception ex)
            {
                response.success = false;
                response.message = ex.Message;
                return response;
            }
        }

        [HttpPost]
        public virtual QueryListResponseDTO<Object> MQueryColorForSheet([FromBody]JObject data)
        {
            // Mirrors MQuerySizeForSheet for colors, using ComAS.GetColorInfo.
            var response = new QueryListResponseDTO<Object>();
            try
            {
                String query = "";
                if (data["query"] != null)
                {
                    query = data["query"].ToString();
                }
                var resultList = ComAS.GetColorInfo(query);
                response.data.AddRange(resultList);

                return response;
            }
            catch (Exception ex)
            {
                response.success = false;
                response.message = ex.Message;
                return response;
            }
        }

        /// <summary>
        /// 查询商品信息
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public ResultResponse<MItemDTO> MQueryItemsOrOneItemBarcode([FromBody]JObject data)
        {
            var response = new ResultResponse<MItemDTO>();

            try
            {
                if (data == null)
                {
                    return response.SetError(string.Format(Message.ArgNull, "data"));
                }

                //商品
                var searchVal = data["searchVal"].ToObject<string>();

                //显示商品记录数
                var topNum = data["topNum"].ToObject<string>();

                // The row cap sent to ComAS comes from the database setting
                // ydgj_sheet_item_records, with "20" passed as the fallback, and not from the
                // topNum the client sent.
                String itemRecords = ConfigManager.GetDBConfig<String>("ydgj_sheet_item_records", "20");


                // supNo is the only optional key here. If searchVal, topNum or transNo is absent,
                // the indexer yields null, the ToObject call on it throws, and the catch turns
                // that into an error response.
                var supNo = data["supNo"] == null ? "" : data["supNo"].ToObject<string>();

                var transNo = data["transNo"].ToObject<string>();

                // itemNo, topNum and supNo are then set through the indexer rather than added, so
                // a value under the same key is replaced by the one set here.
                var queryParam = CreateQueryParamDic(data);

                //商品
                queryParam["itemNo"] = searchVal;

                //显示商品记录数
                queryParam["topNum"] = itemRecords;

                queryParam["supNo"] = supNo;

                //称重
                if (transNo == TransType.Scale.ToString())
                {
                    // measureFlag "1,2" is added only when transNo equals the enum member name
                    // that TransType.Scale.ToString() produces.
                    queryParam.Add("measureFlag", "1,2");
                }

                // The ComAS result replaces the local response object, so its error state and data
                // come entirely from the application service.
                response = ComAS.MQueryItemsOrOneItemBarcode(queryParam, CurrentOperId, CurrentBranchNo);


                return response;
            }
            catch (Exception ex)
            {
                // SetError is applied to whichever response object the method holds when the
                // exception occurs.
                response.SetError(ex.Message);
                return response;
            }
        }


        /// <summary>
        /// 查询商品和组合商品信息
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public QueryListResponseDTO<MItemDTO> MQueryItems([FromBody]JObject data)
        {
            // Handles parameters the same way as MQueryItemsOrOneItemBarcode, except that the
            // topNum from the body is used as the row cap and the result is a plain list.
            // searchVal, topNum and transNo are again required keys.
            var response = new QueryListResponseDTO<MItemDTO>();

            try
            {
                if (data == null)
                {
                    response.success = false;
                    response.message = string.Format(Message.ArgNull, "data");
                    return response;
                }

                //商品
                var searchVal = data["searchVal"].ToObject<string>();

                //显示商品记录数
                var topNum = data["topNum"].ToObject<string>();

                var supNo = data["supNo"] == null ? "" : data["supNo"].ToObject<string>();

                var transNo = data["transNo"].ToObject<string>();

                var queryParam = CreateQueryParamDic(data);

                //商品
                queryParam["itemNo"] = searchVal;

                //显示商品记录数
                queryParam["topNum"] = topNum;

                queryParam["supNo"] = supNo;

                //称重
                if (transNo == TransType.Scale.ToString())
                {
                    queryParam.Add("measureFlag", "1,2");
                }

                var resultInfos = ComAS.MQueryItems(queryParam, CurrentOperId, CurrentBranchNo);


                if (resultInfos != null && resultInfos.Count > 0)
                {
                    // Matches are ordered by item_no before they are added to data.
                    resultInfos = resultInfos.OrderBy(t => t.item_no).ToList();

                    response.data.AddRange(resultInfos);
                }
                else
                {
                    // With no match, data becomes null rather than an empty list, and message
                    // names the search value, e.g. 商品【A01】不存在！ for searchVal A01. success is left
                    // as set on construction, so clients must check data or message to spot this
                    // case.
                    response.data = null;
                    if (searchVal == "")
                    {
                        response.message = string.Format("不存在相应的商品！", searchVal);
                    }
                    else
                    {
                        response.message = string.Format("商品【{0}】不存在！", searchVal);
                    }
                }

                return response;
            }
            catch (Exception ex)
            {
                response.success = false;
                response.message = ex.Message;
                return response;
            }
        }

        /// <summary>
        /// 查询门店商品销售信息
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public QueryListResponseDTO<MSaleInfoDTO> MQueryItemSaleInfo([FromBody]JObject data)
        {
            var response = new QueryListResponseDTO<MSaleInfoDTO>();

            try
            {
                if (data == null)
                {
                    response.success = false;
                    response.message = string.Format(Message.ArgNull, "data");
                    return response;
                }

                //商品
                var itemNo = data["item_no"].ToObject<string>();

                //门店
                var branchNo = data["branch_no"].ToObject<string>();

                var queryParam = CreateQueryParamDic(data);


                // Keys already in the parameters built from the body take precedence; item_no and
                // branch_no read above are added only when those keys are missing.
                if (!queryParam.Keys.Contains("item_no"))
                {
                    queryParam.Add("item_no", itemNo);
                }

                if (!queryParam.Keys.Contains("branch_no"))
                {
                    // An empty branch_no falls back to CurrentBranchNo, while a missing branch_no
                    // key has already thrown in the ToObject call above.
                    queryParam.Add("branch_no", branchNo == "" ? CurrentBranchNo : branchNo);
                }

                var resultInfos = ComAS.MQueryItemSaleInfo(queryParam, CurrentOperId, CurrentBranchNo);


                if (resultInfos != null && resultInfos.Count > 0)
                {
                    response.data.AddRange(resultInfos);
                }
                else
                {
                    // An empty result again gives data null instead of an empty list, this time
                    // without a message.
                    response.data = null;
                }

                return response;
            }
            catch (Exception ex)
            {
                response.success = false;
                response.message = ex.Message;
                return response;
            }
        }
    }
}
