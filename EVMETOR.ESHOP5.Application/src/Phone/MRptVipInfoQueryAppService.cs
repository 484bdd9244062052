/*
 * Lists active VIP cards (card_status 0) with masked name and mobile, stored-value balance, net
 * points and a count of usable gift certificates. GetSqlString fills a fixed template through
 * string.Format, where {0} receives extra WHERE conditions and {1} extra conditions on the join to
 * the branch table b. The operator, branch, area-login flag and the card types from
 * IVipSettingService decide whether cards are limited by card type, branch or sales person.
 * GetParams binds the placeholders those conditions use, under the same tests.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Vip.Contract;
using EVMETOR.ESHOP5.Domain.Vip.Implement;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Phone
{
   public class MRptVipInfoQueryAppService : BasePhoneReportAppService<MRptVipInfoQueryDTO>
    {
       /// <summary>
       /// Consulted for the card types visible to the current operator.
       /// </summary>
       private IVipSettingService _sysVipSet;
       public MRptVipInfoQueryAppService()
       {
           _sysVipSet = new VipSettingService();
       }
       protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
       {
           StringBuilder sqlBuilder = new StringBuilder();
           StringBuilder joinBuilder = new StringBuilder();
           // Apart from {0} and {1}, the template holds no braces, which string.Format requires;
           // any brace added later must be doubled. Certificates with stored status 2 or 3 keep
           // it. Any other certificate is '1' when today is within its begin and end dates or
           // before its begin date, and '2' after its end. Only '1' is counted. DISTINCT collapses
           // the repeated rows the LEFT JOIN produces for a card with several usable certificates.
           string sql = @"SELECT DISTINCT 
a.card_id ,a.card_no ,dbo.fn_getName_Tel_Show('0',a.vip_name) as vip_name ,dbo.fn_getName_Tel_Show('1',a.mobile ) as mobile,
dbo.fn_get_residual_amt(a.residual_amt) AS residual_amt ,
( ISNULL(a.acc_num, 0) - ISNULL(a.dec_num, 0) ) AS acc_num ,
giftcert_count=(select count(*) from (
select (case status when '2' then '已终止' when '3' then '已用'
	else (case when (convert(varchar(10),getdate(),121) between convert(varchar(10),g.begin_date,121) 
	and convert(varchar(10),g.end_date,121)) then '可用' when (convert(varchar(10),getdate(),121)<convert(varchar(10),g.begin_date,121)) 
	then '可用' else '已终止' end ) end ) as cert_status,
    (case status when '2' then '2' when '3' then '3'  else 
    (case when (convert(varchar(10),getdate(),121) between convert(varchar(10),g.begin_date,121)
     and convert(varchar(10),g.end_date,121)) then '1' when (convert(varchar(10),getdate(),121)<convert(varchar(10),g.begin_date,121)) 
     then '1' else '2' end ) end ) as status 
     from t_rm_gift_certificate g  with(nolock) where g.card_id=a.card_id
     ) g where g.[status] like '1%')

FROM   t_rm_vip_info a with(nolock) 
INNER JOIN t_bd_branch_info b with(nolock)  ON a.branch_no = b.branch_no {1}
LEFT JOIN t_rm_saleman c with(nolock) ON a.sale_id=c.sale_id
LEFT JOIN t_rm_gift_certificate g  with(nolock) ON a.card_id=g.card_id and g.[status] like '1%'
where 1=1 {0}";
           // Operator 1001 gets no permission clause, but the branch_no, sale_id, query and
           // card_status filters below still apply.
           if (currentOperId != "1001")
           {
               string grantStr = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, false);
               //查VIP专员的条件
               if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
               {
                   sqlBuilder.Append(" and( a.sale_id = @sale_flag_id ) ");
               }
               else
               {
                   // A non-empty card-type list from the VIP setting service takes precedence over
                   // the branch rules below. It is spliced into the SQL as text.
                   string vipCardtypeList = _sysVipSet.IsVipManageByAreaActive(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
                   //区域管理数据权限
                   if (currentBranchNo == "0000" && isAreaLogin != false)
                   {
                       if (!string.IsNullOrEmpty(vipCardtypeList))
                       {
                           sqlBuilder.Append(" and a.card_type in (" + vipCardtypeList + ") ");
                       }
                       else if (!string.IsNullOrEmpty(grantStr))
                       {
                           joinBuilder.Append(" AND a.branch_no IN(" + grantStr + ")");
                       }
                       else
                       {
                           joinBuilder.Append(" AND 1=2");
                       }
                   }
                   else if (currentBranchNo != "0000")
                   {
                       //数据权限。
                       if (!string.IsNullOrEmpty(vipCardtypeList))
                       {
                           sqlBuilder.Append(" and a.card_type in (" + vipCardtypeList + ") ");
                       }
                       else if (currentBranchTradeType == "1")
                       {
                           if (conditions.ContainsKey("IsVipOnly"))
                           {
                               if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
                               {
                                   joinBuilder.Append(" AND ( b.isviponly='0' or left(b.branch_no,4) IN( select branch_no from t_bd_branch_info with(nolock) where branch_header = " + grantStr + " or (trade_type = '1' and branch_no =" + grantStr + ") ) )");
                               }
                               else
                               {
                                   joinBuilder.Append(" AND b.branch_no IN( select branch_no from t_bd_branch_info with(nolock) where branch_header = " + grantStr + " or (trade_type = '1' and branch_no =" + grantStr + ") )");
                               }
                           }
                       }
                       else
                       {
                           // For other branches, IsVipOnly "0" keeps only branches with isviponly
                           // '0'. Any other value requires isviponly '1' and a branch in grantStr.
                           if (conditions.ContainsKey("IsVipOnly") && conditions["IsVipOnly"] != null)
                           {
                               if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
                               {
                                   joinBuilder.Append(" AND b.isviponly='0'");
                               }
                               else
                               {
                                   joinBuilder.Append(" AND b.isviponly='1'");
                                   joinBuilder.Append(" AND b.branch_no IN(" + grantStr + ")");
                               }
                           }
                       }

                   }
               }
           }
           if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
           {
               // A prefix match, because GetParams appends % to branch_no.
               joinBuilder.Append(" AND b.branch_no LIKE @branch_no");
           }
           if (conditions.ContainsKey("sale_id") && !string.IsNullOrEmpty(conditions["sale_id"].ToObject<string>().Trim()))
           {
               sqlBuilder.Append(" AND a.sale_id LIKE @sale_id");
           }
           if (conditions.ContainsKey("query") && !string.IsNullOrEmpty(conditions["query"].ToObject<string>().Trim()))
           {
               sqlBuilder.Append(" AND (a.card_id like @query or a.card_no like @query or a.vip_zjm like @query or a.mobile like @query)");
           }
           //VIP启用条件提出来
           sqlBuilder.Append(" AND a.card_status IN (0)");


           // {0} receives the WHERE additions and {1} the join additions.
           sql = string.Format(sql, sqlBuilder, joinBuilder);

           return sql;
       }
       protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions)
       {
           List<SqlParameter> parms = new List<SqlParameter>();
           if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
           {
               // Takes the raw sale_id token text and falls back to an empty string when sale_id
               // is missing.
               parms.Add(new SqlParameter("@sale_flag_id", conditions.ContainsKey("sale_id") && conditions["sale_id"] != null ? conditions["sale_id"].ToString() : ""));
           }
           if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
           {
               // The trailing % makes a prefix pattern, so "0001" becomes "0001%". The Size of 8
               // counts the appended %.
               parms.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%") { SqlDbType = SqlDbType.VarChar, Size = 8 });
           }
           if (conditions.ContainsKey("sale_id") && !string.IsNullOrEmpty(conditions["sale_id"].ToObject<string>().Trim()))
           {
               parms.Add(new SqlParameter("@sale_id", conditions["sale_id"].ToObject<string>().Trim() + "%") { SqlDbType = SqlDbType.VarChar, Size = 8 });
           }
           if (conditions.ContainsKey("query") && !string.IsNullOrEmpty(conditions["query"].ToObject<string>().Trim()))
           {
               // A contains match, sized at 100 characters including both % signs.
               parms.Add(new SqlParameter("@query", "%" + conditions["query"].ToObject<string>().Trim() + "%") { SqlDbType = SqlDbType.VarChar, Size = 100 });
           }
           return parms;
       }
       protected override string GetDefaultSort()
       {
           // No default sort column is given.
           return string.Empty;
       }

    }
}
