/*
 * Wraps a base business controller for purchase documents, adding access-scope values to most
 * requests before passing them on. For selection lists, sheet scanning, item lookup and batch
 * scanning, the request JSON gets the caller's branch, trade type, operator, supplier-visibility
 * flag and the global league settings, then goes to the base implementation. ImportData and
 * QueryDetails check their parameters, call the purchase application service directly, and build
 * the response messages, rows, totals and footers. JiaMengWhereExpression turns the global league
 * settings and the branch table into a predicate on a sheet master's branch_flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Web;
using System.Web.Hosting;
using System.Web.Http;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.Pur;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.Pur.Contract;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using EVMETOR.ESHOP5.PublicComponent;
using EVMETOR.ISHOP4.BLL;
using EVMETOR.ISHOP4.WEBSERVICE;
using EVMETOR.Common;

namespace EVMETOR.ESHOP5.WebApi.Pur
{
    /// <summary>
    /// 采购业务
    /// </summary>
    public abstract class PurchaseBusinessController<TMasterDTO, TDetailDTO, TOrderDTO, TItemDTO, TBarcodeDTO, TMaster, TDetail>
        : BaseFSBusinessController<TMasterDTO, TDetailDTO, TOrderDTO, TItemDTO, TBarcodeDTO, TMaster, TDetail>
        where TMasterDTO : BaseBusinessMasterDTO
        where TDetailDTO : BaseFSBusinessDetailDTO, new()
        where TItemDTO : BaseItemDTO
        where TBarcodeDTO : BaseBarcodeQtyDTO, new()
        where TMaster : BaseBusinessMaster, new()
        where TDetail : BaseBusinessDetail
    {
        IPOSetting _poSet;

        /// <summary>
        /// 采购业务控制器构造函数
        /// </summary>
        /// <param name="busAS">业务应用层对象</param>
        public PurchaseBusinessController(PurchaseBusinessAppService<TMasterDTO, TDetailDTO, TOrderDTO, TItemDTO, TBarcodeDTO, TMaster, TDetail> busAS)
            : base(busAS)
        { }

        /// <summary>
        /// 采购业务应用层成员
        /// </summary>
        protected PurchaseBusinessAppService<TMasterDTO, TDetailDTO, TOrderDTO, TItemDTO, TBarcodeDTO, TMaster, TDetail> PurAS
        {
            get
            {
                // The constructor only accepts a PurchaseBusinessAppService and hands it to the
                // base, so this cast holds as long as BaseAS is still the object passed in there.
                return (PurchaseBusinessAppService<TMasterDTO, TDetailDTO, TOrderDTO, TItemDTO, TBarcodeDTO, TMaster, TDetail>)BaseAS;
            }
        }

        /// <summary>
        /// 根据加盟体系，加盟联盟构建不同的过滤条件
        /// </summary>
        protected virtual System.Linq.Expressions.Expression<Func<t_pm_sheet_master, bool>> JiaMengWhereExpression()
        {
            // Checked before any repository is created, so this operator id never causes a
            // branch-table query.
            if (CurrentOperId == "1001")
            {
                return t => true; //如果是超级管理员 则不过滤
            }

            var g = GlobalContext.Gvar;
            var rep = new EvmetorRepository();

            #region 权限控制

            // In a league, only a branch whose BranchHeader is "0000" gets a filter; any other
            // league branch falls through to the unfiltered return at the end.
            if (g.IsBranchLeague) //加盟联盟
            {
                if (g.BranchHeader == "0000") //理事长盟 可以看店自己本部门+所有有上线的部门的单据
                {
                    // ToList runs the query now, so the returned expression captures an in-memory
                    // list. For example, with current branch "0001" and branches "0101" and "0102"
                    // whose branch_header is "0001", only sheets with branch_flag "0001", "0101"
                    // or "0102" pass.
                    var childBranches = rep.t_bd_branch_info.Where(b => b.branch_header.Equals(CurrentBranchNo) || b.branch_no.Equals(CurrentBranchNo)).Select(b => b.branch_no).ToList();
                    return t => childBranches.Contains(t.branch_flag);
                }
            }
            else if (CurrentBranchNo == "0000")
            {
                // For the non-league head office, every branch is visible except those with
                // trade_type "1" and those with trade_type "3" whose header is not "0000".
                var noChildBranches = rep.t_bd_branch_info.Where(b => b.trade_type == "1" || (b.trade_type == "3" && b.branch_header != "0000")).Select(b => b.branch_no).ToList();
                return t => !noChildBranches.Contains(t.branch_flag);
            }
            #endregion

            // Any other operator or branch, in or out of a league, gets no filtering.
            return t => true;
        }

        /// <summary>
        /// 获取选择项
        /// </summary>
        /// <param name="data">采购单据指定项选择条件索引(数据示例:{ "operid":"api", "sheettype":"00","isapproved":"True",  "isaudited":"False",  "isonway":"True"})</param>
        /// <returns>采购单据指定项</returns>
        public override GridResponseDTO<TItemDTO> LoadSelectItems(JObject data)
        {
            #region 权限控制
            // JObject.Add throws if the key already exists, so a request that already carries any
            // of these keys fails here. A null data also fails here.
            data.Add("branch_no", JToken.FromObject(this.CurrentBranchNo));
            data.Add("TradeType", JToken.FromObject(this.CurrentBranchTradeType));
            data.Add("OperId", JToken.FromObject(this.CurrentOperId));
            data.Add("IsSupVisible", JToken.FromObject(this.CurrentBranchSupVisible));

            // These two values come from the global context, not from the controller's per-request
            // branch properties.
            data.Add("BranchHeader", JToken.FromObject(GlobalContext.Gvar.BranchHeader));
            data.Add("IsBranchLeague", JToken.FromObject(GlobalContext.Gvar.IsBranchLeague));
            #endregion

            return base.LoadSelectItems(data);
        }

        /// <summary>
        /// 扫描采购单号插入明细
        /// </summary>
        /// <param name="data">扫描参数(数据示例:{"sheetno":"01052093","inType":"01","sheetType":"00","isapproved":"True","isaudited":"False","isonway":"True"})</param>
        /// <returns>插入的明细</returns>
        public override QueryOneResponseDTO<TDetailDTO> ScanInsert(JObject data)
        {
            #region 权限控制
            // Uses the same keys as LoadSelectItems, with the branch under "branch_no".
            data.Add("branch_no", JToken.FromObject(this.CurrentBranchNo));
            data.Add("TradeType", JToken.FromObject(this.CurrentBranchTradeType));
            data.Add("OperId", JToken.FromObject(this.CurrentOperId));
            data.Add("IsSupVisible", JToken.FromObject(this.CurrentBranchSupVisible));

            data.Add("BranchHeader", JToken.FromObject(GlobalContext.Gvar.BranchHeader));
            data.Add("IsBranchLeague", JToken.FromObject(GlobalContext.Gvar.IsBranchLeague));
            #endregion

            return base.ScanInsert(data);
        }

        /// <summary>
        /// 获取条码信息
        /// </summary>
        /// <param name="data">部分查询信息(数据示例:{"barcode":"006934001435","isonway":"False"})</param>
        /// <returns>指定条码所对应的商品信息</returns>
        public override GetItemsResponseDTO<TItemDTO> GetItems(JObject data)
        {
            #region 权限控制
            // Unlike LoadSelectItems and ScanInsert, the branch number goes under
            // "CurrentBranchNo" here.
            data.Add("CurrentBranchNo", JToken.FromObject(this.CurrentBranchNo));
            data.Add("TradeType", JToken.FromObject(this.CurrentBranchTradeType));
            data.Add("OperId", JToken.FromObject(this.CurrentOperId));
            data.Add("IsSupVisible", JToken.FromObject(this.CurrentBranchSupVisible));

            data.Add("BranchHeader", JToken.FromObject(GlobalContext.Gvar.BranchHeader));
            data.Add("IsBranchLeague", JToken.FromObject(GlobalContext.Gvar.IsBranchLeague));
            #endregion

            return base.GetItems(data);
        }

        /// <summary>
        /// 读取按条码扫描导入的明细
        /// </summary>
        /// <param name="data">扫描参数定义的JSON对象</param>
        /// <returns>扫描导入的明细</returns>
        [HttpPost]
        public override ImportResponseDTO<TDetailDTO> BatchScanInsert([FromBody]JObject data)
        {
            // The permission keys go into the nested scanParams object, not the top level. If
            // scanParams is missing, the Add calls below throw. If it is not a JSON object, this
            // cast throws.
            var scanParams = (JObject)data["scanParams"];
            //添加权限控制参数
            scanParams.Add("CurrentBranchNo", JToken.FromObject(this.CurrentBranchNo));
            scanParams.Add("TradeType", JToken.FromObject(this.CurrentBranchTradeType));
            scanParams.Add("OperId", JToken.FromObject(this.CurrentOperId));
            scanParams.Add("IsSupVisible", JToken.FromObject(this.CurrentBranchSupVisible));

            scanParams.Add("BranchHeader", JToken.FromObject(GlobalContext.Gvar.BranchHeader));
            scanParams.Add("IsBranchLeague", JToken.FromObject(GlobalContext.Gvar.IsBranchLeague));

            // scanParams was changed in place, so this writes the same object back under its key.
            data["scanParams"] = (JToken)scanParams;
            return base.BatchScanInsert(data);
        }

        /// <summary>
        /// 读取指定excel中的明细
        /// </summary>
        /// <param name="data">指定excel中明细使用的条件，格式为{fileServerPath:类似'file1.xls'的指定文件路径,columnMap:[{excelColName:'EXCEL中的列名',tableFieldName:'和EXCEL中列名对应的DTO字段名',defaultValue:'EXCEL中没有此列时指定默认值'},...],hasColumnHeader:bool,params:指定的其他查询参数}</param>
        /// <returns>指定excel中的明细</returns>
        public override ImportResponseDTO<TDetailDTO> ImportData(JObject data)
        {
            #region 验证参数
            // Created first so that each validation failure can return it with success set to
            // false.
            ImportResponseDTO<TDetailDTO> res = new ImportResponseDTO<TDetailDTO>();

            // Only the null check runs before the permission keys are added. The other
            // required-field checks come after, so a request that fails them has still been
            // extended.
            if (data == null)
            {
                res.success = false;
                res.message = string.Format(Message.ArgNull, "data");
                return res;
            }
            #region 权限控制
            data.Add("branch_no", JToken.FromObject(this.CurrentBranchNo));
            data.Add("TradeType", JToken.FromObject(this.CurrentBranchTradeType));
            data.Add("OperId", JToken.FromObject(this.CurrentOperId));
            data.Add("IsSupVisible", JToken.FromObject(this.CurrentBranchSupVisible));

            data.Add("BranchHeader", JToken.FromObject(GlobalContext.Gvar.BranchHeader));
            data.Add("IsBranchLeague", JToken.FromObject(GlobalContext.Gvar.IsBranchLeague));
            #endregion

            if (data["fileServerPath"] == null)
            {
                res.success = false;
                res.message = string.Format(Message.ArgNull, "fileServerPath");
                return res;

            }

            if (data["columnMaps"] == null)
            {
                res.success = false;
                res.message = string.Format(Message.ArgNull, "columnMap");
                return res;
            }

            // The three checks run in order, and the first missing field is the only one reported.
            if (data["hasColumnHeader"] == null)
            {
                res.success = false;
                res.message = string.Format(Message.ArgNull, "hasColumnHeader");
                return res;
            }
            #endregion

            //导出文件目录
            string exportPath = System.Web.HttpContext.Current.Server.MapPath("~/ExportFiles");

            #region 提取查询条件值
            //提取上传到服务器的物理文件名
            string fileServerPath = data["fileServerPath"].ToObject<string>();

            //提取列对照表
            List<ImportColumnMap> columnMaps = data["columnMaps"].ToObject<List<ImportColumnMap>>();

            //提取是否有列标题
            bool hasColumnHeader = data["hasColumnHeader"].ToObject<bool>();

            //提取分支机构编号
            string brnano = data["branchNo"] != null ? data["branchNo"].ToObject<string>() : CurrentBranchNo;

            //提取其他查询条件
            Dictionary<string, object> fixParams = CreateQueryParamDic(data);
            #endregion

            //如果指定了分支机构编号所在的参数名，则从该参数中提取分支机构编号
            dynamic branchNoParam = fixParams.ContainsKey("branchNoParam") ? ((dynamic)fixParams["branchNoParam"]).ToObject<string>() : "";
            // Branch precedence for the import is: the parameter named by branchNoParam, then
            // data["branchNo"], then the current branch. For example,
            // {"branchNoParam":"d_branch","d_branch":"0102"} makes brnano "0102".
            if (!string.IsNullOrEmpty(branchNoParam))
            {
                brnano = fixParams[branchNoParam].ToObject<string>();
            }

            //注入权限控制参数
            fixParams["CurrentBranchNo"] = this.CurrentBranchNo;
            // The indexer overwrites any value the client sent for these keys; Add on the JObject
            // above would have thrown instead.
            fixParams["TradeType"] = this.CurrentBranchTradeType;
            fixParams["OperId"] = this.CurrentOperId;
            fixParams["IsSupVisible"] = this.CurrentBranchSupVisible;

            fixParams["BranchHeader"] = GlobalContext.Gvar.BranchHeader;
            fixParams["IsBranchLeague"] = GlobalContext.Gvar.IsBranchLeague;

            // Area login values are added only on this import path.
            fixParams["IsAreaLogin"] = this.IsAreaLogin;
            fixParams["CurrentAreaNo"] = this.CurrentAreaNo;

            //提取本次导入有哪些行是无效的的列表
            List<string> invalidRow;
            //登记本次导入有哪些行是无效的的说明
            string invalidRowMessage = string.Empty;
            //登记EXCEL数据包中其他无效的数据（页签、合计行等）
            string otherInvalidMessage = string.Empty;
            // Returns the valid detail rows plus three outputs: the invalid rows, a message about
            // other invalid content such as sheets or total rows, and a description of the invalid
            // rows. The export directory is passed in as well.
            List<TDetailDTO> details = ((PurchaseBusinessAppService<TMasterDTO, TDetailDTO, TOrderDTO, TItemDTO, TBarcodeDTO, TMaster, TDetail>)
                PurAS).GetImportData(fileServerPath, hasColumnHeader, columnMaps, brnano, fixParams, this.CurrentOperId, this.CurrentBranchNo, out invalidRow, out otherInvalidMessage, exportPath, out invalidRowMessage);

            #region 验证查询结果

            //此时可能有忽略的记录，其中可能包含两种状况，1：整个文件都没有读取到有效数据的行 2：部分记录因不符合规则，所以没有返回，这两种情况都是正常情况
            if (details == null || details.Count == 0)
            {
                // success is not set to false, so an import with no valid rows still returns with
                // whatever success value the response starts with.
                res.message = string.Format("导入文件中都为无效记录，没有数据导入，请确认！");

                if (!string.IsNullOrWhiteSpace(otherInvalidMessage))
                {
                    res.message += otherInvalidMessage;
                }
            }
            else
            {
                res.details.AddRange(details);
            }

            //如果确实有读取到无效的行的报告，则返回
            if (invalidRow.Count > 0)
            {
                //如果是整个文件都没有读取到有效数据的行，添加提示
                if (details.Count == 0)
                {
                    // When every row is invalid, the message matches the empty-result message
                    // above and leaves out the per-row description.
                    res.message = string.Format("导入文件中都为无效记录，没有数据导入，请确认！");

                    if (!string.IsNullOrWhiteSpace(otherInvalidMessage))
                    {
                        res.message += otherInvalidMessage;
                    }
                }
                else
                {
                    // For example, 8 valid and 2 invalid rows give "成功导入8个记录，2个记录无效，没有导入！". Any
                    // other-invalid message is appended, then "|" and the per-row description.
                    res.message = string.Format("成功导入{0}个记录，{1}个记录无效，没有导入！", details.Count, invalidRow.Count);

                    if (!string.IsNullOrWhiteSpace(otherInvalidMessage))
                    {
                        res.message += otherInvalidMessage;
                    }

                    res.message += "|" + invalidRowMessage;
                }
            }

            #endregion

            // Valid rows are returned in res.details, and the outcome summary is in res.message.
            return res;
        }

        /// <summary>
        /// 查询明细
        /// </summary>
        /// <param name="data">查询明细传递的参数。数据格式为：data={sheetNo:'01060002',sheetType:'10'}</param>
        /// <returns>明细列表</returns>
        [HttpPost]
        public override GridResponseDTO<TDetailDTO> QueryDetails([FromBody]JObject data)
        {
            #region 验证传入参数

            GridResponseDTO<TDetailDTO> res = new GridResponseDTO<TDetailDTO>();
            // Every exception inside, including a missing gridPattern, becomes a failed response
            // carrying the exception message.
            try
            {
                //验证传入参数
                #region

                if (data == null)
                {
                    res.success = false;
                    res.message = string.Format(Message.ArgNull, "data");
                    return res;
                }
                if (data["sheetNo"] == null)
                {
                    res.success = false;
                    res.message = string.Format(Message.ArgNull, "sheetNo");
                    return res;
                }
                // rows and page must be present even when loadAll is set, although loadAll later
                // discards them.
                if (data["rows"] == null)
                {
                    res.success = false;
                    res.message = string.Format(Message.ArgNull, "rows");
                    return res;
                }
                if (data["page"] == null)
                {
                    res.success = false;
                    res.message = string.Format(Message.ArgNull, "page");
                    return res;
                }
                #endregion

                string branchNo = string.Empty;
                // When branchNo is absent it stays empty and is passed to GetDetails as an empty
                // string.
                if (data["branchNo"] != null)
                {
                    branchNo = data["branchNo"].ToObject<string>();
                }

                //提取编号传入参数
                #region

                //单号
                string sheetNo = data["sheetNo"].ToObject<string>();

                //记录数
                int? rows = data["rows"].ToObject<int?>();
                //页码
                int? page = data["page"].ToObject<int?>();
                //提取是否加载全部数据的标志

                bool loadAll = data["loadAll"] != null ? data["loadAll"].ToObject<bool>() : false;
                // Null paging values are passed to GetDetails when the request asks for all rows.
                if (loadAll)
                {
                    rows = null;
                    page = null;
                }
                #endregion

                //提取排序条件
                string sort = data["sort"] != null ? data["sort"].ToObject<string>() : null;
                string order = data["order"] != null ? data["order"].ToObject<string>() : null;

                bool sortAsc = true;
                // Sorting is descending only when a sort field is given and order is exactly
                // "desc". Any other order value, or no sort field, means ascending.
                if (!string.IsNullOrEmpty(sort) && order == "desc") sortAsc = false;

                //提取是否查询凭证类型
                string isVouher = data["isVoucher"] != null ? data["isVoucher"].ToObject<string>() : "0";
                #endregion

                #region  查询返回数据
                //提取所有其他查询参数明细表
                Dictionary<string, object> otherParams = CreateQueryParamDic(data); //构造查询参数dic

                List<TDetailDTO> dtos = new List<TDetailDTO>();

                int totalCount = 0;

                //读取明细对象

                dtos = PurAS.GetDetails(otherParams, sheetNo, branchNo, page, rows, sort, sortAsc, out totalCount);

                #endregion

                // gridPattern is required, but it is not among the checked fields. A missing value
                // throws here and is reported by the catch below.
                string strGridPattern = data["gridPattern"].ToObject<string>();
                GridPattern gridPattern;
                // Enum.TryParse here is case-sensitive and also accepts numeric strings, so "1"
                // parses even if no name matches.
                if (!Enum.TryParse(strGridPattern, out gridPattern)) { res.success = false; res.message = string.Format("gridPattern类型无效！"); return res; }

                //根据查看范围构建明细
                dtos = this.CovertDetailDTOsForGridPattern(dtos, strGridPattern);

                if (isVouher == "1")
                {
                    // The voucher filter runs after the rows are reshaped for the grid pattern,
                    // and keeps only rows whose barcode_format is "2".
                    dtos = dtos.Where(detail => detail.barcode_format == "2").ToList();
                }

                // The sort is applied again after reshaping and filtering, because those steps can
                // change the row set and order.
                dtos = base.ReSortDetail(dtos, gridPattern, sort, sortAsc);

                if (loadAll)
                {
                    // When loading all rows, the total is the count after reshaping and voucher
                    // filtering. Otherwise it stays the count GetDetails reported, before that
                    // filtering.
                    totalCount = dtos.Count;
                }

                if (dtos.Count > 0)
                {
                    //构造结果集
                    var ents = dtos;

                    res.rows.AddRange(ents);

                    //线上服务需查询序列号
                    if (data["systype"] != null && ((dynamic)data["systype"]).ToString().Trim() == "MP" && ((dynamic)data["systype"]).ToString().Trim() == "MP")
                    {
                        // Built from the already filtered rows. otherInfo is set only when the
                        // result is non-empty.
                        var serial = GetDetailOfBarodesQty(dtos, isVouher);
                        if (serial != null && serial.Count > 0)  //如果有凭证的话传递过去
                        {
                            res.otherInfo = serial;
                        }
                    }

                }

                res.total = totalCount;

                //生成页脚明细
                var footers = PurAS.GetFooterDTO(dtos);

                // Footers are computed from the final, filtered rows, and are added even when
                // there are no rows.
                res.footer.AddRange(footers);

                return res;

            }
            catch (Exception ex) //如果发生异常，返回错误信息
            {
                // The partly filled response is returned, so rows or total set before the
                // exception stay in it.
                res.success = false;
                res.message = ex.Message;
                return res;
            }
        }
    }
}
