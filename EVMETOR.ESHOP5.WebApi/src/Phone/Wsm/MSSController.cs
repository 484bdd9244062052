/*
 * Serves wholesale order sheets (trans_no "SS") to a phone client, built on a generic
 * sheet-controller base that is handed an SSAppService. MQueryOrders turns the posted JSON into
 * filter predicates through CreateWhereExpression and a sort selector through
 * CreateOrderByExpression, then passes both to _sheetAS.GetOrders. The filters are the base ones
 * plus sheet type, approval state, free-text search and rules for which branches the logged-in
 * operator may see. QuerySheetNoList checks the paging fields and hands a fuzzy sheet-number
 * search to SSAS. Exceptions are not rethrown: they come back in the response with success set to
 * false and the exception message.
 */
using System;
using System.Web.Http;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Common;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Wsm;
using System.Linq.Expressions;
using System.Net.Http;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.WebApi;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.WebApi.Phone.Wsm
{
    public class MSSController : BaseFSBusinessController<SSMasterDTO, SSDetailDTO, SSOrderDTO, SSItemDTO, BaseBarcodeQtyDTO, t_wm_sheet_master, t_wm_sheet_detail>
    {
        public MSSController()
            : base(new SSAppService())
        { 
        }

        /// <summary>
        /// Casts BaseAS back to the concrete service; this works because the constructor passes an
        /// SSAppService to the base.
        /// </summary>
        private SSAppService SSAS
        {
            get { return (SSAppService)BaseAS; }
        }

        /// <summary>
        /// 重写导出文件名
        /// </summary>
        /// <param name="sheetNo"></param>
        /// <returns></returns>
        public override string ResetFileName(string sheetNo)
        {
            // Prefixes the sheet number with "批发订单" (wholesale order), so "SS001" becomes
            // "批发订单SS001".
            sheetNo = "批发订单" + sheetNo;

            return sheetNo;
        }

        public override List<object> GetDetailOfBarodesQty(List<SSDetailDTO> detDTOs, string isVoucher = "0")
        {
            return SSAS.GetDetailOfBarodesQty(detDTOs, isVoucher);
        }

        #region 重写基类虚方法

        protected override Expression<Func<SSOrderDTO, object>> CreateOrderByExpression(JObject data, out bool asc)
        {
            Expression<Func<SSOrderDTO, object>> temp = null;

            // A missing sort or order key becomes "". Only the exact lowercase "asc" gives
            // ascending order, so "ASC" or an absent order sorts descending.
            string sort = data["sort"] == null ? "" : data["sort"].ToObject<string>();

            string order = data["order"] == null ? "" : data["order"].ToObject<string>();

            asc = (order == "asc" ? true : false);

            if (!string.IsNullOrEmpty(sort))
            {
                // A sort name not listed below leaves temp null, and the caller receives a null
                // ordering. Non-string columns are wrapped in an anonymous object instead of being
                // returned directly as object, which would add a conversion node to the expression
                // tree.
                switch (sort)
                {
                    case "sheet_no":
                        temp = e => e.sheet_no;
                        break;
                    case "approved":
                        temp = e => new { approved = e.approved };
                        break;
                    case "branch_name":
                        temp = e => e.branch_name;
                        break;
                    case "sup_name":
                        temp = e => e.sup_name;
                        break;
                    case "oper_date":
                        temp = e => new { oper_date = e.oper_date };
                        break;
                    case "sheet_amt":
                        temp = e => new { sheet_amt = e.sheet_amt };
                        break;
                    case "order_status" ://订单状态
                        temp = e => new { order_status = e.order_status };
                        break;
                }
            }

            return temp;
        }

        protected override List<Expression<Func<t_wm_sheet_master, bool>>> CreateWhereExpression(JObject data)
        {
            // Starts from the base class filters and appends to them. Every predicate added below
            // narrows the result further.
            List<Expression<Func<t_wm_sheet_master, bool>>> exp = base.CreateWhereExpression(data);

            var ctx = new EvmetorRepository();

            // Added on every call, whatever the other fields hold.
            exp.Add(m => m.trans_no == "SS");//过滤门店进货单

            if (data["approved"] != null)
            {
                // The match ignores case. "ALL" adds no filter, "TRUE" keeps approve_flag "1", and
                // any other value, such as "false", keeps sheets whose flag is not "1". An absent
                // key adds no approval filter.
                switch (data["approved"].ToObject<string>().ToUpper())
                {
                    case "ALL":
                        break;
                    case "TRUE":
                        exp.Add(m => m.approve_flag == "1");
                        break;
                    default:
                        exp.Add(m => m.approve_flag != "1");
                        break;
                }
            }

            if (data["searchVal"] != null)//根据门店查询的单号搜索
            {
                string sheet_no = data["searchVal"].ToObject<string>();

                if (!string.IsNullOrEmpty(sheet_no))
                {
                    // Finds customers (supcust_flag "C") whose name contains the text. The list is
                    // materialized first so the predicate can test membership, which lets one
                    // search text match a sheet number, a customer number or a customer name.
                    var lstSupNo = ctx.t_bd_supcust_info.Where(a => a.sup_name.Contains(sheet_no) && a.supcust_flag == "C").Select(a => a.supcust_no).ToList();
                    exp.Add(m => m.sheet_no.Contains(sheet_no) || m.supcust_no.Contains(sheet_no) || lstSupNo.Contains(m.supcust_no));
                }
            }

            // Operator "1001" skips all branch-visibility filtering.
            if (CurrentOperId != "1001")
            {
                // Pairs each branch of trade_type "1" with every branch whose first four
                // characters equal its number. For branch "0101" this yields "0101" and, for
                // example, "010101". The query stays unexecuted until it is enumerated.
                var lstParent = ctx.t_bd_branch_info.Join(ctx.t_bd_branch_info, a => a.branch_no, b => b.branch_no.Substring(0, 4), (a, b) => new { a, b }).Where(x => x.a.trade_type == "1").Select(x => x.b.branch_no);
                if (CurrentBranchTradeType == "1") //TYPE=1 门店，只搜索上级门店
                {
                    // Keeps only the branches under the current branch's number prefix.
                    lstParent = lstParent.Where(a => a.StartsWith(CurrentBranchNo));
                }
                List<String> lstParentList = new List<string>();
                // If the query returns nothing, lstParentList stays an empty list, so the Contains
                // tests below are simply false.
                if (lstParent.Any())
                {
                    lstParentList = lstParent.ToList();
                }

                List<String> lstChildList = new List<String>();
                // Direct children are non-type-"5" branches whose branch_header is a parent found
                // above. The next line widens them to every branch sharing a child's
                // four-character prefix.
                var lstChild = ctx.t_bd_branch_info.Where(a => a.trade_type != "5" && lstParentList.Contains(a.branch_header)).Select(a => a.branch_no);//直接子门店
                var lstSonChild = lstChild.Join(ctx.t_bd_branch_info, a => a, b => b.branch_no.Substring(0, 4), (a, b) => b.branch_no);//门店的子门店
                if (lstSonChild.Any())
                {
                    lstChildList = lstSonChild.ToList();
                }

                if (IsAreaLogin)//区域总部类型登录
                {
                    //获取该操作员被授权查看的门店列表
                    IOperGrantService iogService = new OperGrantService();
                    // Gets the branches this operator is granted for the current area. Sheets are
                    // then matched on the first four characters of branch_no.
                    GrantBranch gb = iogService.GetGrantBranchForSheet(CurrentOperId, CurrentBranchNo, IsAreaLogin, CurrentAreaNo);
                    var grantBraList = gb.GrantBranchNoList();
                    exp.Add(m => grantBraList.Contains(m.branch_no.Substring(0, 4)));

                    // Area logins see granted branches but not sheets from the parent or child
                    // branches computed above.
                    exp.Add(e => lstChildList.Contains(e.branch_no) == false && lstParentList.Contains(e.branch_no) == false);
                }
                else if (CurrentBranchNo == "0000") //总部搜索子门店的
                {
                    //屏蔽掉上级门店的记录
                    exp.Add(e => lstChildList.Contains(e.branch_no) == false && lstParentList.Contains(e.branch_no) == false);
                }
                else if (CurrentBranchTradeType == "1") //TYPE=1 门店，只搜索上级门店
                {
                    // A type "1" store sees only sheets from its own parent and child branch sets,
                    // the reverse of the exclusion above.
                    exp.Add(e => lstChildList.Contains(e.branch_no) || lstParentList.Contains(e.branch_no));
                }
                else //如果是下级门店实行数据隔离
                {
                    // Other branches see sheets whose branch_flag starts with their number. They
                    // also see approved sheets that belong to their branch prefix but whose
                    // sheet_no characters 2–5 name another branch. For example, with
                    // CurrentBranchNo "0203", an approved sheet "SS0105…" with branch_no "020301"
                    // passes.
                    exp.Add(m => m.branch_flag.Substring(0, 4) == CurrentBranchNo || (m.sheet_no.Substring(2, 4) != CurrentBranchNo && m.branch_no.Substring(0, 4) == CurrentBranchNo && m.approve_flag == "1"));
                }
            }

            return exp;
        }

        #endregion END

        /// <summary>
        /// 查询批发订单列表
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public QueryListResponseDTO<SSOrderDTO> MQueryOrders([FromBody]JObject data)
        {
            QueryListResponseDTO<SSOrderDTO> response = new QueryListResponseDTO<SSOrderDTO>();

            try
            {
                // Without a body, no filters can be built, so an argument error is returned at
                // once.
                if (data == null)
                {
                    response.success = false;
                    response.message = string.Format(Message.ArgNull, "data");
                    return response;
                }

                int totalRows = 0;

                var filterExp = CreateWhereExpression(data);

                bool asc;

                var orderExp = CreateOrderByExpression(data, out asc);

                // totalRows is filled by GetOrders but is not copied into the response.
                var list = _sheetAS.GetOrders(filterExp, null, null, orderExp, asc, out totalRows);

                response.data.AddRange(list);

                return response;
            }
            catch (Exception e)
            {
                response.success = false;
                response.message = e.Message;

                return response;
            }
        }

        /// <summary>
        /// 模糊搜索单号
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public GridResponseDTO<Object> QuerySheetNoList([FromBody]JObject data)
        {
            GridResponseDTO<Object> response = new GridResponseDTO<Object>();

            try
            {
                if (data == null)
                {
                    response.success = false;
                    response.message = string.Format(Message.ArgNull, "data");
                    return response;
                }

                if (data["rows"] == null)
                {
                    response.success = false;
                    response.message = string.Format(Message.ArgNull, "rows");
                    return response;
                }

                if (data["page"] == null)
                {
                    response.success = false;
                    response.message = string.Format(Message.ArgNull, "page");
                    return response;
                }

                // The keys must exist, but their values may still be JSON null, which is passed on
                // as a null int.
                int? rows = data["rows"].ToObject<int?>();
                int? page = data["page"].ToObject<int?>();
                // A missing query becomes "". Hyphens are then stripped, so "SS-0001-02" is
                // searched as "SS000102".
                string query = data["query"] == null ? "" : data["query"].ToObject<string>();

                //去掉单号里的横杠
                query = query.Replace("-", "");

                int totalRows = 0;

                // The search is fixed to the "SS" sheet type and passes the operator's branch
                // trade type.
                List<object> objList = SSAS.QuerySheetNoList("SS", CurrentBranchTradeType, query, page, rows, out totalRows);

                // A null or empty result leaves rows empty while success keeps its default value.
                if (objList != null && objList.Count > 0)
                {
                    response.rows.AddRange(objList);
                }

                return response;
            }
            catch (Exception e)
            {
                response.success = false;
                response.message = e.Message;

                return response;
            }

        }
    }
}
