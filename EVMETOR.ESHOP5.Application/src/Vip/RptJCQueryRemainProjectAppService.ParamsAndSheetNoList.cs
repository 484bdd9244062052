/*
 * Builds inputs for a report on remaining stored-value projects. It turns a dictionary of JSON
 * filter values into SQL parameters, and it returns a paged list of stored-value sheets. GetParams
 * adds a parameter only for each condition that is present and not blank, so the report query
 * receives only the filters the caller filled in. QuerySheetNoList collects predicate expressions
 * from the search text, the operator's branch visibility and an optional salesman match. It passes
 * them to the repository's paged Query and projects the rows into small DTOs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using EVMETOR.ESHOP5.Domain.Core;
using Newtonsoft.Json.Linq;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public partial class RptJCQueryRemainProjectAppService : BaseReportAppService<RptJCQueryRemainProjectDTO>
    {

        /// <summary>
        /// Each text filter is trimmed and gets a trailing "%" for prefix matching, so " AB12 " is
        /// sent as "AB12%".
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> parms = new List<SqlParameter>();
            // A missing key or a whitespace-only value adds no @beginDate at all. The 1900 default
            // is used only when the key has text that converts to a null date.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? bd = conditions["beginDate"].ToObject<DateTime?>();
                DateTime beginDate = new DateTime(1900, 1, 1, 0, 0, 0); //开始时间没选默认为1900年 
                if (bd.HasValue)
                {
                    beginDate = bd.Value;

                }
                parms.Add(new SqlParameter("@beginDate", beginDate));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? ed = conditions["endDate"].ToObject<DateTime?>();
                DateTime endDate = new DateTime(9999, 1, 1, 0, 0, 0); //结束时间没选默认为9999年
                if (ed.HasValue)
                {
                    // If the end date is today or later and a time was passed in, that exact time
                    // becomes the upper bound. Otherwise the date, which sits at midnight, is
                    // pushed to 23:59:59 of the same day so the whole day is included.
                    if (DateTime.Compare(ed.Value, DateTime.Now.Date) >= 0 && time.HasValue)   //如果结束时间大于等于当前时间
                    {
                        endDate = time.Value;                                              //取当前时间
                    }
                    else
                    {
                        endDate = ed.Value.AddHours(23).AddMinutes(59).AddSeconds(59);     //结束时间加23:59:59
                    }

                }

                parms.Add(new SqlParameter("@endDate", endDate));

            }
            if (conditions.ContainsKey("cust_name") && !string.IsNullOrEmpty(conditions["cust_name"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@cust_name", (conditions["cust_name"].ToObject<string>().Trim()) + "%"));


            }
            if (conditions.ContainsKey("sheet_no") && !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@sheet_no", (conditions["sheet_no"].ToObject<string>().Trim()) + "%"));


            }
            if (conditions.ContainsKey("tel_no") && !string.IsNullOrEmpty(conditions["tel_no"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@tel_no", (conditions["tel_no"].ToObject<string>().Trim()) + "%"));


            }
            if (conditions.ContainsKey("server_id") && !string.IsNullOrEmpty(conditions["server_id"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@server_id", (conditions["server_id"].ToObject<string>().Trim()) + "%"));


            }
            if (conditions.ContainsKey("server_no") && !string.IsNullOrEmpty(conditions["server_no"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@server_no", (conditions["server_no"].ToObject<string>().Trim()) + "%"));


            }
            if (conditions.ContainsKey("stored_flag") && !string.IsNullOrEmpty(conditions["stored_flag"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@stored_flag", (conditions["stored_flag"].ToObject<string>().Trim()) + "%"));


            }
            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@oper_id", (conditions["oper_id"].ToObject<string>().Trim()) + "%"));


            }
            // When sale_flag is true, @sale_id is always added. A missing sale_id key or a null
            // value both become an empty string.
            if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
            {
                parms.Add(new SqlParameter("@sale_id", (conditions.ContainsKey("sale_id") ? conditions["sale_id"].ToObject<string>() : "") ?? ""));
            }


            return parms;
        }

        /// <summary>
        /// The paged rows are returned, and total is filled by the repository's Query call.
        /// </summary>
        public List<BaseSelectStoredsSheetDTO> QuerySheetNoList(string CurrentOperId, string CurrentBranchTradeType, string CurrentBranchNo, bool IsAreaLogin, string CurrentAreaNo, string query, int? pageIndex, int? pageSize, Dictionary<string, JToken> conditions, out int total)
        {
            var qqs = new List<System.Linq.Expressions.Expression<Func<t_rm_vip_stored, bool>>>();
            // A missing sale_flag counts as false, and a missing sale_id becomes an empty string.
            bool sale_flag = conditions.ContainsKey("sale_flag") ? conditions["sale_flag"].ToObject<bool>() : false;
            var sale_id = conditions.ContainsKey("sale_id") ? conditions["sale_id"].ToObject<string>() : "";
            // Unlike the report parameters, the search text matches anywhere inside sheet_no, not
            // only at its start.
            if (!string.IsNullOrEmpty(query.Trim()))
            {
                qqs.Add(m => m.sheet_no.Contains(query.Trim()));
            }

            // Operator "1001" skips every branch restriction below and also the salesman filter.
            if (CurrentOperId != "1001")
            {
                //只能看当前机构最下面的或者几个下级
                List<string> lstParent = new List<string>();
                var db = new EVMETOR.ESHOP5.Infrastructure.Repositories.EvmetorRepository();
                // lstParent holds the branch numbers whose first four characters equal the number
                // of a trade_type "1" branch. When the current branch is itself trade_type "1",
                // the list is narrowed to numbers starting with CurrentBranchNo.
                var pos = from a in db.t_bd_branch_info
                          join b in db.t_bd_branch_info on a.branch_no equals b.branch_no.Substring(0, 4)
                          where a.trade_type == "1"
                          select b.branch_no;
                if (CurrentBranchTradeType == "1")
                {
                    pos = pos.Where(a => a.StartsWith(CurrentBranchNo));
                }
                // If no branch matches, lstParent stays an empty list.
                if (pos.Any()) lstParent = pos.ToList();


                List<string> lstChild = new List<string>();
                // lstChild takes the branches that are not trade_type "5" and whose branch_header
                // is in lstParent. It then widens them to every branch whose first four characters
                // equal one of those numbers.
                pos = from a in db.t_bd_branch_info
                      where a.trade_type != "5" && lstParent.Contains(a.branch_header)
                      select a.branch_no;
                pos = from a in pos
                      join b in db.t_bd_branch_info on a equals b.branch_no.Substring(0, 4)
                      select b.branch_no;
                if (pos.Any()) lstChild = pos.ToList();

                // An area login sees sheets whose branch prefix is in its granted list, but not
                // sheets whose branch is in lstParent or lstChild.
                if (IsAreaLogin)
                {
                    IOperGrantService operGrantService = new OperGrantService();
                    var grabranch = operGrantService.GetGrantBranchForSheet(CurrentOperId, CurrentBranchNo, IsAreaLogin, CurrentAreaNo);
                    var grantBraList = grabranch.GrantBranchNoList();
                    qqs.Add(m => grantBraList.Contains(m.branch_no.Substring(0, 4)));
                    qqs.Add(m => !lstChild.Contains(m.branch_no) && !lstParent.Contains(m.branch_no));
                }
                else
                {
                    // Head office "0000" sees branches in neither list, a trade_type "1" branch
                    // sees both lists, and any other branch sees only sheets whose branch prefix
                    // equals its own number.
                    if (CurrentBranchNo == "0000")
                    {
                        //总部
                        qqs.Add(m => !lstChild.Contains(m.branch_no) && !lstParent.Contains(m.branch_no));
                    }
                    else if (CurrentBranchTradeType == "1")
                    {
                        //分公司
                        qqs.Add(m => lstChild.Contains(m.branch_no) || lstParent.Contains(m.branch_no));
                    }
                    else
                    {
                        //机构+操作员
                        qqs.Add(m => m.branch_no.Substring(0, 4) == CurrentBranchNo);
                    }
                }
            }

            // The salesman filter applies only when sale_flag is set and the operator is not
            // "1001".
            if (sale_flag && CurrentOperId != "1001")
            {
                qqs.Add(i => i.sale_man == sale_id);
            }
            // All predicates go to Repository.Query together. The rows it returns are then sorted
            // again by oper_date, newest first.
            IQueryable<t_rm_vip_stored> query2 = Repository.Query<t_rm_vip_stored, string>(qqs, m => m.sheet_no, false, pageIndex, pageSize, out total).OrderByDescending(t => t.oper_date);
            // approve_flag is exposed as order_status, and ToList runs the query here.
            List<BaseSelectStoredsSheetDTO> entities = query2.Select(i => new BaseSelectStoredsSheetDTO
            {
                order_status = i.approve_flag,
                sheet_no = i.sheet_no,
                branch_no = i.branch_no,
                oper_date = i.oper_date,
                oper_id = i.oper_id,
            }).ToList();
            return entities;
        }
    }
}
