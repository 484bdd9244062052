/*
 * Builds the SQL and parameters for a phone report that lists approved, unexpired stored-count
 * cards with their customer, service, remaining count and branch. The class overrides
 * BasePhoneReportAppService members. GetSqlString fills a SELECT template whose {0} placeholder
 * receives data-scope filters and optional search filters. GetParams creates the matching
 * @branch_no, @sale_id and @query values, so both methods must test the same condition keys in the
 * same way. MRVipCountQueryDTO holds one result row.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Core;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.Phone
{
    /// <summary>
    /// 微信
    /// </summary>
    public class MRVipCountQueryAppservice : BasePhoneReportAppService<MRVipCountQueryDTO>
    {
        /// <summary>
        /// 组合sql
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // strAllSql holds the SELECT template with a {0} placeholder. strCondSql collects
            // every WHERE addition and is substituted into that placeholder at the end.
            System.Text.StringBuilder strAllSql = new System.Text.StringBuilder();
            
            ///拼接条件sql部分
            System.Text.StringBuilder strCondSql = new System.Text.StringBuilder();

            strAllSql.Append("SELECT st.sheet_no,dbo.fn_getName_Tel_Show('0',st.cust_name) as cust_name,dbo.fn_getName_Tel_Show('1',st.tel_no) as tel_no,st.cust_no,stinfo.server_name as Consumer ,");
            strAllSql.Append("( SELECT TOP 1 t_bd_base_code.code_name FROM dbo.t_bd_base_code WHERE ( dbo.t_bd_base_code.type_no='JC') AND dbo.t_bd_base_code.code_id=stinfo.server_id) as server_id,");
            // When a card's stored_flag is 0, its remaining count ret_num is shown as text; any
            // other flag shows '不限'. This is why ret_num is a string column and a string DTO
            // property.
            strAllSql.Append("CASE WHEN stinfo.stored_flag=0 \r\n                         THEN  CONVERT(nvarchar(10),st.ret_num)  else '不限' end as ret_num ,");
            strAllSql.Append(" br.branch_name,st.valid_date,stinfo.stored_flag ");

            strAllSql.Append("FROM  t_rm_vip_stored st ");
            strAllSql.Append("left join t_rm_vip_storedInfo stinfo on  (st.server_no=stinfo.server_no and st.server_type_code=stinfo.server_id) ");
            // Only rows with approve_flag '1' are kept. valid_date is compared with today's date,
            // formatted yyyy-mm-dd by style 121, so a card valid through today still appears. The
            // {0} placeholder sits before the GROUP BY that is appended later, so every filter
            // lands inside the WHERE clause.
            strAllSql.Append("left join t_bd_branch_info br on st.branch_no=br.branch_no where 1=1 AND st.approve_flag='1' and (st.valid_date >=CONVERT(VARCHAR(10),GETDATE(),121))" + " {0} ");


            string strDataAuthority = this.GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // Operator "1001" skips all data-scope filters. For other operators, an empty
            // strDataAuthority in any branch below adds AND 1=2, so the query returns no rows
            // rather than unfiltered data.
            if (currentOperId != "1001")
            {
                if (currentBranchNo != "0000")
                {
                    if (!string.IsNullOrEmpty(strDataAuthority))
                    {
                        // A header branch sees branches whose branch_header equals the granted
                        // value, plus the branch with that number when its trade_type is '1'. Any
                        // other branch sees only rows whose first four branch_no characters equal
                        // the granted value.
                        if (IsBranchHeader(currentBranchNo))
                        {
                            strCondSql.Append(" AND left(br.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + strDataAuthority + " or (trade_type = '1' and branch_no =" + strDataAuthority + ") )");
                        }
                        else
                        {
                            strCondSql.Append(" AND left(br.branch_no,4)=" + strDataAuthority);
                        }
                    }
                    else
                    {
                        strCondSql.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000" && isAreaLogin != false)
                {
                    if (!string.IsNullOrEmpty(strDataAuthority))
                    {
                        strCondSql.Append(" AND left(br.branch_no,4) IN(" + strDataAuthority + ")");
                        strCondSql.Append(" AND left(br.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where trade_type='1' )");
                    }
                    else
                    {
                        strCondSql.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000")
                {
                    if (!string.IsNullOrEmpty(strDataAuthority))
                    {
                        strCondSql.Append(" AND left(br.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where branch_header != '0000' or trade_type='1' )");
                    }
                    else
                    {
                        strCondSql.Append(" AND 1=2");
                    }
                }
            }

            //装入查询条件 y
            if (conditions.ContainsKey("branch_no") && !String.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Each optional filter is added only when its key is present and its trimmed value
                // is non-empty. GetParams applies the same test, so every @name placed here has a
                // matching parameter.
                strCondSql.Append("and br.branch_no  LIKE @branch_no ");
            }

            //销售员
            if (conditions.ContainsKey("sale_id") && !String.IsNullOrEmpty(conditions["sale_id"].ToObject<string>().Trim()))
            {
                strCondSql.Append(" AND st.sale_man LIKE @sale_id");
            }
  
            if (conditions.ContainsKey("query") && !String.IsNullOrEmpty(conditions["query"].ToObject<string>().Trim()))
            {
                // A single @query value is matched against phone number, customer number and
                // customer name.
                strCondSql.Append(" AND (st.tel_no like @query or st.cust_no like @query or st.cust_name like @query)");
            }
            // Every column the SELECT list reads is grouped, plus tot_num, so rows identical in
            // all of those columns are returned once.
            strAllSql.Append(" group by st.tot_num, st.sheet_no,st.cust_name,st.tel_no,st.cust_no,stinfo.server_name ,stinfo.server_id,br.branch_name,st.ret_num,st.valid_date,stinfo.stored_flag");
       
            ////将查询条件sql嵌入到总sql中
            string str_sql = string.Format(strAllSql.ToString(), strCondSql.ToString());
            
            return str_sql;

        }

        /// <summary>
        /// 抽象方法：将从页面端传过来的查询参数装成SQL参数
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions)
        {
            ///生成sql参数
            List<SqlParameter> paramList = new List<SqlParameter>();

            //装入查询条件 y
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The trimmed branch number gets a trailing % for a prefix match; for example,
                // '01' becomes '01%'. The parameter is declared as VarChar of size 8.
                paramList.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%") { SqlDbType = System.Data.SqlDbType.VarChar, Size = 8 });
            }

            //销售员
            if (conditions.ContainsKey("sale_id") && !string.IsNullOrEmpty(conditions["sale_id"].ToObject<string>().Trim()))
            {
                // sale_id is also a prefix pattern; for example, 'S1' becomes 'S1%'.
                paramList.Add(new SqlParameter("@sale_id", conditions["sale_id"].ToObject<string>().Trim() + "%") { SqlDbType = System.Data.SqlDbType.VarChar, Size = 8 });
            }

            if (conditions.ContainsKey("query") && !string.IsNullOrEmpty(conditions["query"].ToObject<string>().Trim()))
            {
                // query is wrapped in % on both sides; for example, '138' becomes '%138%', so it
                // matches anywhere in the three searched columns.
                paramList.Add(new SqlParameter("@query", "%" + conditions["query"].ToObject<string>().Trim() + "%") { SqlDbType = System.Data.SqlDbType.VarChar, Size = 100 });
            }
            return paramList;
        }

        /// <summary>
        /// 获取默认排序字段
        /// </summary>
        protected override string GetDefaultSort()
        {
            // No default sort column is given, and the generated SQL has no ORDER BY.
            return string.Empty;
        }
    }


    /// <summary>
    /// 微信  会员统计单据明细
    /// </summary>
    public class MRVipCountQueryDTO : BasePhoneReportDTO
    {

        /// <summary>
        /// 单号
        /// </summary>
        public String sheet_no { get; set; }

        /// <summary>
        /// 客户名称
        /// </summary>
        public String cust_name { get; set; }

        /// <summary>
        /// 次数类型
        /// </summary>
        public String Consumer { get; set; }

        /// <summary>
        /// 机构
        /// </summary>
        public string branch_name { get; set; }

        /// <summary>
        /// 次数
        /// </summary>
        public string ret_num { get; set; }

        /// <summary>
        /// 有效期
        /// </summary>
        public DateTime valid_date { get; set; }

        /// <summary>
        /// 不限次标识
        /// </summary>
        public String stored_flag { get; set; }

        /// <summary>
        /// 电话
        /// </summary>
        public String tel_no { get; set; }

        /// <summary>
        /// 客户编号
        /// </summary>
        public String cust_no { get; set; }

        /// <summary>
        /// 卡类型编号
        /// </summary>
        public string server_id { get; set; }

    }
}
