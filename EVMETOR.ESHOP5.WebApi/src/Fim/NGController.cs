/*
 * Builds the query filters and sort keys for listing charge master records from a JSON request.
 * CreateWhereExpression extends the base filter list with approval state, a customer scope taken
 * from the branch hierarchy (skipped for operator "1001"), an exact customer number and a minimum
 * amount. The scope is two branch-number lists loaded eagerly from a fresh repository.
 * CreateOrderByExpression maps a sort column name to a key selector and sets the direction.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Web;
using System.Web.Http;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Fim;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using EVMETOR.ESHOP5.PublicComponent;

namespace EVMETOR.ESHOP5.WebApi.Fim
{
    public class NGController : BaseSheetController<NGMasterDTO, NGDetailDTO, NGOrderDTO, t_fm_charge_master, t_fm_charge_detail>
    {
        public NGController() : base(new NGAppService()) { }

        protected override List<System.Linq.Expressions.Expression<Func<t_fm_charge_master, bool>>> CreateWhereExpression(JObject data)
        {
            var lstWhere = base.CreateWhereExpression(data);

            //审核状态
            bool appFlag;
            // If "approved" is missing or does not parse as a bool, no approval filter is added;
            // false matches every flag other than "1", including null.
            if (data["approved"] != null && bool.TryParse(data["approved"].ToString(), out appFlag))
            {
                if (appFlag)
                    lstWhere.Add(x => x.approve_flag == "1"); //已经审核
                else
                    lstWhere.Add(x => x.approve_flag != "1"); //还未审核
            }

            //下级费用单只能查询自己,上级费用单拥有审核权限可查询下级费用单
            if (CurrentOperId != "1001")
            {
                List<string> lstParent = new List<string>(); //上级客商链(至精确到系统级)
                List<string> lstChild = new List<string>(); //下级客商

                var context = new EvmetorRepository();

                // Self-join that pairs each branch a with every branch b whose first four
                // characters equal a's number, keeping b's number when a has trade type "1". So a
                // type-1 branch "0001" contributes "0001" and every "0001…" branch.
                IQueryable<string> queryParent = context.t_bd_branch_info.Join(context.t_bd_branch_info, a => a.branch_no, b => b.branch_no.Substring(0, 4), (a, b) => new { a, b })
                    .Where(x => x.a.trade_type == "1")
                    .Select(h => h.b.branch_no);

                //非系统级时只能导出自己的单
                if (CurrentBranchTradeType == "1")
                {
                    // Branches of trade type "1" see only numbers under their own branch-number
                    // prefix.
                    queryParent = queryParent.Where(a => a.StartsWith(CurrentBranchNo));
                }

                // Materialized so the later Contains calls run against an in-memory list; an empty
                // result leaves the list empty.
                if (queryParent.Any()) lstParent = queryParent.ToList();


                // Children are non-"5" branches headed by any parent. The join then widens each to
                // every branch sharing it as a four-character prefix.
                IQueryable<string> queryChild = context.t_bd_branch_info.Where(a => a.trade_type != "5" && lstParent.Contains(a.branch_header)).Select(a => a.branch_no);//审核单位是上级单位
                queryChild = queryChild.Join(context.t_bd_branch_info, a => a, b => b.branch_no.Substring(0, 4), (a, b) => b.branch_no);//代收代付人可以查看所有代收代付机构的单

                if (queryChild.Any()) lstChild = queryChild.ToList();

                var isBranchLeague = GlobalContext.Gvar.IsBranchLeague;
                // In league mode only records whose customer is in either list are kept. Otherwise
                // records of child branches are excluded.
                if (isBranchLeague)
                {
                    lstWhere.Add(e => lstChild.Contains(e.supcust_no) || lstParent.Contains(e.supcust_no));
                }
                else
                {
                    //查询自上而下费用
                    lstWhere.Add(e => !lstChild.Contains(e.supcust_no));
                }
            }
            if (data["customerNo"] != null)
            {
                // A null or empty customer number adds no filter.
                var customerNo = data["customerNo"].ToObject<string>();
                //客商编号
                if (!string.IsNullOrEmpty(customerNo))
                {
                    lstWhere.Add(m => m.supcust_no == customerNo);
                }
            }

            //金额
            if (data["sheetAmt"] != null)
            {
                var sheetAmtStr = data["sheetAmt"].ToObject<string>();
                decimal sheetAmtm = new decimal();
                if (decimal.TryParse(sheetAmtStr, out sheetAmtm))
                {
                    // Zero, negative or unparsable amounts add no filter. The comparison is
                    // strict, so "100" keeps 100.01 but not 100.
                    if (sheetAmtm > new decimal())
                    {
                        lstWhere.Add(e => e.sheet_amt != null && e.sheet_amt > sheetAmtm);
                    }
                }
            }
            return lstWhere;
        }

        protected override System.Linq.Expressions.Expression<Func<NGOrderDTO, object>> CreateOrderByExpression(JObject data, out bool asc)
        {
            System.Linq.Expressions.Expression<Func<NGOrderDTO, object>> resultExp = null;
            var sort = data["sort"] != null ? data["sort"].ToObject<string>() : "";
            var order = data["order"] != null ? data["order"].ToObject<string>() : "";
            // Ascending only for the exact string "asc"; any other value, including missing, gives
            // descending.
            asc = order == "asc";

            if (!string.IsNullOrEmpty(sort))
            {
                switch (sort)
                {
                    //费用单号
                    case "sheet_no":
                        resultExp = (e => e.sheet_no);
                        break;
                    //是否审核
                    case "approved":
                        resultExp = (e => new { approved = e.approved });
                        break;
                    //审核人
                    case "oper_name":
                        resultExp = (e => e.oper_name);
                        break;
                    //审核时间
                    case "oper_date":
                        resultExp = (e => new { oper_date = e.oper_date });
                        break;
                    //费用金额
                    case "sheet_amt":
                        resultExp = (e => new { sheet_amt = e.sheet_amt });
                        break;
                }
            }
            // An empty or unrecognized sort name returns null.
            return resultExp;
        }
    }
}
