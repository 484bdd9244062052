/*
 * Builds the SQL text and parameters for a report of item licences per branch, and offers branch
 * lookup queries. GetSqlString joins licence rows to item, branch, brand and class tables and
 * fills a WHERE fragment from the optional filters, branch scope and data rights. GetParams adds
 * the matching parameters under the same key checks, so the two methods must agree on which
 * filters apply. getLicesenceFlag stores the operator's licence flag in the flagGetLicen field,
 * and QueryBranches and QueryBranchById read that field when deciding whether to restrict results
 * to the login branch. The branch queries compose LINQ filters over branch info and left-join each
 * branch to its apply branch.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
namespace EVMETOR.ESHOP5.Application.Bas
{
    public partial class RptItemLicenceAppService : BaseReportAppService<RptItemLicenceDTO>
    {

        /// <summary>
        /// Returns the report SQL with all filter text substituted into the {0} placeholder. Each
        /// optional filter refers to an @-parameter that GetParams adds under the identical
        /// condition, so a filter added here needs a matching parameter there.
        /// </summary>
        protected override string GetSqlString(System.Collections.Generic.Dictionary<string, Newtonsoft.Json.Linq.JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            StringBuilder sql = new StringBuilder();

            // The (1=1) lets every appended fragment begin with AND, whichever filters are
            // present. Because string.Format fills {0} at the end, this text must contain no other
            // braces.
            sql.Append(@" select 
                            b.sheet_no,
                            b.branch_no,
                            c.branch_name, 
                            b.item_no,
                            a.item_subno,
                            a.item_name,
                            b.item_barcode, 
                            a.item_brand,
                            d.item_brandname,
                            e.item_clsno,
                            e.item_clsname,  
                            b.licence 
                        from t_bd_licence_info as b 
                        inner join t_bd_item_info a on a.item_no = b.item_no 
                        inner join t_bd_branch_info c on c.branch_no = b.branch_no 
                        inner join t_bd_item_brand d on d.item_brand = a.item_brand 
                        inner join t_bd_item_cls e on e.item_clsno = a.item_clsno 
                        where (1=1) {0}
                        ");

            StringBuilder condition = new StringBuilder();

            // A key that is present but blank after trimming adds no filter. For example, item_no
            // "  " is skipped here and in GetParams.
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                condition.Append(" AND a.item_no like @item_no ");
            }

            if (conditions.ContainsKey("item_barcode") && !string.IsNullOrEmpty(conditions["item_barcode"].ToObject<string>().Trim()))
            {
                condition.Append(" AND b.item_barcode like @item_barcode ");
            }

            // item_clsno and branch_no receive prefix patterns (value + "%") from GetParams, while
            // item_no, item_barcode and item_subno receive contains patterns.
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                condition.Append(" AND a.item_clsno like @item_clsno");
            }

            if (conditions.ContainsKey("item_subno") && !string.IsNullOrEmpty(conditions["item_subno"].ToObject<string>().Trim()))
            {
                condition.Append(" AND a.item_subno like @item_subno");
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                condition.Append(" AND ( b.branch_no like @branch_no )");
            }

            // Operator 1001 skips all branch scoping below and so sees licences of every branch.
            // Only the data-right filter further down can still limit it.
            string grantBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            if (currentOperId != "1001")
            {
                // operFlag is true unless the operator's licence flag is "1". The call also stores
                // that flag in flagGetLicen for the branch queries.
                bool operFlag = getLicesenceFlag(currentOperId) == "1" ? false : true;
                // Scoping compares only the first four characters of b.branch_no. For example, a
                // licence row with branch 00010203 matches a grant of 0001.
                if (currentBranchNo != "0000")
                {
                    // The trailing else pairs with this emptiness check, because the inner
                    // if/else-if/else chain is complete. An empty grant therefore appends AND 1=2,
                    // which yields no rows rather than all rows.
                    if (!string.IsNullOrEmpty(grantBranch))
                        if (IsBranchHeader(currentBranchNo))
                        {
                            // 总部查看所有
                            condition.Append(" AND left(b.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + grantBranch + " or (trade_type = '1' and branch_no =" + grantBranch + ") )");
                        }
                        else if (operFlag)
                        {
                            // 分店直接看当前分店
                            condition.Append(" AND left(b.branch_no,4)=" + grantBranch);
                        }
                        else
                        {
                            // 权限分店查看与总部相关的
                            condition.Append(" AND left(b.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header =(select branch_header from t_bd_branch_info where branch_no=" + grantBranch + ")  or (trade_type = '1' and branch_no =(select branch_header from t_bd_branch_info where branch_no=" + grantBranch + ")))");
                        }
                    else
                        condition.Append(" AND 1=2");
                }
                else if (currentBranchNo == "0000" && isAreaLogin != false)
                {
                    // For an area login at branch 0000, a licence-flagged operator is limited to
                    // the grant text itself, which is placed inside IN( ). Otherwise the same
                    // exclusion as the non-area 0000 case applies.
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        if (operFlag)
                        {
                            condition.Append(" AND left(b.branch_no,4) IN(" + grantBranch + ")");

                        }
                        else
                        {
                            // Drops licence rows whose four-character branch appears in
                            // t_bd_branch_info with a header other than 0000.
                            condition.Append(" AND left(b.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where branch_header != '0000' )");
                        }
                    }
                    else
                        condition.Append(" AND 1=2");

                }
                else if (currentBranchNo == "0000")
                {
                    // Without area login, grantBranch only decides between the exclusion below and
                    // no rows at all; operFlag plays no part here.
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        condition.Append(" AND left(b.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where branch_header != '0000' )");
                    }
                    else
                        condition.Append(" AND 1=2");
                }
            }
            //商品分类、品牌数据权限条件
            var dataRightType = Domain.Admin.Contract.DataRightType.Item;
            // CheckDataGrant must assign both out values, so the Item default on dataRightType and
            // the empty idStr are always overwritten before use.
            var idStr = "";
            var usePriceDataAuthorization = UsePriceDataAuthorization();
            var cdgFlg = CheckDataGrant(currentOperId, out dataRightType, out idStr);
            //是否采用价格役 价格体系分类授权
            if (usePriceDataAuthorization)
            {
                // When price data authorization is on, an operator without a data grant gets no
                // rows. When it is off, no brand or class filter is added at all.
                if (cdgFlg)
                {
                    if (dataRightType == DataRightType.Brand)
                    {
                        // The system value brand_one_level_6bit defaults to "0" when unset, which
                        // selects the prefix match.
                        string brand_one_level_6bit = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                        if (brand_one_level_6bit == "1")
                        {
                            // With the setting "1", whole brand codes must be listed in idStr,
                            // which is spliced into IN( ) as ready SQL list text.
                            condition.AppendFormat(" AND (a.item_brand IN({0})) ", idStr);
                        }
                        else
                        {
                            // Otherwise, a brand is kept if its first two or first one characters
                            // are listed. For example, brand 1203 matches an idStr entry of 12 or
                            // of 1.
                            condition.AppendFormat(" AND (left(a.item_brand,2) IN({0}) OR  left(a.item_brand,1) IN({0})) ", idStr);
                        }
                    }
                    else if (dataRightType == DataRightType.Item)
                    {
                        // Item class rights use the same one- or two-character prefix rule. For
                        // example, class 0305 passes when idStr lists 03 or 0.
                        condition.AppendFormat(" AND (left(a.item_clsno,2) IN({0}) OR left(a.item_clsno,1) IN({0})) ", idStr);
                    }
                }
                else
                {
                    condition.Append(" AND 1=2");
                }
            }

            // string.Format calls ToString on the condition builder and places its text at {0}.
            // With no filters this leaves just where (1=1).
            string sqlString = string.Format(sql.ToString(), condition);
            return sqlString;
        }

        //获取授权商品标志
        public string getLicesenceFlag(string oper_id)
        {
            // The flag is kept on the instance as well as returned, so later QueryBranches or
            // QueryBranchById calls on this instance use this operator's value.
            var oper = _operSrv.GetOperator(oper_id);
            flagGetLicen = oper.get_licesence_flag;
            return flagGetLicen;
        }

        /// <summary>
        /// Lists open branches (IsClose not "1") matching the filters, each with its apply branch.
        /// total is assigned 1 and is not derived from the result.
        /// </summary>
        public System.Collections.Generic.List<BranchDTO> QueryBranches(string loginBranchNo, bool isArea, string areaNo, string clsNo, string contrainTradeTypes, string filterTradeTypes, string query, int? pageIndex, int? pageSize, out int total)
        {
            //设置默认值
            total = 1;

            //获取集合对象
            var db = this.Repository.t_bd_branch_info;
            //初始化条件
            var d = db.Where(b => b.IsClose != "1");

            //判断条件
            if (!string.IsNullOrEmpty(query.Trim()) && !string.IsNullOrWhiteSpace(query.Trim()))
            {
                // Matches branches whose number or name contains the trimmed search text.
                d = d.Where(e => e.branch_no.Contains(query.Trim()) || e.branch_name.Contains(query.Trim()));
            }
            if (!string.IsNullOrEmpty(clsNo.Trim()) && !string.IsNullOrWhiteSpace(clsNo.Trim()))
            {
                // Branch class must start with the trimmed clsNo; for example, "01" matches class
                // "0103".
                d = d.Where(e => e.branch_clsno.StartsWith(clsNo.Trim()));
            }
            if (isArea && !string.IsNullOrEmpty(areaNo.Trim()))
            {
                // Compares the leading areaNo-length characters of branch_clsno, so this is a
                // prefix match. For example, area "02" matches class "0215".
                d = d.Where(e => e.branch_clsno.Substring(0, areaNo.Trim().Length) == areaNo.Trim());
            }
            else
            {
                // Outside area mode, results are limited to branches whose first four characters
                // equal the login branch. This is skipped when the last flag read by
                // getLicesenceFlag is "1" or the login branch is 0000.
                if (flagGetLicen != "1" && loginBranchNo.Trim() != "0000")
                    d = d.Where(e => e.branch_no.Substring(0, 4) == loginBranchNo.Trim());
            }
            if (!string.IsNullOrEmpty(contrainTradeTypes))
            {
                // Types are pipe-separated; for example, "1|3" keeps branches of trade type 1 or
                // 3.
                var arr = contrainTradeTypes.Split('|').ToList();
                d = d.Where(s => arr.Contains(s.trade_type));
            }
            if (!string.IsNullOrEmpty(filterTradeTypes))
            {
                var arr = filterTradeTypes.Split('|').ToList();
                // Keeps a branch only if its four-character parent exists as a four-character
                // branch whose trade type is not in the list. The inner join drops branches with
                // no such parent row.
                var result = from q1 in d
                             join r in this.Repository.t_bd_branch_info.Where(t => t.branch_no.Trim().Length == 4 && !arr.Contains(t.trade_type)) on q1.branch_no.Trim().Substring(0, 4) equals r.branch_no.Trim()
                             select q1;
                d = result;
            }
            var query2 = db.Where(s => s.apply_branch_no != "" && s.apply_branch_no != null);
            // The group join with DefaultIfEmpty is a left join, so branches without a matching
            // apply branch still appear, with empty apply fields.
            var collection = from t in d
                             join left1 in query2 on t.apply_branch_no equals left1.branch_no
                             into b
                             from l1 in b.DefaultIfEmpty()
                             select new BranchDTO
                             {
                                 id = t.branch_no,
                                 name = t.branch_name,
                                 man = t.branch_man,
                                 tel = t.branch_tel,
                                 apply_branch_no = l1.branch_no,
                                 apply_branch_name = l1.branch_name
                             };
            // Pages are 1-based and ordered by branch number. For example, pageIndex 3 with
            // pageSize 20 skips 40 rows and takes 20; if either value is missing, every row is
            // returned.
            if (pageIndex.HasValue && pageSize.HasValue)
            {
                collection = collection.OrderBy(i => i.id).Skip((pageSize.Value) * (pageIndex.Value - 1)).Take(pageSize.Value);
            }
            return collection.ToList();
        }

        /// <summary>
        /// Same as the other overload, except that a non-empty status keeps closed branches in the
        /// result.
        /// </summary>
        public List<BranchDTO> QueryBranches(
            string loginBranchNo, bool isArea, string areaNo, string clsNo,
            string contrainTradeTypes, string filterTradeTypes, string status, string query, int? pageIndex, int? pageSize, out int total)
        {
            //设置默认值
            var totals = 1;
            total = totals;

            //获取集合对象
            IQueryable<t_bd_branch_info> d = this.Repository.t_bd_branch_info.AsQueryable();

            //初始化条件
            if (status == null || string.IsNullOrEmpty(status))
            {
                d = d.Where(b => b.IsClose != "1");
            }
            //判断条件
            if (!string.IsNullOrEmpty(query.Trim()) && !string.IsNullOrWhiteSpace(query.Trim()))
            {
                d = d.Where(e => e.branch_no.Contains(query.Trim()) || e.branch_name.Contains(query.Trim()));
            }
            if (!string.IsNullOrEmpty(clsNo.Trim()) && !string.IsNullOrWhiteSpace(clsNo.Trim()))
            {
                d = d.Where(e => e.branch_clsno.StartsWith(clsNo.Trim()));
            }
            if (isArea && !string.IsNullOrEmpty(areaNo.Trim()))
            {
                d = d.Where(e => e.branch_clsno.Substring(0, areaNo.Trim().Length) == areaNo.Trim());
            }
            else
            {
                if (flagGetLicen != "1" && loginBranchNo.Trim() != "0000")
                    d = d.Where(e => e.branch_no.Substring(0, 4) == loginBranchNo.Trim());
            }
            if (!string.IsNullOrEmpty(contrainTradeTypes))
            {
                var arr = contrainTradeTypes.Split('|').ToList();
                d = d.Where(s => arr.Contains(s.trade_type));
            }
            if (!string.IsNullOrEmpty(filterTradeTypes))
            {
                var arr = filterTradeTypes.Split('|').ToList();
                var result = from q1 in d
                             join r in this.Repository.t_bd_branch_info.Where(t => t.branch_no.Trim().Length == 4 && !arr.Contains(t.trade_type)) on q1.branch_no.Trim().Substring(0, 4) equals r.branch_no.Trim()
                             select q1;
                d = result;
            }
            // Apply branches are looked up over the whole branch table, so a closed branch can
            // still appear as an apply branch.
            var query2 = this.Repository.t_bd_branch_info.Where(s => s.apply_branch_no != "" && s.apply_branch_no != null);
            var collection = from t in d
                             join left1 in query2 on t.apply_branch_no equals left1.branch_no
                             into b
                             from l1 in b.DefaultIfEmpty()
                             select new BranchDTO
                             {
                                 id = t.branch_no,
                                 name = t.branch_name,
                                 man = t.branch_man,
                                 tel = t.branch_tel,
                                 apply_branch_no = l1.branch_no,
                                 apply_branch_name = l1.branch_name
                             };
            if (pageIndex.HasValue && pageSize.HasValue)
            {
                collection = collection.OrderBy(i => i.id).Skip((pageSize.Value) * (pageIndex.Value - 1)).Take(pageSize.Value);
            }
            return collection.ToList();
        }

        /// <summary>
        /// Finds branches whose number contains the trimmed id. A blank id returns null rather than
        /// an empty list.
        /// </summary>
        public System.Collections.Generic.List<BranchDTO> QueryBranchById(string id, string tradeType, string filterTradeType, string clsNo, string branchNo, bool isArea, string areaNo)
        {
            if (string.IsNullOrEmpty(id.Trim()))
            {
                return null;
            }

            var db = this.Repository.t_bd_branch_info;
            IQueryable<t_bd_branch_info> query = (from b in db
                                                  where b.IsClose != "1" && b.branch_no.Contains(id.Trim())
                                                  select b);

            if (isArea && !string.IsNullOrEmpty(areaNo.Trim()))
            {
                // Unlike QueryBranches, area mode here requires the branch class to equal areaNo
                // exactly, not merely to start with it.
                query = (from b in query
                         where b.branch_clsno == areaNo.Trim()
                         select b);
            }
            else
            {
                if (flagGetLicen != "1" && branchNo.Trim() != "0000")
                    query = (from b in query
                             where b.branch_no.Substring(0, 4) == branchNo.Trim()
                             select b);
            }
            // Include and exclude lists test the branch's own trade type. For example, tradeType
            // "5|6" and filterTradeType "6" leave only type 5.
            if (!string.IsNullOrEmpty(tradeType))
            {
                var arr = tradeType.Split('|').ToList();
                query = query.Where(s => arr.Contains(s.trade_type));
            }
            if (!string.IsNullOrEmpty(filterTradeType))
            {
                var arr = filterTradeType.Split('|').ToList();
                query = query.Where(s => !arr.Contains(s.trade_type));
            }
            // This is a substring test, so any tradeType text containing the character 5 takes
            // this path. Each branch's four-character parent must then exist with a trade type
            // other than 8, 5 or 6, and results are sorted by branch number.
            if (!string.IsNullOrEmpty(tradeType) && tradeType.Contains("5"))
            {
                //小组为5、6 并排除本身
                var querys = from b in query
                             join b1 in this.Repository.t_bd_branch_info on b.branch_no.Substring(0, 4) equals b1.branch_no
                             where b1.trade_type != "8" && b1.trade_type != "5" && b1.trade_type != "6"
                             orderby b.branch_no
                             select b;
                query = querys;
            }
            var query2 = db.Where(s => s.apply_branch_no != "" && s.apply_branch_no != null);

            var collection = from t in query
                             join l1 in query2
                             on t.apply_branch_no equals l1.branch_no
                             into b
                             from l in b.DefaultIfEmpty()
                             select new BranchDTO
                             {
                                 id = t.branch_no,
                                 name = t.branch_name,
                                 man = t.branch_man,
                                 tel = t.branch_tel,
                                 apply_branch_no = l.branch_no,
                                 apply_branch_name = l.branch_name
                             };
            return collection.ToList();
        }

        /// <summary>
        /// Adds one parameter for each filter GetSqlString wrote, using the same key and blank
        /// checks; time is not used.
        /// </summary>
        protected override System.Collections.Generic.List<System.Data.SqlClient.SqlParameter> GetParams(System.Collections.Generic.Dictionary<string, Newtonsoft.Json.Linq.JToken> conditions, DateTime? time)
        {
            List<SqlParameter> parameters = new List<SqlParameter>();

            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                // Wraps the value for a contains match; for example, " A1 " becomes "%A1%".
                parameters.Add(new SqlParameter("@item_no", "%" + conditions["item_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_barcode") && !string.IsNullOrEmpty(conditions["item_barcode"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@item_barcode", "%" + conditions["item_barcode"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                // Class numbers match by prefix; for example, "01" becomes "01%".
                parameters.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_subno") && !string.IsNullOrEmpty(conditions["item_subno"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@item_subno", "%" + conditions["item_subno"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Branch numbers also match by prefix, so "0001" selects every branch starting
                // with 0001.
                parameters.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }

            return parameters;
        }
    }
}
