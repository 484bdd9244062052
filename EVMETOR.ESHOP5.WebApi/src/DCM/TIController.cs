/*
 * Serves the web API for TI sheets on top of a generic business controller, supplying the hooks
 * that base class calls: detail rows priced for given item numbers, filter predicates over
 * t_im_sheet_master built from the request JSON, a sort expression, and extra page settings. The
 * list filter always keeps trans_no "TI" and, for any operator other than "1001", limits rows to
 * branches that operator may see. A separate endpoint pages sheet numbers for lookup with its own
 * branch filter. All data access goes through the TIAppService handed to the base constructor and
 * read back through TIAS.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.DCM;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Web.Http;


namespace EVMETOR.ESHOP5.WebApi.DCM
{
    /// <summary>
    /// 总公司调门店单（TO）前台Controller
    /// </summary>
    public class TIController : BaseBusinessController<
                                                TIMasterDTO,
                                                TIDetailDTO,
                                                TIOrderDTO,
                                                TIItemDTO,
                                                BaseBarcodeQtyDTO,
                                                t_im_sheet_master,
                                                t_im_sheet_detail>
    {
        /// <summary>
        /// The TIAppService created here is the instance the base class holds, and TIAS depends on
        /// it being this concrete type.
        /// </summary>
        public TIController()
            : base(new TIAppService())
        {

        }

        protected TIAppService TIAS
        {
            // The cast succeeds only because the constructor passed a TIAppService; any other
            // BaseAS type would throw InvalidCastException here.
            get { return (TIAppService)base.BaseAS; }
        }

        #region 重载抽象方法

        /// <summary>
        /// 商品主档，转化为明细（仅商品+价格）
        /// </summary>
        /// <param name="branchNo"></param>
        /// <param name="curOperId"></param>
        /// <param name="curBranchNo"></param>
        /// <param name="queryParams"></param>
        /// <param name="itemNos"></param>
        /// <returns></returns>
        protected override List<TIDetailDTO> CompleteItemsValidPriceInfo(string branchNo, string curOperId, string curBranchNo, Dictionary<string, object> queryParams, List<string> itemNos)
        {
            // One detail row is made per item number, with only item_no set, so duplicates in
            // itemNos give duplicate rows.
            List<TIDetailDTO> retDTO = new List<TIDetailDTO>();

            itemNos.ForEach(p =>
            {

                retDTO.Add(new TIDetailDTO { item_no = p });
            });

            // CompletePriceInfo fills the price fields in place on these same objects, which is
            // why the list is returned unchanged afterwards.
            TIAS.CompletePriceInfo(retDTO, branchNo, queryParams, curOperId, curBranchNo);

            return retDTO;
        }

        protected override List<Expression<Func<t_im_sheet_master, bool>>> CreateWhereExpression(JObject data)
        {
            // Each condition is added as its own predicate, and keys that are missing or empty add
            // nothing.
            List<Expression<Func<t_im_sheet_master, bool>>> retLambda = new List<Expression<Func<t_im_sheet_master, bool>>>();

            if (data["beginDate"] != null)
            {
                // A JSON null converts to a null DateTime?, so no lower bound is added.
                DateTime? bDate = data["beginDate"].ToObject<DateTime?>();

                if (bDate.HasValue)
                {
                    retLambda.Add(m => m.oper_date >= bDate);
                }
            }
            if (data["endDate"] != null)
            {
                DateTime? eDate = data["endDate"].ToObject<DateTime?>();
                if (eDate.HasValue)
                {
                    // An endDate at midnight becomes 23:59:59 of that day, so sheets dated any
                    // time on the end day still pass the <= test.
                    eDate = eDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);

                    retLambda.Add(m => m.oper_date <= eDate);
                }
            }
            if (data["memo"] != null)
            {
                string memo = data["memo"].ToObject<string>();
                if (!string.IsNullOrEmpty(memo))
                {
                    // memo and sheetNo match as substrings, while operId below must match exactly.
                    retLambda.Add(m => m.memo.Contains(memo));
                }
            }
            if (data["sheetNo"] != null)
            {
                string sheetNo = data["sheetNo"].ToObject<string>();
                if (!string.IsNullOrEmpty(sheetNo))
                {
                    retLambda.Add(m => m.sheet_no.Contains(sheetNo));
                }
            }
            if (data["operId"] != null)
            {
                string operId = data["operId"].ToObject<string>();
                if (!string.IsNullOrEmpty(operId))
                {
                    retLambda.Add(m => m.oper_id == operId);
                }
            }
            if (data["approved"] != null)
            {
                // The flag is upper-cased first, so "all", "All" and "ALL" all skip the filter;
                // "TRUE" keeps approve_flag "1" and any other text keeps every other flag value.
                string statu = data["approved"].ToObject<string>().ToUpper();
                if (statu != "ALL")
                {
                    if (statu == "TRUE")
                    {
                        retLambda.Add(m => m.approve_flag == "1");
                    }
                    else
                    {
                        retLambda.Add(m => m.approve_flag != "1");
                    }
                }
            }

            // Operator "1001" gets no visibility restriction at all; everyone else is limited by
            // one of the two branches below.
            if (CurrentOperId != "1001")//根据权限，进行单据可视范围控制。
            {
                if (IsAreaLogin)
                {
                    //大区时，实现如下
                    IOperGrantService ogs = new OperGrantService();
                    // Area logins get their granted branch list, and a sheet passes when the first
                    // four characters of d_branch_no are in it, e.g. "000105" passes when "0001"
                    // is granted.
                    GrantBranch gbranch = ogs.GetGrantBranchForSheet(CurrentOperId, CurrentBranchNo, IsAreaLogin, CurrentAreaNo);
                    var grantBraList = gbranch.GrantBranchNoList();
                    retLambda.Add(m => grantBraList.Contains(m.d_branch_no.Substring(0, 4)));
                }
                else
                {
                    // Outside area login, only sheets whose branch_flag starts with the current
                    // branch number pass; the comparison uses exactly four characters.
                    retLambda.Add(m => m.branch_flag.Substring(0, 4) == CurrentBranchNo);
                }
            }

            // Added regardless of the request, so this controller never lists sheets of other
            // transaction types.
            retLambda.Add(m => m.trans_no == "TI");
            //门店选择：
            if (data["branchNo"] != null)
            {
                string branchNo = data["branchNo"].ToObject<string>();
                if (!string.IsNullOrEmpty(branchNo))
                {
                    // The chosen store narrows results further; it is added on top of the
                    // visibility predicate.
                    retLambda.Add(m => m.d_branch_no == branchNo);
                }
            }

            return retLambda;
        }

        /// <summary>
        /// 创建排序表达式
        /// </summary>
        /// <param name="data"></param>
        /// <param name="asc">是否为升序排列</param>
        /// <returns></returns>
        protected override Expression<Func<TIOrderDTO, object>> CreateOrderByExpression(JObject data, out bool asc)
        {
            Expression<Func<TIOrderDTO, object>> expOrder = null;

            // Missing sort or order keys become empty strings.
            string sort = data["sort"] != null ? data["sort"].ToObject<string>() : "";
            string order = data["order"] != null ? data["order"].ToObject<string>() : "";
            // Ascending only when order is exactly "asc"; "ASC", "desc" or no value all give asc =
            // false.
            asc = (order == "asc");

            if (!string.IsNullOrEmpty(sort))
            {
                // An empty or unrecognised sort name leaves expOrder null, and that null is what
                // the base class receives.
                switch (sort)
                {
                    case "sheet_no":
                        expOrder = e => e.sheet_no;
                        break;
                    // Value-type properties are wrapped in an anonymous object, so the lambda
                    // returns a reference type and needs no boxing conversion to object.
                    case "approved":
                        expOrder = e => new { approved = e.approved };
                        break;
                    case "branch_name":
                        expOrder = e => e.branch_name;
                        break;
                    case "d_branch_name":
                        expOrder = e => e.d_branch_name;
                        break;
                    case "oper_date":
                        expOrder = e => new { oper_date = e.oper_date };
                        break;
                    case "sheet_amt":
                        expOrder = e => new { sheet_amt = e.sheet_amt };
                        break;
                    default:
                        break;
                }
            }
            return expOrder;
        }

        protected override void BuildSubOrderSystemSetting(JObject setting)
        {
            // The current try stock is looked up before the base settings are built; ts is
            // dereferenced below, so a null result would fail there.
            BranchDTO ts = TIAS.GetCurrentTryStock(CurrentBranchNo, CurrentBranchTradeType, IsAreaLogin, CurrentAreaNo, CurrentOperId);

            base.BuildSubOrderSystemSetting(setting);

            // JObject.Add throws if the property name already exists, so these three keys must not
            // also be set by the base method.
            setting.Add(new JProperty("queryDayRange", TIAS.QueryDayRange));
            setting.Add(new JProperty("currentTryStockNo", ts.id));
            setting.Add(new JProperty("currentTryStockName", ts.name));
        }

        #endregion
        [HttpPost]
        public override ExportResponseDTO ExportDetail([FromBody]JObject data)
        {
            // "TIGrid" is only a default; a gridFlag sent by the caller is kept.
            if (data["gridFlag"] == null)
            {
                data.Add("gridFlag", "TIGrid");
            }

            return base.ExportDetail(data);
        }


        #region 跨部支援

        /// <summary>
        /// 单号查询
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public GridResponseDTO<object> QuerySheetNoList([FromBody]JObject data)
        {
            GridResponseDTO<object> retDto = new GridResponseDTO<object>();
            try
            {
                // Each required key is checked in turn, and the first missing one is reported by
                // name with success set to false.
                if (data == null)
                {
                    retDto.success = false;
                    retDto.message = string.Format(Message.ArgNull, "data");
                    return retDto;
                }

                if (data["rows"] == null)
                {
                    retDto.success = false;
                    retDto.message = string.Format(Message.ArgNull, "rows");
                    return retDto;
                }

                if (data["page"] == null)
                {
                    retDto.success = false;
                    retDto.message = string.Format(Message.ArgNull, "page");
                    return retDto;
                }
                if (data["sheetType"] == null)
                {
                    retDto.success = false;
                    retDto.message = string.Format(Message.ArgNull, "sheetType");
                    return retDto;
                }
                int? rows = data["rows"].ToObject<int?>();
                int? page = data["page"].ToObject<int?>();
                string query = data["query"] == null ? "" : data["query"].ToObject<string>();
                // Hyphens are stripped so a query typed with dashes still matches sheet numbers
                // stored without them.
                query = query.Replace("-", "");
                string sheetType = data["sheetType"].ToObject<string>();

                List<Expression<Func<t_im_sheet_master, bool>>> whereLambda = new List<Expression<Func<t_im_sheet_master, bool>>>();
                // Area logins use the grant predicate from CreateGrantBranchForVoucher; others see
                // only sheets whose d_branch_no starts with the current branch number.
                if (IsAreaLogin)
                {
                    whereLambda.Add(CreateGrantBranchForVoucher());
                }
                else
                {
                    whereLambda.Add(t => t.d_branch_no.StartsWith(CurrentBranchNo));
                }

                if (!string.IsNullOrEmpty(query))
                {
                    whereLambda.Add(t => t.sheet_no.Contains(query));
                }

                // The service is asked for type "TO" and reports the unpaged match count through
                // total.
                List<object> li = TIAS.QuerySheetNoList("TO", CurrentBranchTradeType, whereLambda, page, rows, out int total);

                // Rows are appended only when something came back, but total is set either way, so
                // an empty page still reports the count.
                if ((li != null) && (li.Count > 0))
                {
                    retDto.rows.AddRange(li);
                }

                retDto.total = total;

                return retDto;
            }
            catch (Exception ex)
            {
                // Any exception becomes a failed response carrying its message, so callers always
                // receive a GridResponseDTO.
                retDto.success = false;
                retDto.message = ex.Message;
                return retDto;
            }
        }

        /// <summary>
        /// Builds the branch predicate used for sheet-number lookup, using GetGrantBranch rather
        /// than the GetGrantBranchForSheet call that the list filter uses.
        /// </summary>
        public override Expression<Func<t_im_sheet_master, bool>> CreateGrantBranchForVoucher()
        {
            IOperGrantService ogs = new OperGrantService();
            GrantBranch gbranch = ogs.GetGrantBranch(CurrentOperId, CurrentBranchNo, IsAreaLogin, CurrentAreaNo);

            // With every branch granted, the predicate accepts all rows, and no prefix comparison
            // is made.
            if (gbranch.IsAllBranch)
            {
                //授权门店有全部门店
                return t => true;
            }
            var grantBraList = gbranch.GrantBranchNoList();
            // Otherwise a row passes when the first four characters of d_branch_no appear in the
            // granted branch list.
            return t => grantBraList.Contains(t.d_branch_no.Substring(0, 4));
        }

        #endregion
    }

}
