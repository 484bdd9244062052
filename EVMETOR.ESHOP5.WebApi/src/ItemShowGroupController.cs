/*
 * Web API controller for item showcase groups (entity t_bd_tv_show_group), built on
 * BaseInfoController. The constructor hands the base class a new ItemShowGroupAppService, and
 * Export and QueryGroups read it back by casting BaseAS; GetAllGroup creates its own instance
 * instead. The two where-expression overrides turn request JSON into filter lists: a text search
 * over group_name and memo for DTO queries, and an exact group_id match for entity queries.
 * UpdateGroupPic stores an uploaded image under ~/Photo/Group and returns its web path. Each
 * action catches exceptions and reports them as success false with a message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Http;
using System.Web.Http;
using EVMETOR.ESHOP5.Application;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Common;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using System.Web;

namespace EVMETOR.ESHOP5.WebApi
{
    /// <summary>
    /// 商品橱窗分组
    /// </summary>
    public class ItemShowGroupController : BaseInfoController<ItemShowGroupYDTO, ItemShowGroupDTO, t_bd_tv_show_group>
    {

        /// <summary>
        /// grid 服务
        /// </summary>
        private GridCommonAppService _gridAS;
        private EVMETOR.ESHOP5.Domain.Admin.Implement.SysSettingService _sys;
        /// <summary>
        /// The service passed to the base constructor is the object later cast from BaseAS in
        /// Export and QueryGroups; with any other type there, those `as` casts would yield null.
        /// </summary>
        public ItemShowGroupController()
            : base(new ItemShowGroupAppService())
        {
            this._gridAS = new GridCommonAppService();
            this._sys = new EVMETOR.ESHOP5.Domain.Admin.Implement.SysSettingService();
        }

        #region  导出
        /// <summary>
        /// 导出
        /// </summary>
        /// <param name="data">json</param>
        [HttpPost]
        public virtual ExportResponseDTO Export([FromBody]JObject data)
        {
            ExportResponseDTO resp = new ExportResponseDTO();
            try
            {
                #region 合法性验证
                // Checks run in the order data, gridFlag, columns, and the first missing key is
                // the one named in the message.
                if (data == null)
                {
                    resp.success = false;
                    resp.message = string.Format(Message.ArgNull, "data");
                    return resp;
                }

                if (data["gridFlag"] == null)
                {
                    resp.success = false;
                    resp.message = string.Format(Message.ArgNull, "gridFlag");
                    return resp;
                }

                if (data["columns"] == null)
                {
                    resp.success = false;
                    resp.message = string.Format(Message.ArgNull, "columns");
                    return resp;
                }
                #endregion

                string responseFilePath = string.Empty;
                string message = string.Empty;
                // columns is deserialized into ExcelColumn entries that tell the service which
                // grid columns go into the file.
                List<ExcelColumn> columns = data["columns"].ToObject<List<ExcelColumn>>();
                
                if (data["query"] != null)
                {
                    string query = data["query"].ToObject<string>();
                }

                // Only reportName is forwarded in this dictionary; without reportName the service
                // receives an empty dictionary.
                Dictionary<string, JToken> query1 = new Dictionary<string, JToken>();
                if (data["reportName"] != null)
                {
                    query1.Add("reportName", data["reportName"].ToObject<string>());
                }
                bool? isAsc;
                // The base class derives the sort expression and direction from the request; isAsc
                // is a bool? and is passed on unchanged.
                var orderByExp = this.CreateOrderByExpression(data, out isAsc);

                var appService = this.BaseAS as ItemShowGroupAppService;
                // The same text filter used for grid queries (CreateQueryDTOWhereExpression)
                // limits which rows are exported.
                var queryCollection = this.CreateQueryDTOWhereExpression(data);
                // On failure the service reports its reason through message; on success
                // responseFilePath holds the generated file's location.
                var ok = appService.Export(queryCollection,columns, query1, orderByExp, isAsc, ref responseFilePath, ref message);
                if (!ok)
                {
                    resp.success = false;
                    resp.filePath = string.Empty;
                    resp.message = message;
                    return resp;
                }

                resp.filePath = responseFilePath;
                return resp;
            }
            catch (Exception ex)
            {
                resp.success = false;
                resp.message = ex.Message;
                return resp;
            }
        }
        #endregion



        /// <summary>
        /// 条件过滤表达式集合 by数据字典
        /// </summary>
        /// <param name="data">grid查询条件（json格式）</param>
        protected override List<Expression<Func<ItemShowGroupYDTO, bool>>> CreateQueryDTOWhereExpression(JObject data)
        {
            var listCon = new List<Expression<Func<ItemShowGroupYDTO, bool>>>();
            if (data != null)
            {
                // 传入参数
                if (data["query"] != null)
                {
                    // Example: query " red " is trimmed to "red" and keeps rows whose group_name
                    // or memo contains it; an all-blank query trims to empty, and the first clause
                    // then keeps every row.
                    string queryT = data["query"].ToObject<string>().Trim();
                    listCon.Add(e => string.IsNullOrEmpty(queryT) || e.group_name.Contains(queryT) || e.memo.Contains(queryT));
                }
            }
            return listCon;
        }


        /// <summary>
        /// web端得到所有分组，分级用
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpGet]
        public virtual QueryListResponseDTO<ItemShowGroupYDTO> GetAllGroup([FromBody]JObject data)
        {
            var resp = new QueryListResponseDTO<ItemShowGroupYDTO>();
            try
            {
                // A fresh service instance is used rather than BaseAS, and nothing from data is
                // read, so the whole list comes back unfiltered and unpaged.
                var appService = new ItemShowGroupAppService();
                resp.data = appService.GetAllVipLabel();

                return resp;
            }
            catch (Exception ex)
            {
                resp.success = false;
                // ex.ToString() sends the full exception text including the stack trace, where the
                // other actions send only ex.Message.
                resp.message = ex.ToString();
                return resp;
            }
        }

        /// <summary>
        /// 分组图片上传
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public BaseResponseDTO UpdateGroupPic()
        {
            // The upload is read straight from the current HTTP request rather than from a bound
            // parameter, so the action takes no arguments.
            var httpRequest = HttpContext.Current.Request;
            BaseResponseDTO resp = new BaseResponseDTO();
            try
            {
                if (httpRequest.Files.Count > 0)
                {
                    // The target folder is created on demand so that SaveAs below has a directory
                    // to write into.
                    string strPath = System.Web.HttpContext.Current.Server.MapPath("~/Photo/Group");

                    if (!System.IO.Directory.Exists(strPath))
                    {
                        System.IO.Directory.CreateDirectory(strPath);
                    }
                    // A GUID name keeps uploads from colliding and discards the client's file
                    // name, keeping only its extension.
                    var picName = Guid.NewGuid().ToString();
                    // Only the first file is stored; any further files in the same request are
                    // ignored.
                    var file = httpRequest.Files[0];

                    // GetExtension includes the dot: Logo.PNG gives ".png", and a name with no
                    // extension gives an empty string.
                    var extension = System.IO.Path.GetExtension(file.FileName).ToLower();
                    // The file is accepted only when the MIME type mapped from its extension
                    // starts with "image/" and is not an SVG type; the content itself is not inspected. A rejected file
                    // returns success false with no message.
                    if (!MimeMapping.GetMimeMapping(picName + extension).StartsWith("image/", StringComparison.OrdinalIgnoreCase)
                        || MimeMapping.GetMimeMapping(picName + extension).StartsWith("image/svg", StringComparison.OrdinalIgnoreCase))
                    {
                        resp.success = false;
                        return resp;
                    }

                    // Example: extension .png yields /Photo/Group/<guid>.png, the web path
                    // returned in message; MapPath turns the same path into the disk location.
                    string path = "/Photo/Group/" + picName + extension;
                    string picPath = System.Web.HttpContext.Current.Server.MapPath("~" + path);
                    file.SaveAs(picPath);

                    resp.success = true;
                    // On success message carries the saved path, not an error text.
                    resp.message = path;
                }
                else {
                    // With no file in the request, success is false and message stays unset.
                    resp.success = false;
                }
            }
            catch (Exception ex)
            {
                resp.success = false;
                resp.message = ex.Message;
            }
            return resp;
        }

        #region 编辑表达式重写

        /// <summary>
        /// 条件过滤表达式集合 by数据字典
        /// </summary>
        /// <param name="data">grid查询条件（json格式）</param>
        protected override List<Expression<Func<t_bd_tv_show_group, bool>>> CreateQueryEntityWhereExpression(JObject data)
        {
            List<Expression<Func<t_bd_tv_show_group, bool>>> filiterConditions = new List<Expression<Func<t_bd_tv_show_group, bool>>>();

            // Without group_id the list stays empty and no condition is added.
            if (data != null && data["group_id"] != null)
            {
                   // group_id is read as text and converted to decimal; text that is not a number
                   // makes Convert.ToDecimal throw.
                   decimal groupIdT = Convert.ToDecimal(data["group_id"].ToObject<string>().Trim());
                    // Only positive ids filter; 0 or a negative id adds no condition. Example:
                    // "12" becomes 12 and keeps rows where group_id == 12.
                    if(groupIdT >0)
                    {
                        filiterConditions.Add(t => t.group_id == groupIdT);

                    }
                
            }
                 
            return filiterConditions;
        }

        #endregion

        /// <summary>
        /// 得到该分组下所有分组（分级用）
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public QueryListResponseDTO<ItemShowGroupYDTO> QueryGroups([FromBody]JObject data)
        {
            QueryListResponseDTO<ItemShowGroupYDTO> resp = new QueryListResponseDTO<ItemShowGroupYDTO>();
            try
            {
                if (data == null)
                {
                    resp.success = false;
                    resp.message = string.Format(Message.ArgNull, "data");
                    return resp;
                }

                // A missing pid leaves pidT as an empty string, which is still passed to the
                // service.
                string pidT = string.Empty;
                if (data["pid"] != null)
                {
                    pidT = data["pid"].ToObject<string>();
                }
                var appService = this.BaseAS as ItemShowGroupAppService;
                // pidT goes to the service as text together with the current operator id.
                List<ItemShowGroupYDTO> ydtos = appService.QueryGroups(pidT, this.CurrentOperId);
                // A null or empty result leaves resp.data at the DTO's default value.
                if (ydtos != null && ydtos.Count > 0)
                {
                    resp.data = ydtos;
                }

                return resp;
            }
            catch (Exception ex)
            {
                resp.success = false;
                resp.message = ex.Message;
                return resp;
            }
        }

    }

}
