/*
 * Exposes web API actions over charge sheets stored as t_fm_charge_master and t_fm_charge_detail,
 * building on a generic sheet controller that is given a PBAppService. The query override turns
 * JSON request fields into a list of filter expressions and adds branch and supplier limits for
 * the current operator. The sort override maps a column name to a sort selector and direction.
 * ImportPB first calls UploadLicence, which saves the multipart upload under ~/UploadFiles and
 * checks each file's type and size, and then copies the accepted file into ~/ExportFiles/PB under
 * a timestamped name. QuerySupinfo looks up one supplier record by its number.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Fim;
using EVMETOR.ESHOP5.Application.Pur;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Pur.Contract;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web;
using System.Web.Http;
using System.IO;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Text;

namespace EVMETOR.ESHOP5.WebApi.Fim
{
    public class PBController : BaseSheetController<PBMasterDTO, PBDetailDTO, PBOrderDTO, t_fm_charge_master, t_fm_charge_detail>
    {
        public PBController() : base(new PBAppService())
        {
        }

        /// <summary>
        /// Appends conditions to the base list. Example: approved "true" keeps rows with
        /// approve_flag "1", "false" keeps all other rows, and a value that does not parse, such as
        /// "yes", adds no approval filter. A sheetAmt of "100" keeps rows with a non-null sheet_amt
        /// above 100, while "0", a negative value or a non-numeric value adds no amount filter.
        /// </summary>
        protected override List<Expression<Func<t_fm_charge_master, bool>>> CreateWhereExpression(JObject data)
        {
            var baseWheres = base.CreateWhereExpression(data);
            var approvedStr = data["approved"] != null ? data["approved"].ToString() : "";
            bool approved;

            if (bool.TryParse(approvedStr, out approved))
            {
                if (approved)
                {
                    baseWheres.Add((x => x.approve_flag == "1"));
                }
                else
                {
                    baseWheres.Add((x => x.approve_flag != "1"));
                }
            }
            // An empty customerNo string is treated like a missing field and adds no supplier
            // filter.
            if (data["customerNo"] != null)
            {
                var customerNo = data["customerNo"].ToObject<string>();
                if (!string.IsNullOrEmpty(customerNo))
                {
                    baseWheres.Add((m => m.supcust_no == customerNo));
                }
            }
            if (data["sheetAmt"] != null)
            {
                var sheetAmt = data["sheetAmt"].ToObject<string>();
                decimal sheetAmtm = 0;
                if (decimal.TryParse(sheetAmt, out sheetAmtm))
                {
                    if (sheetAmtm > 0)
                    {
                        baseWheres.Add((e => e.sheet_amt != null && e.sheet_amt > sheetAmtm));
                    }
                }
            }

            //门店只能看到当前分公司的
            if (this.CurrentOperId != "1001")
            {
                // Only operator 1001 skips this limit. For every other operator, the result is
                // narrowed to the supplier list built here. If the current branch is not found,
                // the list stays empty and the Contains condition matches no rows.
                var evmetorRepository = new EvmetorRepository();
                //获取当前门店号
                var curbran = evmetorRepository.t_bd_branch_info.Where(x => x.branch_no == CurrentBranchNo).FirstOrDefault();
                var sup = evmetorRepository.t_bd_supcust_info;
                var lstSupcust = new List<string>();
                if (curbran != null)
                {
                    //01 采购中心和供应商下小店使用
                    if (curbran.trade_type == "1" || curbran.branch_header != "0000")
                    {
                        // A branch whose trade_type is "1" uses its own branch_no as the grant
                        // key; any other branch uses its branch_header.
                        var _branchHeader = curbran.trade_type == "1" ? curbran.branch_no : curbran.branch_header;
                        //对应采购中心的小店
                        lstSupcust = sup.Where(x => x.branch_grant == _branchHeader && x.supcust_flag == "S").Select(x => x.supcust_no).DefaultIfEmpty("").ToList<string>();
                    }
                    else
                    {                        
                        //门店可以使用所有的供应商经营的商品
                        lstSupcust = sup.Where(x => x.branch_grant == "0000" && x.supcust_flag == "S").Select(x => x.supcust_no).DefaultIfEmpty("").ToList<string>();

                    }
                }
                //加入供应商条件中
                baseWheres.Add((x => lstSupcust.Contains(x.supcust_no)));
            }
            #region 供应商权限检查
            //供应商权限检查
          var   supplierNo = this.SupermarketWhereExpression();
            // The supplier list from SupermarketWhereExpression is added as a further condition
            // only when it has entries. A null or empty list leaves the earlier conditions as they
            // are.
            if (supplierNo != null && supplierNo.Count > 0)
            {
                baseWheres.Add((f => supplierNo.Contains(f.supcust_no)));
            }
            #endregion

            return baseWheres;
        }

        /// <summary>
        /// Returns null when sort is missing, empty or not one of the six listed names, so the
        /// caller decides the default order. asc is true only when order is exactly "asc"; a
        /// missing value or "ASC" gives descending order.
        /// </summary>
        protected override Expression<Func<PBOrderDTO, object>> CreateOrderByExpression(JObject data, out bool asc)
        {
            Expression<Func<PBOrderDTO, object>> orderBy = null;
            var sort = data["sort"] != null ? data["sort"].ToObject<string>() : "";
            var order = data["order"] != null ? data["order"].ToObject<string>() : "";
            asc = order == "asc";
            if (!String.IsNullOrEmpty(sort))
            {
                switch (sort)
                {
                    case "sheet_no":
                        orderBy = e => e.sheet_no;
                        break;
                    case "approved":
                        // Value-typed members are wrapped in an anonymous object, so the selector
                        // returns a reference type instead of a boxed value.
                        orderBy = e => new { approved = e.approved };
                        break;
                    case "sup_name":
                        orderBy = e => e.sup_name;
                        break;
                    case "oper_name":
                        orderBy = e => e.oper_name;
                        break;
                    case "oper_date":
                        orderBy = e => new { oper_date = e.oper_date };
                        break;
                    case "sheet_amt":
                        orderBy = e => new { sheet_amt = e.sheet_amt };
                        break;
                    default:
                        break;
                }
            }
            return orderBy;
        }

        //加载系统设置参数
        protected override void BuildSubOrderSystemSetting(JObject setting)
        {
            // The base settings are added first. JObject.Add throws when a property name already
            // exists, so none of these six names may also be added by the base method.
            base.BuildSubOrderSystemSetting(setting);
            setting.Add(new JProperty("printAfterApprove", _sheetAS.PrintAfterApprove));
            setting.Add(new JProperty("promptApproveAfterSave", _sheetAS.PromptApproveAfterSave));
            setting.Add(new JProperty("invalidSaveWhenLargeNum", _sheetAS.InvalidSaveWhenLargeNum));
            setting.Add(new JProperty("uploadFile", this._sheetAS.UploadFile));
            setting.Add(new JProperty("printBranch", this._sheetAS.PrintBranch));
            setting.Add(new JProperty("autoSave", this._sheetAS.AutoSave));
        }

        /// <summary>
        /// 判断上传的图片格式是否合法
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="fileExtension"></param>
        /// <param name="err"></param>
        /// <returns></returns>
        protected bool IsLicenceFileTypeValid(string fileName, ref string fileExtension, ref string err)
        {
            // The extension is lowercased before the comparison, so "scan.JPG" becomes ".jpg" and
            // is accepted. "a.gif" is rejected, and err then lists all four allowed extensions.
            // Both ref arguments are outputs only.
            fileExtension = Path.GetExtension(fileName).ToLower();
            List<string> acceptFileTypes = new List<string>();
            acceptFileTypes = new List<string>() { ".png", ".jpg", ".jpeg", ".bmp" };
            var result = acceptFileTypes.Contains(fileExtension);

            if (!result)
                err = string.Format(Message.InvalidImportedFileType, string.Join(",", acceptFileTypes.ToArray()));

            return result;
        }
        /// <summary>
        /// 缓存Server上传的某个图片
        /// </summary>
        /// <returns></returns>
        protected virtual async Task<UploadResult> UploadLicence()
        {
            UploadResult uploadResult = new UploadResult();

            // This check sits outside the try block, so a non-multipart request reaches the client
            // as an HTTP 415 status. It does not become a failed UploadResult.
            if (!Request.Content.IsMimeMultipartContent())
                throw new HttpResponseException(System.Net.HttpStatusCode.UnsupportedMediaType);

            try
            {
                string root = HttpContext.Current.Server.MapPath("~/UploadFiles");
                if (!Directory.Exists(root))
                {
                    Directory.CreateDirectory(root);
                }
                // The provider writes every file part to disk under root before the loop runs. The
                // type check then uses whatever file name the provider gave each saved file.
                var provider = new CustomMultipartFormDataStreamProvider(root);
                await Request.Content.ReadAsMultipartAsync(provider);
                foreach (MultipartFileData file in provider.FileData)
                {
                    string fileName = file.LocalFileName;

                    string trueFileName = Path.GetFileName(fileName);

                    string err = String.Empty;
                    string ex = String.Empty;
                    // The first rejected file ends the loop with a failure result. A file with the
                    // wrong type stays on disk, while an oversized file is deleted.
                    if (!IsLicenceFileTypeValid(trueFileName, ref ex, ref err))
                    {
                        uploadResult.success = false;
                        uploadResult.message = err;
                        return uploadResult;
                    }
                    else
                    {//判断文件的大小
                        FileInfo fileik = new FileInfo(fileName);
                        // The limit is 5 × 1024 × 1024 = 5,242,880 bytes; a file of exactly that
                        // size is accepted.
                        if (fileik.Length > 5 * 1024 * 1024)
                        {
                            File.Delete(fileName);
                            uploadResult.message = "您上传的文件过大,请上传小于5M的图片！";
                            uploadResult.success = false;
                            return uploadResult;
                        }
                    }
                    // When several files are posted, the extension and path of the last accepted
                    // file are kept. With no file parts, the result is success with no path set.
                    uploadResult.fileExtension = ex;
                    uploadResult.fileServerPath = fileName;
                }

                uploadResult.success = true;
                return uploadResult;
            }
            catch (Exception exception)
            {
                uploadResult.success = false;
                uploadResult.message = exception.Message;
                return uploadResult;
            }

        }

        /// <summary>
        /// 补货单导入
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public virtual async Task<HttpResponseMessage> ImportPB()
        {
            var response = this.ControllerContext.Request.CreateResponse();

            var result = new ImportResponseDTO<PIDetailDTO>();

            try
            {
                // Both success and failure are returned as JSON text with a text/html content
                // type. The saved upload is copied into this folder, and the new file name is sent
                // back in result.message.
                string savePath = HttpContext.Current.Server.MapPath("~/ExportFiles/PB");
                UploadResult uploadedResult = await this.UploadLicence();

                if (!uploadedResult.success)
                {
                    var responseStr = JObject.FromObject(uploadedResult).ToString();
                    response.Content = new StringContent(responseStr, System.Text.Encoding.UTF8, "text/html");
                    return response;
                }

                string fileName = uploadedResult.fileServerPath;
                string fileExtension = uploadedResult.fileExtension;
                string serverFileName = "";
                // 检验上传路径是否有效
                if (!File.Exists(fileName))
                {
                    result.message = "路径异常！";
                }
                // ToFileTime counts 100-nanosecond intervals, so two imports clash only if they
                // run within the same tick. If the target already exists, the copy is skipped, but
                // the same name is still returned.
                serverFileName = "PB_" + DateTime.Now.ToFileTime() + fileExtension;
                string root = savePath;
                string physicalFile = root + "\\" + serverFileName;

                if (!File.Exists(physicalFile))
                {
                    if (!Directory.Exists(root))
                    {
                        Directory.CreateDirectory(root);
                    }

                    // File.OpenWrite does not truncate an existing file. That is harmless here
                    // because this branch runs only when physicalFile does not exist yet. An empty
                    // source file leaves a zero-length copy.
                    using (FileStream fileStream = File.OpenWrite(physicalFile))
                    {
                        byte[] fileSourceData = File.ReadAllBytes(fileName);
                        if (fileSourceData != null && fileSourceData.Length > 0)
                        {
                            fileStream.Write(fileSourceData, 0, fileSourceData.Length);
                        }
                    }
                }
                
                result.message = serverFileName;
            }
            catch (Exception ex)
            {
                // Any failure while uploading, creating folders or copying is reported here as
                // success = false with the exception text.
                result.success = false;
                result.message = ex.Message;
            }

            var ResponseStr = JObject.FromObject(result).ToString();
            response.Content = new StringContent(ResponseStr, System.Text.Encoding.UTF8, "text/html");
            return response;
        }
        /// <summary>
        /// 查询供应商信息
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public QueryOneResponseDTO<t_bd_supcust_info> QuerySupinfo([FromBody] JObject data)
        {
            QueryOneResponseDTO<t_bd_supcust_info> queryOneResponse = new QueryOneResponseDTO<t_bd_supcust_info>();
            try
            {
                // Before calling the supply service, the method checks that the body and its
                // supcust_no field are present. A missing one is reported with the ArgNull message
                // naming that field.
                if (null == data)
                {
                    queryOneResponse.success = false;
                    queryOneResponse.message = String.Format(Message.ArgNull, "data");
                    return queryOneResponse;
                }

                if (null == data["supcust_no"])
                {
                    queryOneResponse.success = false;
                    queryOneResponse.message = String.Format(Message.ArgNull, "supcust_no");
                    return queryOneResponse;
                }

                ISupplyService _appService = new EVMETOR.ESHOP5.Domain.Pur.Implement.SupplyService();
                var supcust_no = data["supcust_no"].ToObject<string>();
                // The record from GetSupply is returned as it is. success is not set on this path,
                // so it keeps whatever value QueryOneResponseDTO starts with.
                queryOneResponse.data = _appService.GetSupply(supcust_no);
                return queryOneResponse;

            }
            catch (Exception exception)
            {
                // An exception from the service or from the string conversion clears data, so the
                // caller never gets a partial record along with the error message.
                queryOneResponse.success = false;
                queryOneResponse.message = exception.Message;
                queryOneResponse.data = null;
                return queryOneResponse;
            }
        }

    }
}
