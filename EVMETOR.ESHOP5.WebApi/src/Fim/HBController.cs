/*
 * Serves a charge sheet grid and branch lookups over Web API. It narrows the sheet query by
 * approval, store visibility, customer and minimum amount, and maps sort names to order
 * expressions. It adds sheet-specific settings to the shared settings object. Its two POST
 * endpoints validate the JSON body, pass its fields and the current login context to HBAppService,
 * and wrap the result in a response DTO. Failures set success to false with a message rather than
 * throwing to the client.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.Fim;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using EVMETOR.ESHOP5.PublicComponent;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Web.Http;
using Newtonsoft.Json.Linq;

namespace EVMETOR.ESHOP5.WebApi.Fim
{
    public class HBController : BaseSheetController<HBMasterDTO, HBDetailDTO, HBOrderDTO,
        t_fm_charge_master, t_fm_charge_detail>
    {
        /// <summary>
        /// The service passed to the base constructor is the one HBSRV later casts BaseAS back to,
        /// so the branch endpoints can reach its branch-specific methods.
        /// </summary>
        public HBController() : base(new HBAppService()) { }
        protected HBAppService HBSRV
        {
            get { return (HBAppService)BaseAS; }
        }

        protected override List<Expression<Func<t_fm_charge_master, bool>>> CreateWhereExpression(JObject data)
        {
            var lstWhere = base.CreateWhereExpression(data); //call base method.

            //扩展：已审核、未审核查询
            bool approved;
            // A missing or unparseable approved value adds no filter; bool.TryParse accepts "true"
            // or "false" in any case.
            if (data["approved"] != null && bool.TryParse(data["approved"].ToString(), out approved))
            {
                // Approved means approve_flag is exactly "1"; unapproved is anything else, so rows
                // with other flag values or no flag count as unapproved.
                if (approved)
                    lstWhere.Add(x => x.approve_flag == "1");
                else
                    lstWhere.Add(x => x.approve_flag != "1");
            }

            //只能看得到自己店的查询
            if (CurrentOperId != "1001")
            {
                #region 查询子店或者父店
                // Visibility filtering is skipped entirely for operator "1001"; every other
                // operator gets either an include or an exclude list built from the branch table.
                var entity = new EvmetorRepository();
                // Self-join: each branch of trade type "1" is paired with every branch whose first
                // four characters equal its number. For example, "0001" pairs with "0001" and
                // "000105", giving those numbers.
                var querlstParent = entity.t_bd_branch_info.Join(entity.t_bd_branch_info, a => a.branch_no, b => b.branch_no.Substring(0, 4), (a, b) => new { a, b }).Where(h => h.a.trade_type == "1").Select(h => h.b.branch_no);
                if (CurrentBranchTradeType == "1")
                {
                    // When the current branch is itself of trade type "1", keep only numbers under
                    // the current branch's own prefix.
                    querlstParent = querlstParent.Where(a => a.StartsWith(CurrentBranchNo));
                }
                var lstParent = new List<string>();
                // Any() and ToList() each run the query, and lstParent stays empty when nothing
                // matches.
                if (querlstParent.Any())
                {
                    lstParent = querlstParent.ToList();
                }
                var lstChild = new List<string>();
                // Branches whose header is one of the numbers above, excluding trade type "5".
                var querlstChild = entity.t_bd_branch_info.Where(a => a.trade_type != "5" && lstParent.Contains(a.branch_header)).Select(a => a.branch_no);
                // Each such branch is expanded again to every branch sharing its number as a
                // four-character prefix, so lstChild holds the sub-branches of those branches.
                querlstChild = querlstChild.Join(entity.t_bd_branch_info, a => a, b => b.branch_no.Substring(0, 4), (a, b) => b.branch_no);
                if (querlstChild.Any())
                {
                    lstChild = querlstChild.ToList();
                }
                #endregion

                // The global league flag picks the direction. It either keeps only sheets whose
                // supcust_no is in lstChild, or drops them. With an empty lstChild, the first
                // returns nothing and the second drops nothing.
                bool isBranchLeague = GlobalContext.Gvar.IsBranchLeague;
                if (isBranchLeague)
                {
                    lstWhere.Add(e => lstChild.Contains(e.supcust_no));

                }
                else
                {
                    lstWhere.Add(e => !lstChild.Contains(e.supcust_no));
                }
            }
            if (data["customerNo"] != null)
            {
                // A null or empty customer number adds no filter.
                var customerNo = data["customerNo"].ToObject<string>();
                if (!string.IsNullOrEmpty(customerNo))
                {
                    lstWhere.Add(m => m.supcust_no == customerNo);
                }
            }

            //加入单据金额
            if (data["sheetAmt"] != null)
            {
                var sheetAmt = data["sheetAmt"].ToObject<string>();
                decimal sheetAmtm = 0;
                // A non-numeric or non-positive amount adds no filter. The comparison is strict
                // and rows without sheet_amt are dropped, so "100" keeps 100.01 but not 100.
                if (decimal.TryParse(sheetAmt, out sheetAmtm))
                {
                    if (sheetAmtm > 0)
                    {
                        lstWhere.Add(e => e.sheet_amt != null && (decimal)e.sheet_amt > sheetAmtm);
                    }
                }
            }

            return lstWhere;
        }
        /// <summary>
        /// asc is true only for the exact string "asc"; a missing order, "desc" or "ASC" all mean
        /// descending. A missing or unrecognised sort name returns null.
        /// </summary>
        protected override Expression<Func<HBOrderDTO, object>> CreateOrderByExpression(JObject data, out bool asc)
        {
            Expression<Func<HBOrderDTO, object>> orderBy = null;
            var sortName = data["sort"] != null ? data["sort"].ToObject<string>() : "";
            var sortOrder = data["order"] != null ? data["order"].ToObject<string>() : "";
            asc = (sortOrder == "asc");

            if (!string.IsNullOrEmpty(sortName))
            {
                switch (sortName)
                {
                    case "sheet_no":
                        orderBy = e => e.sheet_no; break;
                    case "approved":
                        orderBy = e => new { approved = e.approved };

                        break;
                    case "branch_name":
                        orderBy = e => e.branch_name; break;
                    case "oper_date":
                        orderBy = e => new { oper_date = e.oper_date }; break;
                    case "sheet_amt":
                        orderBy = e => new { sheet_amt = e.sheet_amt }; break;
                    default: break;
                }
            }
            return orderBy;
        }
        protected override void BuildSubOrderSystemSetting(JObject setting)
        {
            //调用父方法
            base.BuildSubOrderSystemSetting(setting);

            // These go into the same object the base method filled. JObject.Add throws on a
            // property name that is already present, so these names must stay distinct from the
            // base ones.
            setting.Add(new JProperty("printAfterApprove", _sheetAS.PrintAfterApprove));
            setting.Add(new JProperty("promptApproveAfterSave", _sheetAS.PromptApproveAfterSave));
            setting.Add(new JProperty("invalidSaveWhenLargeNum", _sheetAS.InvalidSaveWhenLargeNum));
            setting.Add(new JProperty("printBranch", _sheetAS.PrintBranch));
            setting.Add(new JProperty("autoSave", _sheetAS.AutoSave));
        }
        [HttpPost]
        public GridResponseDTO<BranchDTO> QueryBranches([FromBody]JObject data)
        {
            var pageSizeResult = new GridResponseDTO<BranchDTO>();
            try
            {
                #region check param               
                // Required keys are checked in this order and the first missing one ends the call,
                // so only one missing key is reported at a time.
                if (data == null)
                {
                    pageSizeResult.success = false;
                    pageSizeResult.message = string.Format(Message.ArgNull, "data");
                    return pageSizeResult;
                }
                if (data["rows"] == null)
                {
                    pageSizeResult.success = false;
                    pageSizeResult.message = string.Format(Message.ArgNull, "rows");
                    return pageSizeResult;
                }
                if (data["page"] == null)
                {
                    pageSizeResult.success = false;
                    pageSizeResult.message = string.Format(Message.ArgNull, "page");
                    return pageSizeResult;
                }


                if (data["tradeType"] == null)
                {
                    pageSizeResult.success = false;
                    pageSizeResult.message = string.Format(Message.ArgNull, "tradeType");
                    return pageSizeResult;
                }

                if (data["filterTradeType"] == null)
                {
                    pageSizeResult.success = false;
                    pageSizeResult.message = string.Format(Message.ArgNull, "filterTradeType");
                    return pageSizeResult;
                }

                if (data["clsNo"] == null)
                {
                    pageSizeResult.success = false;
                    pageSizeResult.message = string.Format(Message.ArgNull, "clsNo");
                    return pageSizeResult;
                }

                #endregion

                // ToObject<int?> turns a JSON null into null rather than failing.
                int? rows = data["rows"].ToObject<int?>();
                int? page = data["page"].ToObject<int?>();

                // loadAll nulls both paging values, so the service is asked for every matching
                // branch.
                bool loadAll = data["loadAll"] != null ? data["loadAll"].ToObject<bool>() : false;
                //如果查询全部则页数定义为null
                rows = loadAll ? null : rows;
                page = loadAll ? null : page;

                string query = data["query"] == null ? "" : data["query"].ToObject<string>();
                string tradeType = data["tradeType"] == null ? "" : data["tradeType"].ToObject<string>();
                string filterTradeType = data["filterTradeType"] == null ? "" : data["filterTradeType"].ToObject<string>();
                string clsNo = data["clsNo"] == null ? "" : data["clsNo"].ToObject<string>();

                if (data["status"] != null) { data["status"].ToObject<string>(); };
                // When chainStoreType is absent, it defaults to "0".
                string chainStoreType = data["chainStoreType"] == null ? "0" : data["chainStoreType"].ToObject<string>();
                string currentBranchTradeType = CurrentBranchTradeType;
                int total = 0;
                List<BranchDTO> lstData = new List<BranchDTO>();
                // total is filled by the service through the ref parameter.
                lstData = HBSRV.QueryBranches(CurrentBranchNo, currentBranchTradeType, IsAreaLogin, CurrentAreaNo, clsNo, tradeType, filterTradeType, query, page, rows, ref total, CurrentOperId, chainStoreType);
                // This sort is done in memory on the rows already returned, so it orders only
                // within the current page.
                lstData = lstData.OrderBy(t => t.id).ToList();
                if (loadAll)
                {
                    // With no paging, the total is simply the number of rows returned, overriding
                    // what the service reported.
                    total = lstData.Count;
                }

                // When there are no rows, the response keeps its initial row list and only the
                // total is set.
                if (lstData != null && lstData.Count > 0)
                    pageSizeResult.rows.AddRange(lstData);

                pageSizeResult.total = total;

                return pageSizeResult;

            }
            catch (Exception ex)
            {
                pageSizeResult.success = false;
                pageSizeResult.message = ex.Message;
                return pageSizeResult;
            }

        }

        [HttpPost]
        public QueryOneResponseDTO<BranchDTO> QueryBranchById([FromBody]JObject data)
        {
            var oneRet = new QueryOneResponseDTO<BranchDTO>();
            try
            {
                #region check param               
                if (data == null)
                {
                    oneRet.success = false;
                    oneRet.message = string.Format(Message.ArgNull, "data");
                    return oneRet;
                }
                if (data["id"] == null)
                {
                    oneRet.success = false;
                    oneRet.message = string.Format(Message.ArgNull, "id");
                    return oneRet;
                }

                if (data["tradeType"] == null)
                {
                    oneRet.success = false;
                    oneRet.message = string.Format(Message.ArgNull, "tradeType");
                    return oneRet;
                }
                if (data["filterTradeType"] == null)
                {
                    oneRet.success = false;
                    oneRet.message = string.Format(Message.ArgNull, "filterTradeType");
                    return oneRet;
                }
                if (data["clsNo"] == null)
                {
                    oneRet.success = false;
                    oneRet.message = string.Format(Message.ArgNull, "clsNo");
                    return oneRet;
                }

                #endregion
                string id = data["id"].ToObject<string>();
                // A whitespace-only id is rejected here, before the service is called.
                if (string.IsNullOrEmpty(id.Trim()))
                {
                    oneRet.success = false;
                    oneRet.message = string.Format("请输入仓库编码！", id);
                    return oneRet;
                }
                string tradeType = data["tradeType"] == null ? "" : data["tradeType"].ToObject<string>();
                string filterTradeType = data["filterTradeType"] == null ? "" : data["filterTradeType"].ToObject<string>();
                string clsNo = data["clsNo"] == null ? "" : data["clsNo"].ToObject<string>();
                // A missing chainStoreType becomes "0", matching QueryBranches.
                string chainStoreType = data["chainStoreType"] == null ? "0" : data["chainStoreType"].ToObject<string>();
                string currentBranchTradeType = CurrentBranchTradeType;
                if (data["status"] != null) { data["status"].ToObject<string>(); };

                List<BranchDTO> lstData = new List<BranchDTO>();
                lstData = HBSRV.QueryBranchById(id, currentBranchTradeType, tradeType, filterTradeType, clsNo, CurrentBranchNo, IsAreaLogin, CurrentAreaNo, CurrentOperId, chainStoreType);
                if (lstData != null && lstData.Count > 0)
                {
                    // More than one match returns no data but the match count. This lets the
                    // caller tell an ambiguous id apart from a missing one, which has count 0 and
                    // a not-found message.
                    if (lstData.Count > 1)
                    {
                        oneRet.data = null;
                        oneRet.count = lstData.Count;
                    }
                    else
                    {
                        // Exactly one match returns that branch with count 1.
                        oneRet.data = lstData[0];
                        oneRet.count = lstData.Count;
                    }
                }
                else
                {
                    oneRet.data = null;
                    oneRet.count = 0;
                    oneRet.message = string.Format("分店【{0}】不存在！", id);
                }


                return oneRet;

            }
            catch (Exception ex)
            {
                // Any exception is reported the same way as in QueryBranches, with success false
                // and the exception message.
                oneRet.success = false;
                oneRet.message = ex.Message;
                return oneRet;
            }

        }
    }
}
