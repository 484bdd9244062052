/*
 * Builds the SQL text and parameter list for the member information report, which
 * BaseReportAppService<RptVipInfoQueryDTO> uses through the overridden methods. GetSqlString fills
 * two placeholders in one fixed query. {0} receives filters appended to the WHERE clause. {1}
 * receives branch-scoping filters appended to the ON clause of the inner join with
 * t_bd_branch_info. GetParams must add a SqlParameter for every @name that GetSqlString emits, and
 * both test the same condition keys in the same way, so a filter added to one has to be mirrored
 * in the other. GetSumSqlString and GetDefaultSort refer to output column aliases of that query,
 * so renaming a selected column means updating them too.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Core;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
namespace EVMETOR.ESHOP5.Application.Vip
{
    #region DTO
    /// <summary>
    /// One report row. Property names line up with the column aliases in GetSqlString's SELECT.
    /// birthday is a string because the query converts it with CONVERT style 121 cut to 10
    /// characters (yyyy-mm-dd). vip_email, vip_spec_date1-3, modify_oper, modify_oper_name and
    /// modify_date are selected but have no property here.
    /// </summary>
    public class RptVipInfoQueryDTO : BaseReportDTO
    {

        /// <summary>
        /// 会员类型
        /// </summary>	
        public String card_type { get; set; }
        /// <summary>
        /// 卡号
        /// </summary>	
        public String card_id { get; set; }
        /// <summary>
        /// 代码
        /// </summary>	
        public String card_no { get; set; }
        /// <summary>
        /// 原卡号
        /// </summary>	
        public String source_card_id { get; set; }
        /// <summary>
        /// 父子卡号
        /// </summary>	
        public String father_card { get; set; }
        /// <summary>
        /// 推荐人卡号
        /// </summary>	
        public String referrer_id { get; set; }
        /// <summary>
        /// 姓名
        /// </summary>	
        public String vip_name { get; set; }
        /// <summary>
        /// 姓名助记符
        /// </summary>	
        public String vip_zjm { get; set; }
        /// <summary>
        /// 电话
        /// </summary>	
        public String vip_tel { get; set; }
        /// <summary>
        /// 手机
        /// </summary>	
        public String mobile { get; set; }
        /// <summary>
        /// 操作时间
        /// </summary>	
        [JsonConverter(typeof(EvmetorDateTimeConverter))]	
        public DateTime? oper_date { get; set; }
        /// <summary>
        /// 会员卡有效起始日期
        /// </summary>	
        [JsonConverter(typeof(EvmetorDateTimeConverter))]	
        public DateTime? vip_start_date { get; set; }
        /// <summary>
        /// 会员卡有效终止日期
        /// </summary>	
        [JsonConverter(typeof(EvmetorDateTimeConverter))]	
        public DateTime? vip_end_date { get; set; }
        /// <summary>
        /// 积分有效起始日期
        /// </summary>	
        [JsonConverter(typeof(EvmetorDateTimeConverter))]	
        public DateTime? sav_start_date { get; set; }
        /// <summary>
        /// 积分有效终止日期
        /// </summary>	
        [JsonConverter(typeof(EvmetorDateTimeConverter))]	
        public DateTime? sav_end_date { get; set; }

        /// <summary>
        /// 办理门店编号
        /// </summary>	
        public String branch_no { get; set; }

        /// <summary>
        /// 办理门店名称
        /// </summary>	
        public String branch_name { get; set; }

        /// <summary>
        /// 卡状态
        /// </summary>	
        public String cardstatus { get; set; }
        /// <summary>
        /// 储值
        /// </summary>	
        public Decimal? save_amt { get; set; }
        /// <summary>
        /// 交易额
        /// </summary>	
        public Decimal? consum_amt { get; set; }
        /// <summary>
        /// 授信额度
        /// </summary>	
        public Decimal? vip_creditamt { get; set; }
        /// <summary>
        /// 预付卡余额
        /// </summary>	
        public Decimal? residual_amt1 { get; set; }
        /// <summary>
        /// 交易次数
        /// </summary>	
        public Int32? consum_count { get; set; }
        /// <summary>
        /// 可用次数
        /// </summary>	
        public Int32? use_num { get; set; }
        /// <summary>
        /// 累计积分
        /// </summary>	
        public Decimal? acc_num { get; set; }
        /// <summary>
        /// 累计消减积分
        /// </summary>	
        public Decimal? dec_num { get; set; }
        /// <summary>
        /// 现有积分
        /// </summary>	
        public Decimal? now_acc_num { get; set; }
        /// <summary>
        /// 生日
        /// </summary>	
        public String birthday { get; set; }
        /// <summary>
        /// 地址
        /// </summary>	
        public String vip_add { get; set; }
        /// <summary>
        /// 操作员
        /// </summary>	
        public String oper_id { get; set; }

        /// <summary>
        /// 操作员
        /// </summary>	
        public String oper_id_name { get; set; }
        /// <summary>
        /// 性别
        /// </summary>	
        public String vip_sex { get; set; }
        /// <summary>
        /// 扩展属性1
        /// </summary>	
        public String annex_property1 { get; set; }
        /// <summary>
        /// 扩展属性2
        /// </summary>	
        public String annex_property2 { get; set; }
        /// <summary>
        /// 扩展属性3
        /// </summary>	
        public String annex_property3 { get; set; }
        /// <summary>
        /// 扩展属性4
        /// </summary>	
        public String annex_property4 { get; set; }
        /// <summary>
        /// 扩展属性5
        /// </summary>	
        public String annex_property5 { get; set; }
        /// <summary>
        /// 扩展属性6
        /// </summary>	
        public String annex_property6 { get; set; }
        /// <summary>
        /// 扩展属性7
        /// </summary>	
        public String annex_property7 { get; set; }
        /// <summary>
        /// 扩展属性8
        /// </summary>	
        public String annex_property8 { get; set; }
        /// <summary>
        /// 扩展属性9
        /// </summary>	
        public String annex_property9 { get; set; }
        /// <summary>
        /// 扩展属性10
        /// </summary>	
        public String annex_property10 { get; set; }

        /// <summary>
        /// 业务员
        /// </summary>	
        public String sale_man { get; set; }
        /// <summary>
        /// 微信vip
        /// </summary>	
        public String isWXVip { get; set; }
        /// <summary>
        /// Plus/Prime
        /// </summary>	
        public String plus_status { get; set; }
    }
    #endregion


    /// <summary>
    /// Holds no per-query state. Its only field is the settings service that decides card-type
    /// scoping; each query is assembled from the conditions dictionary and the operator context
    /// passed in.
    /// </summary>
    public class RptVipInfoQueryAppService : BaseReportAppService<RptVipInfoQueryDTO>
    {
        /// <summary>
        /// GetSqlString asks this service for a card-type list. For operators other than "1001", a
        /// non-empty result takes the place of every branch rule.
        /// </summary>
        private Domain.Vip.Contract.IVipSettingService _sysVipSet;
        public RptVipInfoQueryAppService()
        {
            _sysVipSet = new Domain.Vip.Implement.VipSettingService();
        }
        /// <summary>
        /// Returns the query with parameter names rather than values for user-entered fields;
        /// GetParams supplies the values. An optional filter applies only when its key is present
        /// and its trimmed string is non-empty, so a blank field means no filter. A key present
        /// with a JSON null makes ToObject&lt;string&gt;() return null, and the following .Trim()
        /// then throws.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions,
            string currentOperId, string currentBranchNo, string currentBranchTradeType,
            bool isAreaLogin, string currentAreaNo)
        {


            #region sql语句
            // The masked columns pass through dbo.fn_getName_Tel_Show with '0' for the name and
            // '1' for the phones. now_acc_num is acc_num minus dec_num with nulls as 0: 120 and
            // null give 120. The plus subquery yields '2' when stop_flag is '1', '1' when end_date
            // is already past, else '0', and only '0' shows as yes. annex_property10 joins type_no
            // 'V0'. Any brace other than {0} and {1} must be doubled because string.Format fills
            // this text.
            string sql = @"
SELECT DISTINCT
        a.card_id ,
        a.card_no ,
        consum_count ,
        dbo.fn_getName_Tel_Show('0',vip_name) as vip_name ,
        vip_zjm ,
        vip_sex ,
        vip_add ,
        dbo.fn_getName_Tel_Show('1',vip_tel) as vip_tel ,
        vip_email ,
        oper_date ,
        CONVERT(VARCHAR(10), birthday, 121) AS birthday ,
        dbo.fn_getName_Tel_Show('1',mobile) as mobile ,
        vip_start_date ,
        vip_end_date ,
        isnull(b.branch_name,'') AS branch_name ,
        sav_start_date ,
        sav_end_date ,
        oper_id ,
        dbo.fn_get_oper_name(oper_id) AS oper_id_name ,
        use_num ,
        dbo.fn_get_card_type_name(card_type) AS card_type ,
        ( ISNULL(acc_num, 0) - ISNULL(dec_num, 0) ) AS now_acc_num ,
        ISNULL(acc_num, 0) AS acc_num ,
        ISNULL(dec_num, 0) AS dec_num ,
        ISNULL(save_amt, 0) AS save_amt ,
        dbo.fn_get_residual_amt(residual_amt) AS residual_amt1 ,
           isnull(consum_amt,0) consum_amt,
        ISNULL(a.branch_no, '') AS branch_no ,
        source_card_id ,
        CASE card_status
          WHEN 0 THEN '正常'
          WHEN 1 THEN '无效'
          WHEN 2 THEN '挂失'
          WHEN 3 THEN '作废'
          WHEN 4 THEN '黑名单'
          ELSE ''
        END AS CARDSTATUS ,
        a.vip_spec_date1 ,
        a.vip_spec_date2 ,
        a.vip_spec_date3 ,
        a.father_card,
        a.referrer_id,
        v1.code_name as annex_property1,
        v2.code_name as annex_property2,
        v3.code_name as annex_property3,
        v4.code_name as annex_property4,
        v5.code_name as annex_property5,
        v6.code_name as annex_property6,
        v7.code_name as annex_property7,
        v8.code_name as annex_property8,
        v9.code_name as annex_property9,
        v10.code_name as annex_property10,
		c.sale_name as sale_man,
        a.vip_creditamt,
        (case ISNULL(a.openid,'') when '' then '否' else '是' end) as isWXVip,
        a.modify_oper,
        dbo.fn_get_oper_name(a.modify_oper) AS modify_oper_name ,
        a.modify_date
                
        ,(case when ISNULL(plus.plus_status,'') ='0' then '是' else '否' end ) as   plus_status

FROM    t_rm_vip_info a with(nolock) 
		INNER JOIN t_bd_branch_info b with(nolock)  ON a.branch_no = b.branch_no {1}
        LEFT JOIN (
			select  card_id, CASE WHEN ISNULL(stop_flag,'0')='1' THEN '2' WHEN end_date<GETDATE() THEN '1' ELSE '0' END AS plus_status
			from t_rm_vip_plusinfo 
		)as plus on plus.card_id = a.card_id

		LEFT JOIN t_rm_saleman c with(nolock) ON a.sale_id=c.sale_id
        LEFT JOIN t_bd_base_code v1 with(nolock)  ON v1.type_no = 'V1' AND v1.code_id = a.annex_property1
        LEFT JOIN t_bd_base_code v2 with(nolock)  ON v2.type_no = 'V2' AND v2.code_id = a.annex_property2
        LEFT JOIN t_bd_base_code v3 with(nolock)  ON v3.type_no = 'V3' AND v3.code_id = a.annex_property3
        LEFT JOIN t_bd_base_code v4 with(nolock)  ON v4.type_no = 'V4' AND v4.code_id = a.annex_property4
        LEFT JOIN t_bd_base_code v5 with(nolock)  ON v5.type_no = 'V5' AND v5.code_id = a.annex_property5
        LEFT JOIN t_bd_base_code v6 with(nolock)  ON v6.type_no = 'V6' AND v6.code_id = a.annex_property6
        LEFT JOIN t_bd_base_code v7 with(nolock)  ON v7.type_no = 'V7' AND v7.code_id = a.annex_property7
        LEFT JOIN t_bd_base_code v8 with(nolock)  ON v8.type_no = 'V8' AND v8.code_id = a.annex_property8
        LEFT JOIN t_bd_base_code v9 with(nolock)  ON v9.type_no = 'V9' AND v9.code_id = a.annex_property9
        LEFT JOIN t_bd_base_code v10 with(nolock)  ON v10.type_no = 'V0' AND v10.code_id = a.annex_property10
where 1=1 
{0}";
            #endregion

            // Filters for the WHERE clause, substituted into {0}. They may reference the plus
            // alias because the WHERE comes after every join.
            StringBuilder sbCond = new StringBuilder();
            // Filters attached to the ON clause of the inner join with t_bd_branch_info,
            // substituted into {1}. Because the join is inner, a row failing them is dropped just
            // as it would be by a WHERE filter.
            StringBuilder branchStrBuilder = new StringBuilder();

            

            // The date bounds compare a.oper_date. GetParams turns endDate into either an
            // end-of-day value or the supplied current time.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                sbCond.Append(" AND a.oper_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                sbCond.Append(" AND a.oper_date <= @endDate ");
            }
            // card_id, card_no, card_type and sale_man use LIKE, and GetParams appends '%', so
            // each is a prefix match. sale_man is compared with a.sale_id, not with a salesperson
            // name.
            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                sbCond.Append(" AND a.card_id LIKE @card_id");//将条件赋值到SQL中
            }
            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                sbCond.Append(" AND a.card_no LIKE @card_no");//将条件赋值到SQL中
            }
            if (conditions.ContainsKey("card_type") && !string.IsNullOrEmpty(conditions["card_type"].ToObject<string>().Trim()))
            {
                sbCond.Append(" AND a.card_type LIKE @card_type");//将条件赋值到SQL中
            }
            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                sbCond.Append(" AND a.sale_id LIKE @sale_man");//将条件赋值到SQL中
            }
            // Accepts a comma-separated list and rebuilds it from parsed integers, so only digits
            // and commas reach the SQL text. Example: "'0', 2,x" splits into '0', 2 and x; x fails
            // TryParse, giving IN (0,2). If no item parses, AND 1=2 makes the report empty rather
            // than dropping the filter.
            if (conditions.ContainsKey("card_status") && !string.IsNullOrEmpty(conditions["card_status"].ToObject<string>().Trim()))
            {
                List<string> statusList = new List<string>();
                foreach (string item in conditions["card_status"].ToObject<string>().Trim().Replace("\"", "").Split(','))
                {
                    int status;
                    if (int.TryParse(item.Trim().Trim('\''), out status))
                        statusList.Add(status.ToString());
                }
                if (statusList.Count > 0)
                    sbCond.AppendFormat(" AND a.card_status IN ({0})", string.Join(",", statusList));//将条件赋值到SQL中
                else
                    sbCond.Append(" AND 1=2");
            }
            // An exact match on the stored column, while the SELECT shows mobile after
            // fn_getName_Tel_Show.
            if (conditions.ContainsKey("mobile") && !string.IsNullOrEmpty(conditions["mobile"].ToObject<string>().Trim()))
            {
                sbCond.Append(" AND a.mobile = @mobile");//将条件赋值到SQL中
            }

            // "-1" or blank adds no plus filter. "0" keeps cards whose plus status is '0'. "1"
            // keeps all others, including cards with no plus row, since ISNULL turns those into
            // ''. Any other value adds nothing.
            if (conditions.ContainsKey("is_plus") && !string.IsNullOrEmpty(conditions["is_plus"].ToObject<string>().Trim()) && conditions["is_plus"].ToObject<string>().Trim() != "-1")
            {
                if (conditions["is_plus"].ToObject<string>().Trim() == "0")
                {
                    sbCond.Append(" AND ISNULL(plus.plus_status,'') ='0' ");
                }
                if (conditions["is_plus"].ToObject<string>().Trim() == "1")
                {
                    sbCond.Append(" AND ISNULL(plus.plus_status,'') <>'0' ");
                }
            }


            // Operator "1001" skips all of the scoping below. Every other operator is scoped using
            // GetGrantBranch and the settings service.
            if (currentOperId != "1001")
            {
                string grantBranchStr = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, false);
                // With sale_flag true, rows are limited to the @sale_id supplied by GetParams, and
                // no branch or card-type scoping is added.
                if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
                {
                    sbCond.Append(" and( a.sale_id = @sale_id ) ");
                }
                else
                {
                    // A non-empty use_card_type is spliced into IN (...) as returned, so it must
                    // already be a comma-separated SQL list. When present, it replaces every
                    // branch rule in this block.
                    string use_card_type = _sysVipSet.IsVipManageByAreaActive(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
                    // Branch "0000" with isAreaLogin true falls back to the granted branch list,
                    // and an empty list yields AND 1=2, so no rows are returned. Branch "0000"
                    // without area login adds no scoping here.
                    if (currentBranchNo == "0000" && isAreaLogin != false)
                    {
                        if (!string.IsNullOrEmpty(use_card_type))
                            sbCond.Append(" and a.card_type in (" + use_card_type + ") ");
                        else if (!string.IsNullOrEmpty(grantBranchStr))
                            branchStrBuilder.Append(" AND a.branch_no IN(" + grantBranchStr + ")");
                        else
                            branchStrBuilder.Append(" AND 1=2");
                    }
                    else if (currentBranchNo != "0000")
                    {
                        if (!string.IsNullOrEmpty(use_card_type))
                            sbCond.Append(" and a.card_type in (" + use_card_type + ") ");
                        else if (currentBranchTradeType == "1")
                        {
                            // IsVipOnly is indexed without a ContainsKey check, so conditions must
                            // contain it on this path. With "0", rows from branches whose
                            // isviponly is '0' are kept, as well as rows whose branch_no begins
                            // with a code from the branch set selected from t_bd_branch_info. Any
                            // other value keeps only that set.
                            if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")//非存在会员 本身包含自营部分
                            {
                                branchStrBuilder.Append(" AND ( b.isviponly='0' or left(b.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + grantBranchStr + " or (trade_type = '1' and branch_no =" + grantBranchStr + ") ) )");
                            }
                            else//存在会员  本身对于会员新增
                            {
                                branchStrBuilder.Append(" AND b.branch_no IN( select branch_no from t_bd_branch_info where branch_header = " + grantBranchStr + " or (trade_type = '1' and branch_no =" + grantBranchStr + ") )");
                            }
                        }
                        else
                        {
                            // For other trade types, "0" keeps every branch flagged isviponly '0'
                            // regardless of grants. Any other value requires isviponly '1' and
                            // membership in the granted list.
                            if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")//非存在会员
                            {
                                branchStrBuilder.Append(" AND b.isviponly='0'");
                            }
                            else//存在会员
                            {
                                branchStrBuilder.Append(" AND b.isviponly='1'");
                                branchStrBuilder.Append(" AND b.branch_no IN(" + grantBranchStr + ")");
                            }
                        }
                    }
                }
            }

            // branch_no and referrer_no go into {1} whatever the operator, including "1001".
            // branch_no is a prefix LIKE; referrer_no is an exact match on a.referrer_id.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                branchStrBuilder.Append(" AND b.branch_no LIKE @branch_no");//将条件赋值到SQL中
            }
            if (conditions.ContainsKey("referrer_no") && !string.IsNullOrEmpty(conditions["referrer_no"].ToObject<string>().Trim()))
            {
                branchStrBuilder.Append(" AND a.referrer_id = @referrer_no");//将条件赋值到SQL中
            }
            //格式化SQL字符串
            string queryStr = string.Format(sql, sbCond.ToString(), branchStrBuilder.ToString());

            return queryStr;

        }

        /// <summary>
        /// Totals the output aliases. residual_amt1 is therefore the value from
        /// dbo.fn_get_residual_amt, and now_acc_num is the computed difference, not raw table
        /// columns.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return @"SUM(save_amt) AS save_amt,SUM(consum_amt) AS consum_amt,
                     SUM(residual_amt1) AS residual_amt1,SUM(consum_count) AS consum_count,
                     SUM(acc_num) AS acc_num,SUM(dec_num) AS dec_num,SUM(now_acc_num) AS now_acc_num";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> listSqlParams = new List<SqlParameter>();

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // The begin bound is used as given, including its time of day, so a date-only
                // value starts at midnight.
                var dt = conditions["beginDate"].ToObject<DateTime?>();
                var beginTime = new DateTime(1900, 1, 1, 0, 0, 0);//当time为null时,设置默认最小时间
                if (dt.HasValue)
                {
                    beginTime = dt.Value;
                }
                //开始时间
                listSqlParams.Add(new SqlParameter("@beginDate", beginTime));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                // If the end day is today or later and time is supplied, the bound becomes time.
                // Otherwise it becomes 23:59:59 of that day: a past day D gives D 23:59:59. The
                // comparison is against today's date at midnight, so any value later today counts
                // as today.
                var dt = conditions["endDate"].ToObject<DateTime?>();
                var endTime = new DateTime(9999, 1, 1, 0, 0, 0);//当time为null时,设置默认最大时间
                if (dt.HasValue)
                {

                    //查询日期为当天的，取当前时间
                    if (DateTime.Compare(dt.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        endTime = time.Value;
                    }
                    else
                    {
                        endTime = dt.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                //结束时间
                listSqlParams.Add(new SqlParameter("@endDate", endTime));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The trailing % makes this a prefix pattern. The user text is a parameter value,
                // so any % or _ it contains still act as LIKE wildcards.
                listSqlParams.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {

                listSqlParams.Add(new SqlParameter("@card_id", conditions["card_id"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                listSqlParams.Add(new SqlParameter("@card_no", conditions["card_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("card_type") && !string.IsNullOrEmpty(conditions["card_type"].ToObject<string>().Trim()))
            {
                listSqlParams.Add(new SqlParameter("@card_type", conditions["card_type"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                listSqlParams.Add(new SqlParameter("@sale_man", conditions["sale_man"].ToObject<string>().Trim()+"%"));
            }
            if (conditions.ContainsKey("mobile") && !string.IsNullOrEmpty(conditions["mobile"].ToObject<string>().Trim()))
            {
                // mobile and referrer_no get no wildcard because their SQL uses "=".
                listSqlParams.Add(new SqlParameter("@mobile", conditions["mobile"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("referrer_no") && !string.IsNullOrEmpty(conditions["referrer_no"].ToObject<string>().Trim()))
            {
                listSqlParams.Add(new SqlParameter("@referrer_no", conditions["referrer_no"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
            {
                // When sale_id is absent, @sale_id is '' and matches only rows whose sale_id is an
                // empty string.
                listSqlParams.Add(new SqlParameter("@sale_id", conditions.ContainsKey("sale_id") ? conditions["sale_id"].ToString() : ""));
            }
           
            return listSqlParams;
        }

        /// <summary>
        /// These are output aliases. card_type sorts by the value from dbo.fn_get_card_type_name,
        /// not the raw code.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "card_type,card_id,vip_name";
        }
    }
}
