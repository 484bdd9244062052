/*
 * Grid-level base controller that handles single-file uploads, checks upload extensions, serves
 * per-menu help text from XML files, and reports two shop feature flags. Upload saves multipart
 * content into the UploadFiles folder through CustomMultipartFormDataStreamProvider, then runs
 * each saved file through the overridable IsUploadFileTypeValid and deletes it when rejected.
 * GetBusinessDescription reads the menu-specific Description/{menu_id}.xml and the shared ALL.xml
 * and joins their node text into the response message. The two feature checks create a fresh
 * OperGrantService on each call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Data;
using System.Web.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.WebApi;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ISHOP4.BLL;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Admin.Contract;

namespace EVMETOR.ESHOP5.WebApi
{
    /// <summary>
    /// 业务控制层基类
    /// </summary>
    public class BaseGridController : BaseController
    {
	    /// <summary>
	    /// Reference to the same app service handed to BaseController; BaseDataController
	    /// subclasses keep their own typed copy of it.
	    /// </summary>
	    private BaseGridAppService _gridAS;

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="gridAS"></param>
	    public BaseGridController(BaseGridAppService gridAS)
            : base(gridAS)
        {
            _gridAS = gridAS;
        }

        /// <summary>
        /// 上传文件
        /// 
        /// 用于单个文件上传
        /// </summary>
        protected virtual async Task<UploadResult> Upload()
        {
            UploadResult result = new UploadResult();

            // Non-multipart requests are rejected with HTTP 415 before the try block, so this case
            // is thrown rather than returned as an UploadResult.
            if (!Request.Content.IsMimeMultipartContent())
            {
                throw new HttpResponseException(HttpStatusCode.UnsupportedMediaType);
            }

            try
            {
                // The folder is created on first use so the provider has somewhere to write.
                string uploadFolder = HttpContext.Current.Server.MapPath("~/UploadFiles");
                if (!Directory.Exists(uploadFolder))
                {
                    Directory.CreateDirectory(uploadFolder);
                }
                var provider = new CustomMultipartFormDataStreamProvider(uploadFolder);

                //读取文件数据，可以利用webForm的格式读取
                await Request.Content.ReadAsMultipartAsync<CustomMultipartFormDataStreamProvider>(provider);

                //仅支持单文件上传，不支持多文件上传
                foreach(MultipartFileData fileData in provider.FileData)
                {
                    // The file is already written to disk at this point, so a rejected type has to
                    // be removed from the upload folder.
                    string serverFullFileName = fileData.LocalFileName;

                    // Only the file name part of the stored path is checked, so the extension test
                    // applies to the name the file has on disk.
                    string name = Path.GetFileName(serverFullFileName);

                    string err = "";
                    string fileExtension = "";
                    if (!IsUploadFileTypeValid(name, ref fileExtension, ref err))
                    {
                        File.Delete(serverFullFileName);
                        result.success = false;
                        result.message = err;
                        return result;
                    }

                    // With several files in one request each accepted file overwrites these
                    // fields, so the result describes the last one.
                    result.fileExtension = fileExtension;
                    result.fileServerPath = serverFullFileName;
                }

                result.success = true;
                return result;
            }
            catch (Exception e)
            {
                result.success = false;
                result.message = e.Message;
                return result;
            }
        }
        /// <summary>
        /// 判断上传的文件类型是否符合限定类型
        /// 
        /// 默认情况下，支持EXCEL和TXT文件
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="fileExtension"></param>
        /// <param name="err"></param>
        /// <returns></returns>
        protected virtual bool IsUploadFileTypeValid(String fileName, ref String fileExtension, ref String err)
        {
            // Worked example: "Stock.XLSX" gives ".XLSX", which is trimmed and lowercased to
            // ".xlsx" for the match and returned as ".xlsx"; a name with no extension gives an
            // empty string, stays invalid, and err lists ".xls,.xlsx,.txt".
            fileExtension = Path.GetExtension(fileName);
            List<string> validFileExtension = new List<string>() { ".xls", ".xlsx", ".txt" };
            bool valid = false;
            if (!String.IsNullOrEmpty(fileExtension))
            {
                valid = validFileExtension.Contains(fileExtension.Trim().ToLower());
                // The value handed back is lowercased but not trimmed, unlike the value used for
                // the match.
                fileExtension = fileExtension.ToLower();
            }
            if (!valid)
            {
                err = string.Format(Message.InvalidImportedFileType, String.Join(",", validFileExtension.ToArray()));
            }
            return valid;
        }
        /// <summary>
        /// 判断上传的文件内容是否有误
        /// 
        /// 默认情况下始终返回成功
        /// </summary>
        /// <param name="dt"></param>
        /// <param name="err"></param>
        /// <returns></returns>
        protected virtual bool ValidateFileData(DataTable dt, ref String err)
        {
            //判断数据的合法性
            return true;
        }

        /// <summary>
        /// 根据菜单获取该菜单业务说明
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public virtual BaseResponseDTO GetBusinessDescription([FromBody]JObject data)
        { 
            BaseResponseDTO result = new BaseResponseDTO();

            try
            {
                #region 入参检核

                // Every failure path, including missing keys, a path outside the folder and
                // exceptions, returns the same no-description message.
                if (data == null)
                {
                    result.success = false;
                    result.message = "暂未提供相关说明！";
                    return result;
                }

                if (data["menu_id"] == null)
                {
                    result.success = false;
                    result.message = "暂未提供相关说明！";
                    return result;
                }
                if (data["sub_menu_id"] == null)
                {
                    result.success = false;
                    result.message = "暂未提供相关说明！";
                    return result;
                }

                #endregion

                string menu_id = data["menu_id"].ToObject<string>();
                string sub_menu_id = data["sub_menu_id"].ToObject<string>();
                string DscriPath = HttpContext.Current.Server.MapPath(Path.Combine("~", "Description"));
                if (!Directory.Exists(DscriPath))
                {
                    Directory.CreateDirectory(DscriPath);
                }

                // descriptionRoot ends with exactly one separator, so the prefix test below cannot
                // match a sibling folder whose name merely starts with Description.
                string descriptionRoot = Path.GetFullPath(DscriPath).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
                string specialfilepath = Path.GetFullPath(Path.Combine(DscriPath, menu_id + ".xml"));
                // A menu_id such as "..\x" resolves outside the Description folder and is refused;
                // the comparison ignores case.
                if (!specialfilepath.StartsWith(descriptionRoot, StringComparison.OrdinalIgnoreCase))
                {
                    result.success = false;
                    result.message = "暂未提供相关说明！";
                    return result;
                }
                // The shared file name is fixed, so it needs no containment check.
                string commonfilepath = Path.Combine(DscriPath, "ALL" + ".xml");
                bool isSpecialFileExist = File.Exists(specialfilepath);
                bool isCommonFileExist = File.Exists(commonfilepath);
                // The request fails only when neither file exists; either one alone is enough.
                if (isSpecialFileExist == false)
                {
                    if (isCommonFileExist == false)
                    {
                        result.success = false;
                        result.message = "暂未提供相关说明！";
                        return result;
                    }
                }

                StringBuilder bdSb = new System.Text.StringBuilder();

                if (isSpecialFileExist)
                {
                    //读取命名说明
                    EVMETOR.ESHOP5.Common.XmlHelper xh = new EVMETOR.ESHOP5.Common.XmlHelper(specialfilepath);
                    // For menu_id "12" and sub_menu_id "3" the node path passed to XmlHelper is
                    // "MENU12/MENU3".
                    string specialxmlnode = xh.GetXmlNodeText("MENU" + menu_id + "/MENU" + sub_menu_id);
                    if (!String.IsNullOrEmpty(specialxmlnode))
                    {
                        bdSb.Append(specialxmlnode);
                    }
                }

                if (isCommonFileExist)
                {
                    //读取公共说明
                    EVMETOR.ESHOP5.Common.XmlHelper xh = new EVMETOR.ESHOP5.Common.XmlHelper(commonfilepath);
                    string commonxmlnode = xh.GetXmlNodeText("ALL");
                    if (!String.IsNullOrEmpty(commonxmlnode))
                    {
                        bdSb.Append(commonxmlnode);
                    }
                }

                // The message holds the menu text followed directly by the shared text with no
                // separator; if both nodes are empty it is an empty string.
                result.message = bdSb.ToString();
                return result;

            }
            catch (Exception ex)
            {
                result.success = false;
                result.message = "暂未提供相关说明！";
                return result;
            }

        }



        /// <summary>
        /// 根据当前门店账户，是否启用微小店
        /// </summary>
        /// <returns></returns>
        public bool IsWxdEnabled()
        {
            IOperGrantService opserGrantService = new OperGrantService();
            // Enabled means GetWxdShopId returned a non-empty string.
            bool wxdEnabled = !String.IsNullOrEmpty(opserGrantService.GetWxdShopId());
            opserGrantService = null;
            return wxdEnabled;
        }

        /// <summary>
        /// 该应用是否支持微雅python
        /// </summary>
        /// <returns></returns>
        public bool IsWx3()
        {
            IOperGrantService opserGrantService = new OperGrantService();
            // The answer comes entirely from OperGrantService.IsWx3 on a new service instance.
            bool wx3Enabled = opserGrantService.IsWx3();
            opserGrantService = null;
            return wx3Enabled;
        }
    }
}
