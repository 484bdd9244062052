/*
 * Produces a report of archived till sale lines and a preview of one archived receipt.
 * GetSqlString and GetParams read the same conditions dictionary. Each key that holds non-blank
 * text adds a WHERE fragment in the first and a parameter of the same name in the second, so the
 * two methods must change together. The group, order, sum and default-sort methods give grouping
 * by sell way and totals of quantity and amounts. QueryPos runs one three-statement batch for a
 * flow number and hands the DataSet to CreatePosPreviewDTO, which maps sale lines, payments and
 * points into a PosPreviewDTO.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Common;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// Supplies report SQL, parameters, grouping and totals typed to RptSaleFlowHisDTO rows, and
    /// adds a receipt preview built from the same archive tables.
    /// </summary>
    public class RptSaleFlowHisAppService : BaseGroupReportAppService<RptSaleFlowHisDTO>
    {
        #region 暴露方法

        /// <summary>
        /// Returns the full report query with the filter placeholders in place. The result depends
        /// only on which condition keys hold non-blank text and on the brand setting. In the
        /// SELECT, discount divides the stored a.sale_price, not the negated alias, so a line
        /// priced 8 against 10 gives 0.8 for a sale and for a return alike. A line with
        /// source_price 0 gives 0. ret_memo looks up the return reason only for sell way B.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions,
            string currentOperId, string currentBranchNo, string currentBranchTradeType,
            bool isAreaLogin, string currentAreaNo)
        {
            // The {0} placeholder receives the WHERE clause built below. Every filter is a plain
            // parameter, so the text of this query never changes with user input. Sell ways B and
            // D are negated in price, quantity and amount, so grouped SUMs net returns against
            // sales.
            string sql = @"                
                SELECT
                    
                    flow_id = a.flow_id,
                    flow_no=a.flow_no ,
                    branch_no=a.branch_no ,
                    branch_name=d.branch_name ,
                    item_no=a.item_no ,
                    unit_no=b.unit_no ,
                    spec_name=( CASE ISNULL(a.spec_flag, '')
                        WHEN 'pc' THEN '议价'
                        WHEN 'pd' THEN '手工折扣'
                        WHEN 'pv' THEN '会员价'
                        WHEN ''
                        THEN ( CASE WHEN LEN(ISNULL(a.plan_no, '')) > 0 THEN '方案促销'
                                    ELSE ''
                               END )
                        ELSE ''
                      END ) ,
                    sup_name=sup.sup_name,
                    item_brand = brand.item_brand,
                    item_brandname=brand.item_brandname,
                    source_price=a.source_price ,
                    source_amt=ISNULL(( a.source_price * ( CASE a.sell_way WHEN 'B' THEN -sale_qnty ELSE sale_qnty END )),0),
                    sale_price = ( CASE a.sell_way
                                     WHEN 'A' THEN a.sale_price
                                     WHEN 'B' THEN -( a.sale_price )
                                     WHEN 'C' THEN a.sale_price
                                     WHEN 'D' THEN -( a.sale_price )
                                   END ) ,
                    sale_qty = ( CASE a.sell_way
                                    WHEN 'A' THEN a.sale_qnty
                                    WHEN 'B' THEN -( a.sale_qnty )
                                    WHEN 'C' THEN a.sale_qnty
                                    WHEN 'D' THEN -( a.sale_qnty )
                                  END ) ,
                    sale_amt = ( CASE a.sell_way 
	                                WHEN 'A' THEN a.sale_money 
	                                WHEN 'B' THEN -( a.sale_money )
	                                WHEN 'C' THEN a.sale_money 
	                                WHEN 'D' THEN -( a.sale_money ) 
                                  END ) ,
                    sell_way = ( CASE a.sell_way WHEN 'A' THEN '销售' WHEN 'B' THEN '退货' WHEN 'C' THEN '赠送' ELSE a.sell_way END ) ,        
                    in_price= pc.price,
                    in_amt=pc.price * ( CASE a.sell_way WHEN 'B' THEN -sale_qnty ELSE sale_qnty END ),
                    oper_id=a.oper_id ,
                    oper_name=o.oper_name,
                    sale_man=a.sale_man ,
                    sale_name=ISNULL(sale.sale_name, '默认营业员'),
                    oper_date=a.oper_date ,
                    item_subno=b.item_subno ,
                    item_clsname = cls.item_clsname ,
                    item_name=b.item_name ,
                    item_size=b.item_size ,
                    vip_no=a.card_id,
                    card_no=a.card_no,
                    vip_name=ISNULL(i.vip_name, ''),
                    supcust_no=b.main_supcust,
                    item_clsno=b.item_clsno ,       
                    memo=a.memo ,
                    ret_memo=( CASE a.sell_way
                        WHEN 'B' THEN ( SELECT TOP ( 1 )
                                                code_name
                                        FROM    t_bd_base_code
                                        WHERE   type_no = 'RT'
                                                AND code_id = ISNULL(a.memo, '')
                                      )
                        ELSE ''
                      END ) ,
                    discount =( CASE a.source_price WHEN 0 THEN 0 ELSE ( a.sale_price / a.source_price )END ),
                    item_barcode=a.item_barcode ,
                    produce_date=a.produce_date,
                    valid_date=a.valid_date,
                    pro_code1 = s1.code_name, 
                    pro_code2 = s2.code_name, 
                    pro_code3 = s3.code_name, 
                    pro_code4 = s4.code_name, 
                    pro_code5 = s5.code_name, 
                    pro_code6 = s6.code_name,
                    voucher_no=c.voucher_no  
                FROM    t_rm_saleflow_his a
                    LEFT JOIN t_bd_item_info b ON a.item_no = b.item_no
                    LEFT JOIN t_rm_payflow_his c ON a.flow_no = c.flow_no AND c.oper_id = a.oper_id AND c.flow_id = 1                                    
                    LEFT JOIN t_bd_branch_info_his d ON a.branch_no = d.branch_no
                    LEFT JOIN t_rm_vip_info i ON a.card_id = i.card_id
                    LEFT JOIN t_sys_operator o ON a.oper_id = o.oper_id     
                    LEFT JOIN t_bd_supcust_info sup ON sup.supcust_no=b.main_supcust AND sup.supcust_flag='S'
                    LEFT JOIN t_bd_item_brand brand ON brand.item_brand = b.item_brand
                    LEFT JOIN t_bd_item_cls cls ON cls.item_clsno=b.item_clsno 
                    LEFT JOIN t_rm_saleman sale ON sale.sale_id=a.sale_man
                    LEFT JOIN t_pc_branch_price pc ON pc.branch_no=LEFT(a.branch_no, 4) AND pc.item_no=a.item_no
                    LEFT JOIN t_bd_base_code s1 ON s1.type_no = 'S1' AND s1.code_id=b.pro_code1
                    LEFT JOIN t_bd_base_code s2 ON s2.type_no = 'S2' AND s2.code_id=b.pro_code2
                    LEFT JOIN t_bd_base_code s3 ON s3.type_no = 'S3' AND s3.code_id=b.pro_code3
                    LEFT JOIN t_bd_base_code s4 ON s4.type_no = 'S4' AND s4.code_id=b.pro_code4
                    LEFT JOIN t_bd_base_code s5 ON s5.type_no = 'S5' AND s5.code_id=b.pro_code5
                    LEFT JOIN t_bd_base_code s6 ON s6.type_no = 'S6' AND s6.code_id=b.pro_code6
                {0}";
            // The parameter names appended here must match, one for one, the parameters GetParams
            // adds under the same key checks. A name added on one side only makes the command
            // fail.
            StringBuilder conditionStr = new StringBuilder();
            // A key counts as set only when its trimmed text is non-empty, so whitespace adds no
            // fragment. The same test guards every filter here and in GetParams. In the query
            // above, in_price is found in t_pc_branch_price under the first four characters of the
            // branch number: branch "0001A2" uses the row for "0001". voucher_no comes from the
            // payment row with flow_id 1.
            if (conditions.ContainsKey("beginDate")
                && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // Both date bounds are inclusive. GetParams may move @endDate to the end of the
                // day or to a cutoff time.
                conditionStr.Append(" AND a.oper_date >= @beginDate ");
            }

            if (conditions.ContainsKey("endDate")
                && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                conditionStr.Append(" AND a.oper_date <= @endDate ");
            }

            if (conditions.ContainsKey("sheet_no")
                && !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim()))
            {
                // The sheet_no key filters the receipt flow number by prefix.
                conditionStr.Append(" AND a.flow_no LIKE @sheet_no");
            }

            if (conditions.ContainsKey("branch_no")
                && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Because the match is by prefix, a short code such as "01" selects every branch
                // whose number starts with it.
                conditionStr.Append(" AND a.branch_no LIKE @branch_no");
            }

            if (conditions.ContainsKey("item_no")
                && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                conditionStr.Append(" AND a.item_no LIKE @item_no");
            }

            if (conditions.ContainsKey("item_name")
                && !string.IsNullOrEmpty(conditions["item_name"].ToObject<string>().Trim()))
            {
                // item_name comes through the LEFT JOIN to t_bd_item_info. A line whose item has
                // no row there compares NULL, fails the test and drops out.
                conditionStr.Append(" AND b.item_name LIKE @item_name");
            }

            if (conditions.ContainsKey("item_clsno")
                && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                // Class numbers match by prefix, so a parent class code also selects lines from
                // every class whose code starts with it.
                conditionStr.Append(" AND b.item_clsno LIKE @item_clsno");
            }

            if (conditions.ContainsKey("item_brand")
                && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                // The same setting is read again in GetParams. Both reads must agree, or
                // @item_brand carries a "%" into an equality test or lacks one for LIKE.
                string brand_level6 = this._sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                // A setting value of "1" switches to an exact brand match. Any other value, such
                // as the default argument "0", keeps the prefix match.
                if (brand_level6 == "1")
                {
                    conditionStr.Append(" AND b.item_brand = @item_brand");
                }
                else
                {
                    conditionStr.Append(" AND b.item_brand LIKE @item_brand");
                }
                
            }

            if (conditions.ContainsKey("supcust_no")
                && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                // The supplier filter tests the item's main supplier, not a supplier on the sale
                // line itself.
                conditionStr.Append(" AND b.main_supcust LIKE @supcust_no");
            }

            if (conditions.ContainsKey("oper_id")
                && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                // The operator is matched by prefix, so "1" also keeps lines from operators "10"
                // and "1A".
                conditionStr.Append(" AND a.oper_id LIKE @oper_id");
            }

            if (conditions.ContainsKey("sale_man")
                && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                // The salesperson id is matched by prefix against the raw a.sale_man, not the
                // display name chosen in the SELECT.
                conditionStr.Append(" AND (a.sale_man LIKE @sale_man)");
            }
            if (conditions.ContainsKey("card_no")
                && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                // One card value is tested against both the card number and the card id. Either
                // match keeps the line.
                conditionStr.Append(" AND (a.card_no LIKE @card_no or a.card_id like @card_no ) ");
            }
            if (conditions.ContainsKey("sell_way")
                && !string.IsNullOrEmpty(conditions["sell_way"].ToObject<string>().Trim()))
            {
                // Here sell_way is the stored one-letter code, matched exactly, not the text label
                // the SELECT puts under the same name.
                conditionStr.Append(" AND a.sell_way=@sell_way");
            }
            if (conditions.ContainsKey("pos_no")
                && !string.IsNullOrEmpty(conditions["pos_no"].ToObject<string>().Trim()))
            {
                // The till number is taken as characters 5 to 8 of the flow number. For flow_no
                // "AB123456X", LEFT 8 gives "AB123456" and RIGHT 4 gives "3456". The parameter
                // gets no "%", so the match is exact.
                conditionStr.Append(" AND RIGHT(LEFT(a.flow_no,8),4)=@pos_no");
            }
            if (conditions.ContainsKey("item_barcode")
                && !string.IsNullOrEmpty(conditions["item_barcode"].ToObject<string>().Trim()))
            {
                conditionStr.Append(" AND a.item_barcode LIKE @item_barcode");
            }
            if (conditions.ContainsKey("branch_clsno")
                && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                // Branch class is resolved through t_bd_branch_info, while the branch name shown
                // comes from t_bd_branch_info_his. A branch absent from the former is excluded by
                // this filter.
                conditionStr.Append(" AND a.branch_no IN (SELECT branch_no FROM t_bd_branch_info WHERE branch_clsno LIKE @branch_clsno)");
            }
            // Each fragment starts with AND, so "WHERE 1=1" anchors the chain. With no filter at
            // all, the whole archive is queried without a WHERE clause.
            string conditionString = conditionStr.Length > 0 ? string.Format(" WHERE 1=1 {0}", conditionStr.ToString()) : "";
            // string.Format runs over the whole query text, so any literal brace added to the SQL
            // must be doubled, or Format throws.
            string sqlString = string.Format(sql, conditionString);
            return sqlString;

        }

        /// <summary>
        /// Only the quantity and amount columns are totalled. The unit-price columns and discount
        /// are left out of the summary row.
        /// </summary>
        protected override string GetSumSqlString()
        {
            // The aliases must equal the column names in the SELECT and the keys in
            // GetSumDictionary, so the totals land in the right fields.
            return @"SUM(sale_qty) AS sale_qty, SUM(sale_amt) AS sale_amt,
                     SUM(source_amt) AS source_amt,SUM(in_amt) AS in_amt";
        }

        /// <summary>
        /// Gives the same four totals as GetSumSqlString, keyed by the property each one fills.
        /// </summary>
        protected override Dictionary<string, SumExpression> GetSumDictionary()
        {
            // Keys are DTO property names. Adding a duplicate key throws.
            Dictionary<string, SumExpression> expressionDic = new Dictionary<string, SumExpression>();
            expressionDic.Add("sale_qty", new SumExpression("SUM(sale_qty)"));
            expressionDic.Add("sale_amt", new SumExpression("SUM(sale_amt)"));
            expressionDic.Add("source_amt", new SumExpression("SUM(source_amt)"));
            expressionDic.Add("in_amt", new SumExpression("SUM(in_amt)"));
            return expressionDic;
        }

        /// <summary>
        /// Builds the parameter list for the placeholders GetSqlString wrote. The time argument is
        /// read only when the end date is set.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> parameters = new List<SqlParameter>();
            DateTime? tempDate;
            // The begin date is used as given, time of day included. It gets no end-of-day
            // widening.
            if (conditions.ContainsKey("beginDate")
                && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // Text that parses to no date falls back to midnight of 1900-01-01, which leaves
                // the lower bound effectively open.
                tempDate = conditions["beginDate"].ToObject<DateTime?>();
                DateTime tempBeginDate = new DateTime(1900, 1, 1, 0, 0, 0);
                if (tempDate.HasValue)
                {
                    tempBeginDate = tempDate.Value;
                }
                parameters.Add(new SqlParameter("@beginDate", tempBeginDate));
            }

            if (conditions.ContainsKey("endDate")
                && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                tempDate = conditions["endDate"].ToObject<DateTime?>();
                // If the end text parses to no date, the upper bound becomes the start of year
                // 9999.
                DateTime tempEndDate = new DateTime(9999, 1, 1, 0, 0, 0);
                if (tempDate.HasValue)
                {
                    // An end date of today or later, when a cutoff time is passed in, is replaced
                    // by that time. A later value never widens the window past the moment supplied
                    // by the caller.
                    if (DateTime.Compare(tempDate.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        tempEndDate = time.Value;
                    }
                    else if(tempDate.Value.TimeOfDay.Ticks ==0)
                    {
                        tempEndDate = tempDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                    else
                    {
                        tempEndDate = tempDate.Value;
                    }
                }
                // This value is added only under the same key test that wrote "@endDate" into the
                // SQL, keeping the two lists aligned.
                parameters.Add(new SqlParameter("@endDate", tempEndDate));
            }

            if (conditions.ContainsKey("sheet_no")
                && !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim()))
            {
                // The trailing "%" turns every LIKE filter into a prefix match. "12" matches "12",
                // "120" and "12A". A "%" or "_" typed by the user still acts as a wildcard.
                parameters.Add(new SqlParameter("@sheet_no", conditions["sheet_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("branch_no")
                && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The branch filter gets the same prefix form, so "01" becomes "01%".
                parameters.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_no")
                && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_name")
                && !string.IsNullOrEmpty(conditions["item_name"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@item_name", conditions["item_name"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_clsno")
                && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                // The item class code gets the prefix form to match the LIKE in GetSqlString.
                parameters.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_brand")
                && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                string brand_level6 = this._sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                if (brand_level6 == "1")
                {
                    // In exact mode the trimmed brand code is passed without "%", so it is
                    // compared with "=".
                    parameters.Add(new SqlParameter("@item_brand",
                    conditions["item_brand"].ToObject<string>().Trim()));
                }
                else
                {
                    // In prefix mode "%" is appended for LIKE, so brand "12" also matches "123".
                    parameters.Add(new SqlParameter("@item_brand",
                        conditions["item_brand"].ToObject<string>().Trim() + "%"));
                }
                
            }

            if (conditions.ContainsKey("supcust_no")
                && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@supcust_no", conditions["supcust_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("oper_id")
                && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@oper_id", conditions["oper_id"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("sale_man")
                && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@sale_man", conditions["sale_man"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("card_no")
                && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                // One parameter serves both card tests in the SQL, so the card number and card id
                // share the same prefix.
                parameters.Add(new SqlParameter("@card_no", conditions["card_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sell_way")
                && !string.IsNullOrEmpty(conditions["sell_way"].ToObject<string>().Trim()))
            {
                // No "%" is added here, because sell_way is compared with "=".
                parameters.Add(new SqlParameter("@sell_way", conditions["sell_way"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("pos_no")
                && !string.IsNullOrEmpty(conditions["pos_no"].ToObject<string>().Trim()))
            {
                // Passed trimmed and without "%". It is compared with at most four characters of
                // the flow number, so a longer value never matches.
                parameters.Add(new SqlParameter("@pos_no", conditions["pos_no"].ToObject<string>().Trim()));
            }

            if (conditions.ContainsKey("item_barcode")
                && !string.IsNullOrEmpty(conditions["item_barcode"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@item_barcode", conditions["item_barcode"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("branch_clsno")
                && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + "%"));
            }
            // SqlClient binds parameters by name, so the order of this list need not follow the
            // order of the fragments.
            return parameters;
        }

        /// <summary>
        /// 分组列名
        /// </summary>
        /// <returns></returns>
        protected override List<string> GetGroupByFields()
        {
            // Grouping uses the sell_way text label, not the one-letter code. Rows with code D keep
            // the code as their label and group under it.
            List<string> groupFields = new List<string>()
            {
                "sell_way"
            };
            return groupFields;
        }

        /// <summary>
        /// Supplies the ORDER BY terms for grouped output, with the direction written inside each
        /// string.
        /// </summary>
        protected override List<string> GetOrderByFields()
        {
            // The variable is named groupFields, but it holds sort terms and not grouping columns.
            List<string> groupFields = new List<string>()
            {
                "sell_way desc"
            };
            return groupFields;
        }

        /// <summary>
        /// flow_no comes after the group sort, so lines of one receipt stay together inside each
        /// sell way.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "sell_way desc ,flow_no";
        }

        #endregion

        #region 线下小票预览
        /// <summary>
        /// 线下小票预览
        /// </summary>
        /// <param name="flow_no">小票号</param>
        /// <param name="error">错误提示</param>
        /// <returns></returns>
        public virtual PosPreviewDTO QueryPos(string flow_no, string currentOperId, string currentBranchNo,
            string currentBranchTradeType, bool isAreaLogin, string currentAreaNo, ref string error)
        {
            // Any failure, from connecting through mapping, is caught. The message goes to error
            // and null is returned, so callers must test for null.
            try
            {
                // This batch returns three result sets in a fixed order: sale lines, payments,
                // then loyalty points. CreatePosPreviewDTO reads them by index, so reordering the
                // statements breaks the mapping.
                string sql = @"
                    SELECT  a.flow_no,
                            a.branch_no ,
                            br.branch_name AS branch_name ,
                            a.oper_date ,
                            a.card_id ,
                            a.card_no ,
                            a.flow_id ,
                            b.item_name ,
                            a.item_no ,
                            a.source_price ,
                            a.sell_way ,
                            a.oper_id ,
                            o.oper_name AS oper_man ,
                            ISNULL(sm.sale_name, '') AS sale_man ,
                            sale_price = ( CASE a.sell_way WHEN 'A' THEN a.sale_price WHEN 'B' THEN -( a.sale_price ) WHEN 'C' THEN a.sale_price WHEN 'D' THEN -( a.sale_price ) END),
                            sale_qty = ( CASE a.sell_way WHEN 'A' THEN a.sale_qnty WHEN 'B' THEN -( a.sale_qnty ) WHEN 'C' THEN a.sale_qnty WHEN 'D' THEN -( a.sale_qnty ) END ),
                            sale_money = ( CASE a.sell_way WHEN 'A' THEN a.sale_money WHEN 'B' THEN -( a.sale_money ) WHEN 'C' THEN a.sale_money WHEN 'D' THEN -( a.sale_money ) END )
                    FROM    t_rm_saleflow_his a
                            LEFT JOIN t_bd_item_info b ON a.item_no = b.item_no
                            LEFT JOIN t_rm_saleman sm ON a.sale_man=sm.sale_id
                            LEFT JOIN t_sys_operator o ON a.oper_id=o.oper_id
                            LEFT JOIN t_bd_branch_info br ON a.branch_no = br.branch_no
                    WHERE   flow_no = @flow_no 

                    SELECT  flow_id ,
                            pay_card ,
                            ( CASE t_rm_payflow.sell_way
                                WHEN 'D' THEN ( SELECT pay_name FROM t_bd_payment_info WHERE pay_way = t_rm_payflow.pay_way AND pay_flag = '0') + '[找零]' 
                                ELSE ( SELECT   pay_name FROM t_bd_payment_info WHERE ( pay_way = t_rm_payflow.pay_way AND pay_flag = '0') OR ( pay_way = t_rm_payflow.pay_way AND pay_flag = '1' AND pay_way = 'LEV')
                                     )
                              END ) AS pay_name ,
                            ( CASE t_rm_payflow.sell_way WHEN 'B' THEN -t_rm_payflow.sale_amount
                                ELSE t_rm_payflow.sale_amount
                              END ) AS sale_amount ,
                            sell_way ,
                            pay_way ,
                            pay_amount
                    FROM    t_rm_payflow_his as  t_rm_payflow
                    WHERE   flow_no = @flow_no OR ( flow_no = @flow_no + 'A' AND pay_way = 'LEV') 
        
                    SELECT  a.card_id ,
                            a.acc_num ,
                            ISNULL(b.acc_num,0) - ISNULL(b.dec_num,0) as  now_acc_num ,
                            b.vip_name ,
                            ISNULL(a.remain_acc, a.acc_num) AS remain_acc
                    FROM    t_rm_vip_acclist_his a
                            LEFT JOIN t_rm_vip_info b ON a.card_id = b.card_id
                    WHERE   flow_no = @flow_no 
                ";
                // The connection is handed to the adapter closed. Fill opens it and closes it
                // again around the batch.
                SqlCommand cmd = new SqlCommand(sql, new SqlConnection(Repository.Database.Connection.ConnectionString));
                // One @flow_no feeds all three statements. The payment statement also takes LEV
                // rows stored under the number with "A" appended, appends "[找零]" to the pay name
                // on sell way D rows, and negates sale_amount for sell way B.
                cmd.Parameters.Add(new SqlParameter("@flow_no", flow_no));

                DataSet ds = new DataSet();
                SqlDataAdapter da = new SqlDataAdapter(cmd);
                // Fill runs the whole batch in one round trip. A SQL error surfaces here and is
                // caught below.
                da.Fill(ds);
                PosPreviewDTO dto = CreatePosPreviewDTO(ds);
                return dto;
            }
            catch (Exception ex)
            {
                // Only the message is kept. The exception type and stack trace are discarded.
                error = ex.Message;
                return null;
            }
        }
        /// <summary>
        /// 线下小票预览处理从DataSet中获取数据的方法
        /// </summary>
        /// <param name="ds"></param>
        private PosPreviewDTO CreatePosPreviewDTO(DataSet ds)
        {
            // Header fields come from the first sale line. Totals, the item list and the joined
            // salesperson list come from all lines. An unknown flow number gives an empty DTO, not
            // null.
            PosPreviewDTO dto = new PosPreviewDTO();
            // Tables are read by position. A DataSet with fewer than three tables throws here, and
            // QueryPos reports it through error.
            DataTable dt = ds.Tables[0];
            DataTable dt2 = ds.Tables[1];
            DataTable dt3 = ds.Tables[2];
            List<string> saleman = new List<string>();
            if (dt != null && dt.Rows.Count > 0)
            {
                DataRow dr = dt.Rows[0];
                dto.flow_no = SIConverter.TryStr(dr["flow_no"]);
                dto.branch_no = SIConverter.TryStr(dr["branch_no"]);
                dto.branch_name = SIConverter.TryStr(dr["branch_name"]);
                dto.oper_man = SIConverter.TryStr(dr["oper_man"]);
                // sale_date holds the first line's oper_date converted to text, not a DateTime.
                dto.sale_date = SIConverter.TryStr(dr["oper_date"]);

                foreach (DataRow drow in dt.Rows)
                {
                    // sale_items, pay_items and the totals are used here without being created, so
                    // PosPreviewDTO must initialise them itself.
                    PosSaleItemDTO sitem = new PosSaleItemDTO();
                    sitem.flow_id = SIConverter.TryInt(drow["flow_id"]);
                    sitem.item_no = SIConverter.TryStr(drow["item_no"]);
                    sitem.item_name = SIConverter.TryStr(drow["item_name"]);
                    // The SQL has already negated sale_price, sale_qty and sale_money for sell
                    // ways B and D.
                    sitem.sale_price = SIConverter.TryDec(drow["sale_price"]);
                    sitem.sale_qty = SIConverter.TryDec(drow["sale_qty"]);
                    sitem.source_price = SIConverter.TryDec(drow["source_price"]);
                    sitem.sale_money = SIConverter.TryDec(drow["sale_money"]);
                    sitem.sell_way = SIConverter.TryStr(drow["sell_way"]);
                    // A blank salesperson name becomes the default label. The label is then added
                    // to the list once only, so "A,A,B" is shown as "A,B".
                    sitem.sale_man = SIConverter.TryStr(drow["sale_man"]).Trim() != "" ? SIConverter.TryStr(drow["sale_man"]).Trim() : "默认营业员";
                    if (!saleman.Contains(sitem.sale_man))
                    {
                        saleman.Add(sitem.sale_man);
                    }
                    dto.sale_items.Add(sitem);
                    // Because quantities and amounts arrive signed, pos_qty and pos_amt net
                    // returns against sales. A sale of 3 and a return of 1 give pos_qty 2.
                    dto.pos_qty = dto.pos_qty + sitem.sale_qty;
                    dto.pos_amt = dto.pos_amt + sitem.sale_money;
                    // The discount is the shelf-price gap times the quantity. For source 10, sale
                    // 8 and quantity 3, this adds (10-8)*3 = 6.
                    decimal linePrice = (sitem.sell_way == "B" || sitem.sell_way == "D") ? -sitem.sale_price : sitem.sale_price;
                    // For B and D, negating again restores the positive price, while sale_qty
                    // stays negative, so such a line lowers the discount. A return with source 10,
                    // sale price -8 and quantity -3 adds (10-8)*(-3) = -6.
                    dto.discount_amt = dto.discount_amt + ((sitem.source_price - linePrice) * sitem.sale_qty);
                }
                //营业员处理
                dto.sale_man = string.Join(",", saleman);
            }
            // Payment rows are copied in query order with no totals. pay_way gets the display name
            // and pay_way1 the raw code.
            if (dt2 != null)
            {
                foreach (DataRow dr2 in dt2.Rows)
                {
                    PosPayItemDTO pitem = new PosPayItemDTO();
                    pitem.flow_id = SIConverter.TryInt(dr2["flow_id"]);
                    pitem.sell_way = SIConverter.TryStr(dr2["sell_way"]);
                    pitem.pay_card = SIConverter.TryStr(dr2["pay_card"]);
                    // pay_money takes pay_amount, not the sign-adjusted sale_amount from the
                    // query.
                    pitem.pay_money = SIConverter.TryDec(dr2["pay_amount"]);
                    pitem.pay_way = SIConverter.TryStr(dr2["pay_name"]);
                    pitem.pay_way1 = SIConverter.TryStr(dr2["pay_way"]);
                    dto.pay_items.Add(pitem);
                }
            }
            // Only the first points row is used. The balance shown is remain_acc, which the query
            // already falls back to acc_num when it is NULL.
            if (dt3 != null && dt3.Rows.Count > 0)
            {
                DataRow dr = dt3.Rows[0];
                dto.card_id = SIConverter.TryStr(dr["card_id"]);
                dto.vip_name = SIConverter.TryStr(dr["vip_name"]);
                dto.now_acc_num = SIConverter.TryDec(dr["remain_acc"]);
                // vip_acc_num takes acc_num from the same first row, and now_acc_num takes the
                // balance above. The query's now_acc_num column is not read.
                dto.vip_acc_num = SIConverter.TryDec(dr["acc_num"]);
            }
            // When a table is empty, the matching fields keep the values PosPreviewDTO starts
            // with.
            return dto;
        }

        #endregion
    }
}
