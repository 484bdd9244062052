/*
 * Builds SQL parameters from query conditions and runs the stored procedure
 * pr_rpt_vip_portrait_analysis in one of three modes, chosen by @rpt_id, to produce a member
 * portrait: a base profile with tags, a sales breakdown, or an account summary. Each Query method
 * calls GetParams for the date range and optional card filter, then adds @rpt_id and the output
 * @message. It executes the call inside a read-uncommitted transaction, maps the rows to its DTO,
 * and copies @message into the caller's error reference. GetGrantBranch and IsBranchHeader read
 * t_bd_branch_info on their own repository instances to work out branch scope.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public partial class RptVipPortraitAnalysisAppService : BaseAppService
    {

        protected virtual List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            var parameter = new List<SqlParameter>();
            // The defaults span the widest practical range, so a missing or blank date bound
            // leaves that side of the filter open.
            var beginDate = new DateTime(1900, 1, 1, 0, 0, 0);
            var endDate = new DateTime(9999, 1, 1, 0, 0, 0);
            // The value is read as a string first so that blank strings are skipped before the
            // DateTime conversion is tried.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrWhiteSpace(conditions["beginDate"].ToObject<string>()))
            {
                DateTime? tStime = conditions["beginDate"].ToObject<DateTime?>();
                if (tStime.HasValue)
                {
                    beginDate = tStime.Value;
                }
            }
            parameter.Add(new SqlParameter("@beginDate", SqlDbType.DateTime) { SqlValue = beginDate });
            if (conditions.ContainsKey("endDate") && !string.IsNullOrWhiteSpace(conditions["endDate"].ToObject<string>()))
            {
                DateTime? tEtime = conditions["endDate"].ToObject<DateTime?>();
                if (tEtime.HasValue)
                {
                    // An end date of today or later is capped at the supplied time, when there is
                    // one. Earlier end dates are stretched to the last second of that day.
                    if (DateTime.Compare(tEtime.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        endDate = time.Value;
                    }
                    else
                    {
                        // A midnight end date becomes 23:59:59 of the same day, so the whole day
                        // is included. A value that already has a time part moves forward by the
                        // same amount.
                        endDate = tEtime.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
            }
            parameter.Add(new SqlParameter("@endDate", SqlDbType.DateTime) { SqlValue = endDate });
            if (conditions.ContainsKey("card_id") && !string.IsNullOrWhiteSpace(conditions["card_id"].ToObject<string>()))
            {
                #region 限定CARD_ID
                // The card number is trimmed so that surrounding spaces do not break the match in
                // the procedure.
                parameter.Add(new SqlParameter("@card_id", SqlDbType.VarChar) { SqlValue = conditions["card_id"].ToObject<string>().Trim() });
                #endregion
            }
            return parameter;
        }

        /// <summary>
        /// Returns the branch numbers as a comma-separated list, each wrapped in single quotes, for
        /// use in an SQL IN list. Operator "1001" gets an empty string, which applies no branch
        /// limit. An area login gets its granted branches. Any other login gets only its own
        /// branch.
        /// </summary>
        protected virtual string GetGrantBranch(string currentOperId, string currentBranchNo, bool isAreaLogin, string currentAreaNo, bool notChild = true)
        {
            string lsBranch = string.Empty;


            if (currentOperId != "1001")
            {
                if (isAreaLogin)
                {
                    // The grant service resolves which branches this operator may see within the
                    // current area.
                    GrantBranch grant = _grantSrv.GetGrantBranchForSheet(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
                    var lBranch = grant.GrantBranchNoList();

                    #region 总部授权门店/柜台
                    EvmetorRepository db = new EvmetorRepository();
                    //先看是否有授权门店/柜台
                    var relBranch = db.t_bd_branch_info.Join(db.t_bd_branch_info, a => a.branch_no, b => b.branch_no.Substring(0, 4), (a, b) => new { a, b })
                        .Where(a => a.a.trade_type == "1")
                        .Select(a => a.b.branch_no);

                    List<string> lstBranch = new List<string>();
                    if (relBranch.Any())
                    {
                        lstBranch = relBranch.ToList();

                        // Second level: branches that are not trade_type "5" and whose
                        // branch_header is in the first list, again expanded by the four-character
                        // prefix.
                        var relBranchCounter = db.t_bd_branch_info.Where(a => a.trade_type != "5" && lstBranch.Contains(a.branch_header)).Select(a => a.branch_no);
                        relBranchCounter = relBranchCounter.Join(db.t_bd_branch_info, a => a, b => b.branch_no.Substring(0, 4), (a, b) => b.branch_no);
                        // The second-level list replaces the first only when it is non-empty;
                        // otherwise the first-level list is kept.
                        if (relBranchCounter.Any())
                        {
                            lstBranch = relBranchCounter.ToList();
                        }

                        if (notChild)
                        {
                            // With notChild set, branches found above are removed from the granted
                            // list, so the result keeps only branches outside them.
                            lBranch = lBranch.FindAll(s => !lstBranch.Contains(s));
                        }
                    }
                    #endregion

                    // Example: ["0001","0002"] becomes "'0001','0002'". An empty grant list yields
                    // an empty string, the same result as operator "1001".
                    List<string> strListBranch = lBranch.Select(e => string.Format("'{0}'", e)).ToList();
                    lsBranch = string.Join(",", strListBranch);
                }
                else
                {
                    lsBranch = string.Format("'{0}'", currentBranchNo);
                }
            }

            return lsBranch;
        }

        /// <summary>
        /// 当前登陆门店号是否是总部
        /// </summary>
        /// <param name="currentBranchNo"></param>
        /// <returns></returns>
        protected virtual bool IsBranchHeader(string currentBranchNo)
        {
            // A new repository is created for each call. The result is true when any row has this
            // branch_no with trade_type "1".
            EvmetorRepository sr = new EvmetorRepository();
            var res = sr.t_bd_branch_info.Where(a => a.branch_no == currentBranchNo && a.trade_type == "1");
            if (res.Any())
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Runs the "portrait_base" mode and keeps only the first row as the profile. It then
        /// attaches that card's tags, built by joining t_rm_vip_info_tag to t_bd_vip_tag on tag_id.
        /// </summary>
        public RptVipPortraitAnalysisBaseDTO QueryByBase(Dictionary<string, JToken> conditions, string CurrentOperId, string CurrentBranchNo, string CurrentBranchTradeType, bool IsAreaLogin, string CurrentAreaNo, DateTime? time, ref string error)
        {
            var dto = new RptVipPortraitAnalysisBaseDTO();

            var parameter = GetParams(conditions, time);
            var sp_rptId = new SqlParameter("@rpt_id", SqlDbType.VarChar, 50) { SqlValue = "portrait_base" };
            var sp_message = new SqlParameter("@message", SqlDbType.VarChar, 2000) { SqlValue = "", Direction = ParameterDirection.Output };
            parameter.Add(sp_message);
            parameter.Add(sp_rptId);

            var lst = new List<RptVipPortraitAnalysisBaseDTO>();

            // The transaction is never committed; the using block disposes it after the read.
            using (var dbTran = this.Repository.Database.BeginTransaction(IsolationLevel.ReadUncommitted))
            {
                try
                {

                    // SqlQuery is deferred; the procedure runs only when ToList enumerates it.
                    var list = this.Repository.Database.SqlQuery<RptVipPortraitAnalysisBaseDTO>("exec pr_rpt_vip_portrait_analysis @rpt_id = @rpt_id , @card_id = @card_id, @beginDate = @beginDate, @endDate = @endDate, @message = @message out  ", parameter.ToArray()); ;

                    if (list != null)
                    {
                        lst = list.ToList();
                        if (lst == null || lst.Count == 0)
                        {
                            // An empty result returns a blank DTO before @message is read, so
                            // error keeps whatever value the caller passed in.
                            return dto;
                        }
                        dto = lst[0];

                        //标签 查询
                        var qrytag = this.Repository.t_rm_vip_info_tag.Where(v => v.card_id == dto.card_id)
                            .Join(Repository.t_bd_vip_tag, vt => vt.tag_id, tag => tag.tag_id, (vt, tag) => new VipInfoTagDTO
                            {
                                card_id = vt.card_id,
                                tag_id = vt.tag_id,
                                tag_name = tag.tag_name
                            });

                        // When the card has no tags, viptags keeps the DTO's default value.
                        if (qrytag.Any())
                        {
                            dto.viptags = qrytag.ToList();
                        }
                    }

                    // The output value is read after ToList has consumed the rows, because ADO.NET
                    // fills output parameters only once the reader is finished. DBNull is mapped
                    // to an empty string.
                    var _error = sp_message.Value == DBNull.Value ? "" : (string)sp_message.Value;
                    if (_error != null)
                    {
                        error = _error.TryStr();
                    }
                }
                catch (Exception ex)
                {
                    // The transaction is rolled back before the exception propagates to the
                    // caller.
                    dbTran.Rollback();
                    throw ex;
                }
            }

            return dto;
        }

        /// <summary>
        /// Runs the "portrait_sale" mode. Each returned row carries a flag that sorts it into
        /// items, clss or brands.
        /// </summary>
        public RptVipPortraitAnalysisSaleDTO QueryBySale(Dictionary<string, JToken> conditions, string CurrentOperId, string CurrentBranchNo, string CurrentBranchTradeType, bool IsAreaLogin, string CurrentAreaNo, DateTime? time, ref string error)
        {
            var dto = new RptVipPortraitAnalysisSaleDTO();

            var parameter = GetParams(conditions, time);
            var sp_rptId = new SqlParameter("@rpt_id", SqlDbType.VarChar, 50) { SqlValue = "portrait_sale" };
            var sp_message = new SqlParameter("@message", SqlDbType.VarChar, 2000) { SqlValue = "", Direction = ParameterDirection.Output };
            parameter.Add(sp_message);
            parameter.Add(sp_rptId);

            var lst = new List<RptVipPortraitAnalysisItemDTO>();

            using (var dbTran = this.Repository.Database.BeginTransaction(IsolationLevel.ReadUncommitted))
            {
                try
                {

                    var list = this.Repository.Database.SqlQuery<RptVipPortraitAnalysisItemDTO>("exec pr_rpt_vip_portrait_analysis @rpt_id = @rpt_id , @card_id = @card_id, @beginDate = @beginDate, @endDate = @endDate, @message = @message out  ", parameter.ToArray()); ;

                    if (list != null)
                    {
                        lst = list.ToList();
                        // The three lists are created whenever the query returns, so an empty
                        // result still gives empty lists rather than nulls.
                        dto.items = new List<RptVipPortraitAnalysisItemDTO>();
                        dto.clss = new List<RptVipPortraitAnalysisItemDTO>();
                        dto.brands = new List<RptVipPortraitAnalysisItemDTO>();
                        lst.ForEach(v =>
                        {
                            // Rows whose flag is not "item", "cls" or "brand" are dropped.
                            if (v.flag == "item")
                            {
                                dto.items.Add(v);
                            }
                            else if (v.flag == "cls")
                            {
                                dto.clss.Add(v);
                            }
                            else if (v.flag == "brand")
                            {
                                dto.brands.Add(v);
                            }
                        });
                    }

                    // Unlike QueryByBase, this method reads the message even when no rows come
                    // back.
                    var _error = sp_message.Value == DBNull.Value ? "" : (string)sp_message.Value;
                    if (_error != null)
                    {
                        error = _error.TryStr();
                    }
                }
                catch (Exception ex)
                {
                    dbTran.Rollback();
                    throw ex;
                }
            }

            return dto;
        }

        /// <summary>
        /// Runs the "portrait_acc" mode and maps the first row straight onto the returned DTO. Any
        /// further rows are ignored.
        /// </summary>
        public RptVipPortraitAnalysisAccDTO QueryByAcc(Dictionary<string, JToken> conditions, string CurrentOperId, string CurrentBranchNo, string CurrentBranchTradeType, bool IsAreaLogin, string CurrentAreaNo, DateTime? time, ref string error)
        {
            var dto = new RptVipPortraitAnalysisAccDTO();

            var parameter = GetParams(conditions, time);
            var sp_rptId = new SqlParameter("@rpt_id", SqlDbType.VarChar, 50) { SqlValue = "portrait_acc" };
            var sp_message = new SqlParameter("@message", SqlDbType.VarChar, 2000) { SqlValue = "", Direction = ParameterDirection.Output };
            parameter.Add(sp_message);
            parameter.Add(sp_rptId);

            var lst = new List<RptVipPortraitAnalysisAccDTO>();

            using (var dbTran = this.Repository.Database.BeginTransaction(IsolationLevel.ReadUncommitted))
            {
                try
                {

                    var list = this.Repository.Database.SqlQuery<RptVipPortraitAnalysisAccDTO>("exec pr_rpt_vip_portrait_analysis @rpt_id = @rpt_id , @card_id = @card_id, @beginDate = @beginDate, @endDate = @endDate, @message = @message out  ", parameter.ToArray()); ;

                    if (list != null)
                    {
                        lst = list.ToList();
                        if (lst == null || lst.Count == 0)
                        {
                            // With no rows, a blank DTO is returned and error is left as the
                            // caller passed it.
                            return dto;
                        }

                        dto = lst[0];
                    }

                    // DBNull becomes an empty string, so the caller's error is cleared when the
                    // procedure leaves no message.
                    var _error = sp_message.Value == DBNull.Value ? "" : (string)sp_message.Value;
                    if (_error != null)
                    {
                        error = _error.TryStr();
                    }
                }
                catch (Exception ex)
                {
                    dbTran.Rollback();
                    throw ex;
                }
            }

            return dto;
        }
    }
}
