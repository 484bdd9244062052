/*
 * Deletes unapproved item applications and generates item numbers for the phone service, using the
 * login context in Gvar and SQL run through Repository.Database. DelGoodApplicate first checks
 * that every requested item number is visible under the caller's grants. Only then does it delete
 * the item rows and their barcode requests in one serializable transaction. AutoCreateNo builds a
 * number from a rule string and a per-prefix counter row in t_bd_auto_subno, optionally passes it
 * to GetPLU for a check digit, and calls itself again while the result clashes with an existing
 * item number or barcode. CreateItemNo_WeightNo and getZJMCode each run one self-contained SQL
 * query.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.Phone;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.PublicComponent;
using static EVMETOR.ESHOP5.PublicComponent.GlobalContext;

namespace EVMETOR.ESHOP5.Application.Phone
{
    public partial class PhoneBasicAppService : BaseAppService
    {
        /// <summary>
        /// Returns true only when every number in item_no was deleted. On failure it returns false
        /// and adds a message to err, appending to whatever text err already held in the case where
        /// numbers are missing from the check.
        /// </summary>
        public bool DelGoodApplicate(string[] item_no, ref string err)
        {
            // An empty or null array fails at once, so the later loops and count comparison always
            // see at least one number.
            if (item_no == null || item_no.Count() <= 0)
            {
                err = string.Format("请选择删除项");
                return false;
            }
            StringBuilder sbsql = new StringBuilder();
            List<SqlParameter> sqlParameters = new List<SqlParameter>();
            // The constant 'a'='a' lets every filter below start with AND. rtrim strips trailing
            // spaces from stored numbers so they compare equal to the requested strings in the
            // check further down.
            string sql = @"SELECT rtrim(item_no)as item_no
                                FROM t_bd_appitem_info 
                                WHERE 'a'='a' and approve_flag = '0' {0}";
            if (item_no != null && item_no.Count() > 0)
            {
                // Each number becomes its own VarChar(40) parameter named @item_no0, @item_no1 and
                // so on. For example, two numbers give "AND item_no in (@item_no0,@item_no1)".
                sbsql.Append(" AND item_no in (");
                for (int i = 0; i < item_no.Count(); i++)
                {
                    string no = item_no[i];
                    if (i > 0)
                        sbsql.Append(",");
                    sbsql.Append("@item_no" + i.ToString());
                    sqlParameters.Add(new SqlParameter("@item_no" + i.ToString(), no) { SqlDbType = System.Data.SqlDbType.VarChar, Size = 40 });
                }
                sbsql.Append(")");
            }
            // Grant type "0" limits rows to item classes whose first two characters are in
            // Gvar.ItemClsDataGrant. Grant type "1" limits them by brand. Both lists are pasted
            // into the SQL text as they are, so they must already be comma-separated SQL values.
            if (Gvar.DataGrantType == "0" && !string.IsNullOrEmpty(Gvar.ItemClsDataGrant))
            {
                sbsql.Append(" AND left(item_clsno,2) in (" + Gvar.ItemClsDataGrant + ") ");
            }
            else if (Gvar.DataGrantType == "1" && !string.IsNullOrEmpty(Gvar.ItemBrandDataGrant))
            {
                // When the system value brand_one_level_6bit is "1", the full brand code is
                // matched. Otherwise only its first two characters are matched against the grant
                // list.
                var brand_one_level_6bit = SysSettingSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                if ("1".Equals(brand_one_level_6bit))
                    sbsql.Append("AND item_brand in (" + Gvar.ItemBrandDataGrant + ") ");
                else
                    sbsql.Append("AND left(item_brand,2) in (" + Gvar.ItemBrandDataGrant + ") ");
            }
            // A login branch of "0000" sees applications from all branches. Any other branch is
            // limited to rows whose app_branch_no equals its own.
            if (Gvar.LoginBranchNo != "0000")
            {
                sbsql.Append("AND app_branch_no = @app_branch_no ");
                sqlParameters.Add(new SqlParameter("@app_branch_no", (object)Gvar.LoginBranchNo ?? DBNull.Value));
            }
            // The accumulated filter replaces {0}, so the query returns only unapproved rows the
            // caller may touch among those requested.
            sql = string.Format(sql, sbsql);
            var selectien = Repository.Database.SqlQuery<string>(sql.ToString(), sqlParameters.ToArray()).ToList();
            // A count mismatch means some number is unapproved-missing, already approved or
            // outside the caller's grants. If the array holds the same number twice while only one
            // row matches it, the counts differ too, and err gets only the closing message with no
            // bracketed number.
            if (selectien == null || selectien.Count() != item_no.Count())
            {
                foreach (var no in item_no)
                {
                    if (selectien == null ||!selectien.Any(p => p.ToString() == no))
                    {
                        // Each requested number absent from the result is wrapped in 【】 and
                        // appended, for example 【A1】【B2】, before the fixed message.
                        err = err + string.Format("【{0}】", no);
                    }
                }
                err = err + "货号无权限删除或者已被审核";
                return false;
            }
            // Both delete statements use the same {0} placeholder. The barcode-request delete
            // carries no approve_flag condition, so it relies entirely on the filter fragment.
            sql = @"delete from t_bd_appitem_info WHERE 'a'='a' and approve_flag = '0' {0} ";
            string sqlbarcode = @"delete from t_bd_item_barcode_request WHERE 'a'='a' {0} ";
            sqlParameters = new List<SqlParameter>();
            if (item_no != null && item_no.Count() > 0)
            {
                sbsql.Append(" AND item_no in (");
                for (int i = 0; i < item_no.Count(); i++)
                {
                    string no = item_no[i];
                    if (i > 0)
                        sbsql.Append(",");
                    sbsql.Append("@item_no" + i.ToString());
                    sqlParameters.Add(new SqlParameter("@item_no" + i.ToString(), no) { SqlDbType = System.Data.SqlDbType.VarChar, Size = 40 });
                }
                sbsql.Append(")");
            }
            if (Gvar.DataGrantType == "0" && !string.IsNullOrEmpty(Gvar.ItemClsDataGrant))
            {
                sbsql.Append(" AND left(item_clsno,2) in (" + Gvar.ItemClsDataGrant + ") ");
            }
            else if (Gvar.DataGrantType == "1" && !string.IsNullOrEmpty(Gvar.ItemBrandDataGrant))
            {
                var brand_one_level_6bit = SysSettingSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                if ("1".Equals(brand_one_level_6bit))
                    sbsql.Append("AND item_brand in (" + Gvar.ItemBrandDataGrant + ") ");
                else
                    sbsql.Append("AND left(item_brand,2) in (" + Gvar.ItemBrandDataGrant + ") ");
            }
            if (Gvar.LoginBranchNo != "0000")
            {
                sbsql.Append("AND app_branch_no = @app_branch_no ");
                sqlParameters.Add(new SqlParameter("@app_branch_no", (object)Gvar.LoginBranchNo ?? DBNull.Value));
            }
            sql = string.Format(sql, sbsql);
            // The two deletes are joined into one batch that shares one parameter array, so they
            // run through a single ExecuteSqlCommand call inside the transaction.
            sql = sql +"  " +string.Format(sqlbarcode, sbsql);
            // Serializable isolation keeps the matched rows from being changed by other
            // transactions until commit or rollback.
            using (var trans = Repository.Database.BeginTransaction(System.Data.IsolationLevel.Serializable))
            {
                try
                {
                    int results = Repository.Database.ExecuteSqlCommand(sql.ToString(), sqlParameters.ToArray());
                    // If the batch reports no affected rows, the method returns without
                    // committing. The transaction then ends uncommitted when the using block is
                    // left.
                    if (results == 0)
                    {
                        err = "删除失败,请刷新页面后重试！";
                        return false;
                    }
                    trans.Commit();
                    return true;
                }
                catch (Exception)
                {
                    // Any exception undoes both deletes and is reported with the same message as
                    // the zero-row case.
                    trans.Rollback();
                    err = "删除失败,请刷新页面后重试！";
                    return false;
                }
            }
        }

        public List<MMenuPersonalDTO> QueryMenuPersonal()
        {
            return null;
        }

      
        /// <summary>
        /// Returns the lowest five-digit, zero-padded number from "00000" upward that is not
        /// already a five-character numeric item_no in t_bd_item_info. For example, if "00000" and
        /// "00001" exist, it returns "00002".
        /// </summary>
        public String CreateItemNo_WeightNo()
        { 
            string sql = @"DECLARE @i INT
                            DECLARE @itemno VARCHAR(50)
                            SET @i=0
                            WHILE @i<99999
                            BEGIN
                            SET @itemno=RIGHT('00000'+CAST(@i  AS varchar(50)),5) 
                            IF EXISTS(SELECT * FROM t_bd_item_info WHERE LEN(item_no)=5 AND ISNUMERIC(item_no)=1 AND item_no=@itemno)
                            SET @i=@i+1
                            ELSE
                            BEGIN
                            select @itemno 
                            RETURN
                            end
                            end";
            // The loop stops below 99999, so if "00000" through "99998" are all taken, no row is
            // selected and FirstOrDefault yields null.
            string itemno = Repository.Database.SqlQuery<string>(sql.ToString()).FirstOrDefault();
            return itemno;
        }

        /// <summary>
        /// Builds a new item number (autoFlg "itemno") or self code (autoFlg "subno") from the
        /// slash-separated rule strSet. It advances the counter row in t_bd_auto_subno and then
        /// retries through recursion while the number already exists. newAutoFunc counts those
        /// retries and starts as null or empty on the first call. An empty string means a counter
        /// write failed or the retry limit was reached.
        /// </summary>
        private string AutoCreateNo(string strSet, string clsNo, string autoFlg, string supNo, string newAutoFunc)
        {
            StringBuilder sbSqlExec = new StringBuilder();
            // Element 0 selects the rule type. Element 1 is literal prefix text for "gd" and a
            // prefix length for "cls" and "sup". Any other rule type leaves autoNo empty and goes
            // straight to the existence checks.
            string[] arrayStrSet = strSet.Split('/');
            string ruleType = arrayStrSet[0];
            string rulePrefix = arrayStrSet[1];
            string autoNo = "";

            // For "gd", element 2 is the increment, element 3 the total length and the optional
            // element 4 the number of supplier characters.
            if (ruleType == "gd")
            {
                string strItemClass = arrayStrSet[2];
                string totalLen = arrayStrSet[3];
                string supLen = ((arrayStrSet.Length > 4) ? SIConverter.TryStr(arrayStrSet[4]) : "");
                // An increment of "0" or empty becomes "1", and a minus sign is stripped, so the
                // counter only moves forward.
                if (strItemClass == "0" || strItemClass == "")
                {
                    strItemClass = "1";
                }
                strItemClass = strItemClass.Replace("-", "");
                // The supplier number is right-padded with '0' to the supplier length and then cut
                // to its last characters. For example, rule "gd/6/1/8/2" with supplier "0357"
                // gives "57" and prefix "657".
                string supPart = supNo;
                if (supPart.Length < SIConverter.TryInt(supLen))
                {
                    supPart = supPart.PadRight(SIConverter.TryInt(supLen), '0');
                }
                supPart = supPart.Substring(supPart.Length - SIConverter.TryInt(supLen));
                rulePrefix += supPart;
                // The counter row is keyed by the full prefix, with auto_num 1 for item numbers
                // and 2 for self codes.
                if (autoFlg == "itemno")
                {
                    sbSqlExec.Append(" SELECT num1 FROM t_bd_auto_subno WHERE item_clsno = @item_clsno AND auto_num=1 ");
                }
                else if (autoFlg == "subno")
                {
                    sbSqlExec.Append(" SELECT num1 FROM t_bd_auto_subno WHERE item_clsno = @item_clsno AND auto_num=2 ");
                }
                SqlParameter[] parameterArray = new SqlParameter[] { new SqlParameter("@item_clsno", System.Data.SqlDbType.VarChar, 50) };
                parameterArray[0].Value = rulePrefix;
                decimal? curNum = Repository.Database.SqlQuery<decimal?>(sbSqlExec.ToString(), parameterArray).FirstOrDefault();
                bool cutFlag = false;
                // cutFlag is set when the stored counter already has at least as many digits as
                // the serial part. Only in that case is an overflowing serial cut to its rightmost
                // digits below.
                if ((SIConverter.TryInt(totalLen) >= SIConverter.TryInt(rulePrefix.Length)) && curNum.HasValue && (SIConverter.TryInt(curNum).ToString().Length >= (SIConverter.TryInt(totalLen) - SIConverter.TryInt(rulePrefix.Length))))
                {
                    cutFlag = true;
                }
                if (curNum.HasValue)
                {
                    // Continuing the example with num1 = 41: nextNum is 42, serialLen is 8 - 3 =
                    // 5, serial is "00042" and autoNo is "65700042".
                    int nextNum = SIConverter.TryInt(curNum) + SIConverter.TryInt(strItemClass, 1);
                    int serialLen = SIConverter.TryInt(totalLen) - SIConverter.TryInt(rulePrefix.Length);
                    string serial = nextNum.ToString().PadLeft(serialLen, '0');
                    if (nextNum.ToString().Length > serialLen)
                    {
                        // With total length 6, prefix "657" and num1 = 999, cutFlag is true and
                        // nextNum 1000 becomes "000", giving "657000". With num1 = 99 and
                        // increment 901, cutFlag is false, so the number grows to "6571000".
                        serial = !cutFlag ? nextNum.ToString().PadLeft(serialLen, '0') : nextNum.ToString().Substring(nextNum.ToString().Length - serialLen, serialLen);
                    }
                    autoNo = rulePrefix + serial;
                    sbSqlExec.Length = 0;
                    // The new counter is written as a literal number and filtered by the same
                    // prefix and auto_num as the read.
                    sbSqlExec.Append(" UPDATE t_bd_auto_subno SET num1=" + nextNum.ToString() + " WHERE item_clsno = @item_clsno ");
                    if (autoFlg == "itemno")
                    {
                        sbSqlExec.Append(" AND auto_num=1");
                    }
                    else if (autoFlg == "subno")
                    {
                        sbSqlExec.Append(" AND auto_num=2");
                    }
                }
                else
                {
                    // With no counter row, the serial starts at 1, for example "65700001", and a
                    // row with num1 = 1 is inserted for the next call.
                    autoNo = rulePrefix + "1".PadLeft(SIConverter.TryInt(totalLen) - rulePrefix.Length, '0');
                    sbSqlExec.Length = 0;
                    if (autoFlg == "itemno")
                    {
                        sbSqlExec.Append(" INSERT into t_bd_auto_subno (item_clsno, auto_num,num1) VALUES (@item_clsno, 1,1)");
                    }
                    else
                    {
                        sbSqlExec.Append("  INSERT into t_bd_auto_subno (item_clsno, auto_num,num1) VALUES (@item_clsno, 2,1)");
                    }
                }
                if (sbSqlExec.Length > 0)
                {
                    SqlParameter[] saveArray = new SqlParameter[] { new SqlParameter("@item_clsno", System.Data.SqlDbType.VarChar, 20) };
                    saveArray[0].Value = rulePrefix;
                    // If the counter write affects no rows, an empty string is returned instead of
                    // a number whose counter was not saved.
                    if (Repository.Database.ExecuteSqlCommand(sbSqlExec.ToString(), saveArray) <= 0)
                    {
                        return string.Empty;
                    }
                }
            }
            else if (ruleType == "cls")
            {
                // For "cls", element 2 is not read. Element 3 is the increment, element 4 the
                // total length and the optional element 5 the supplier length.
                string step = arrayStrSet[3];
                string totalLen = arrayStrSet[4];
                string supLen = (arrayStrSet.Length > 5) ? SIConverter.TryStr(arrayStrSet[5]) : "";
                if ((step == "0") || (step == ""))
                {
                    step = "1";
                }
                step = step.Replace("-", "");
                string prefix = clsNo;
                // The class number is padded with '0' or cut to exactly the prefix length. For
                // example, rule "cls/4/0/1/10/2" with class "010203" gives "0102", and with class
                // "01" gives "0100".
                if (clsNo.Length < SIConverter.TryInt(rulePrefix))
                {
                    prefix = prefix.PadRight(SIConverter.TryInt(rulePrefix), '0');
                }
                prefix = prefix.Substring(0, SIConverter.TryInt(rulePrefix));
                string supPart = supNo;
                if (supPart.Length < SIConverter.TryInt(supLen))
                {
                    supPart = supPart.PadRight(SIConverter.TryInt(supLen), '0');
                }
                supPart = supPart.Substring(supPart.Length - SIConverter.TryInt(supLen));
                prefix = prefix + supPart;
                if (autoFlg == "itemno")
                {
                    sbSqlExec.Append(" SELECT num1 FROM t_bd_auto_subno WHERE item_clsno = @item_clsno AND auto_num=1 ");
                }
                else if (autoFlg == "subno")
                {
                    sbSqlExec.Append(" SELECT num1 FROM t_bd_auto_subno WHERE item_clsno = @item_clsno AND auto_num=2 ");
                }
                SqlParameter[] parameterArray2 = new SqlParameter[] { new SqlParameter("@item_clsno", System.Data.SqlDbType.VarChar, 50) };
                parameterArray2[0].Value = prefix;
                decimal? clsNum = Repository.Database.SqlQuery<decimal?>(sbSqlExec.ToString(), parameterArray2).FirstOrDefault();
                bool clsFlag = false;
                // The serial width here is total length minus prefix length minus supplier length,
                // and the overflow flag compares the current counter with that width.
                if ((SIConverter.TryInt(totalLen) >= (SIConverter.TryInt(rulePrefix) + SIConverter.TryInt(supLen))) && clsNum.HasValue)
                {
                    int current = SIConverter.TryInt(clsNum);
                    if (current.ToString().Length >= ((SIConverter.TryInt(totalLen) - SIConverter.TryInt(rulePrefix)) - SIConverter.TryInt(supLen)))
                    {
                        clsFlag = true;
                    }
                }
                if (clsNum.HasValue)
                {
                    // Continuing with supplier "0357": the prefix is "010257" and serialLen is 10
                    // - 4 - 2 = 4. With num1 = 7 the result is "0102570008".
                    int nextNum = SIConverter.TryInt(clsNum) + SIConverter.TryInt(step, 1);
                    int serialLen = (SIConverter.TryInt(totalLen) - SIConverter.TryInt(rulePrefix)) - SIConverter.TryInt(supLen);
                    string serial = nextNum.ToString().PadLeft(serialLen, '0');
                    if (nextNum.ToString().Length > serialLen)
                    {
                        serial = !clsFlag ? nextNum.ToString().PadLeft(serialLen, '0') : nextNum.ToString().Substring(nextNum.ToString().Length - serialLen, serialLen);
                    }
                    autoNo = prefix + serial;
                    sbSqlExec.Length = 0;
                    sbSqlExec.Append(" UPDATE t_bd_auto_subno SET num1=" + nextNum.ToString() + " WHERE item_clsno = @item_clsno ");
                    if (autoFlg == "itemno")
                    {
                        sbSqlExec.Append(" AND auto_num=1");
                    }
                    else if (autoFlg == "subno")
                    {
                        sbSqlExec.Append(" AND auto_num=2");
                    }
                }
                else
                {
                    autoNo = prefix + "1".PadLeft((SIConverter.TryInt(totalLen) - SIConverter.TryInt(rulePrefix)) - SIConverter.TryInt(supLen), '0');
                    sbSqlExec.Length = 0;
                    if (autoFlg == "itemno")
                    {
                        sbSqlExec.Append("  INSERT into t_bd_auto_subno (item_clsno, auto_num,num1) VALUES (@item_clsno, 1,1)");
                    }
                    else
                    {
                        sbSqlExec.Append("  INSERT into t_bd_auto_subno (item_clsno, auto_num,num1) VALUES (@item_clsno, 2,1)");
                    }
                }
                if (sbSqlExec.Length > 0)
                {
                    SqlParameter[] saveArray = new SqlParameter[] { new SqlParameter("@item_clsno", System.Data.SqlDbType.VarChar, 20) };
                    saveArray[0].Value = prefix;
                    if (Repository.Database.ExecuteSqlCommand(sbSqlExec.ToString(), saveArray) <= 0)
                    {
                        return string.Empty;
                    }
                }
            }
            else if (ruleType == "sup")
            {
                // "sup" follows the "cls" layout and arithmetic, but takes its leading characters
                // from the supplier number instead of the class number.
                string step = arrayStrSet[3];
                string totalLen = arrayStrSet[4];
                // Overwriting clsNo also changes the value passed on to the recursive retries
                // below, which then reach this branch again and overwrite it in the same way.
                clsNo = supNo;
                string supLen = (arrayStrSet.Length > 5) ? SIConverter.TryStr(arrayStrSet[5]) : "";
                if ((step == "0") || (step == ""))
                {
                    step = "1";
                }
                step = step.Replace("-", "");
                string prefix = clsNo;
                if (clsNo.Length < SIConverter.TryInt(rulePrefix))
                {
                    prefix = prefix.PadRight(SIConverter.TryInt(rulePrefix), '0');
                }
                prefix = prefix.Substring(0, SIConverter.TryInt(rulePrefix));
                string supPart = supNo;
                if (supPart.Length < SIConverter.TryInt(supLen))
                {
                    supPart = supPart.PadRight(SIConverter.TryInt(supLen), '0');
                }
                supPart = supPart.Substring(supPart.Length - SIConverter.TryInt(supLen));
                prefix = prefix + supPart;
                if (autoFlg == "itemno")
                {
                    sbSqlExec.Append(" SELECT num1 FROM t_bd_auto_subno WHERE item_clsno = @item_clsno AND auto_num=1 ");
                }
                else if (autoFlg == "subno")
                {
                    sbSqlExec.Append(" SELECT num1 FROM t_bd_auto_subno WHERE item_clsno = @item_clsno AND auto_num=2 ");
                }
                SqlParameter[] parameterArray3 = new SqlParameter[] { new SqlParameter("@item_clsno", System.Data.SqlDbType.VarChar, 50) };
                parameterArray3[0].Value = prefix;
                decimal? supNum = Repository.Database.SqlQuery<decimal?>(sbSqlExec.ToString(), parameterArray3).FirstOrDefault();
                bool supFlag = false;
                if ((SIConverter.TryInt(totalLen) >= (SIConverter.TryInt(rulePrefix) + SIConverter.TryInt(supLen))) && supNum.HasValue)
                {
                    int current = SIConverter.TryInt(supNum);
                    if (current.ToString().Length >= ((SIConverter.TryInt(totalLen) - SIConverter.TryInt(rulePrefix)) - SIConverter.TryInt(supLen)))
                    {
                        supFlag = true;
                    }
                }
                if (supNum.HasValue)
                {
                    int nextNum = SIConverter.TryInt(supNum) + SIConverter.TryInt(step, 1);
                    int serialLen = (SIConverter.TryInt(totalLen) - SIConverter.TryInt(rulePrefix)) - SIConverter.TryInt(supLen);
                    string serial = nextNum.ToString().PadLeft(serialLen, '0');
                    if (nextNum.ToString().Length > serialLen)
                    {
                        serial = !supFlag ? nextNum.ToString().PadLeft(serialLen, '0') : nextNum.ToString().Substring(nextNum.ToString().Length - serialLen, serialLen);
                    }
                    autoNo = prefix + serial;
                    sbSqlExec.Length = 0;
                    sbSqlExec.Append(" UPDATE t_bd_auto_subno SET num1=" + nextNum.ToString() + " WHERE item_clsno = @item_clsno ");
                    if (autoFlg == "itemno")
                    {
                        sbSqlExec.Append(" AND auto_num=1");
                    }
                    else if (autoFlg == "subno")
                    {
                        sbSqlExec.Append(" AND auto_num=2");
                    }
                }
                else
                {
                    autoNo = prefix + "1".PadLeft((SIConverter.TryInt(totalLen) - SIConverter.TryInt(rulePrefix)) - SIConverter.TryInt(supLen), '0');
                    sbSqlExec.Length = 0;
                    if (autoFlg == "itemno")
                    {
                        sbSqlExec.Append("  INSERT into t_bd_auto_subno (item_clsno, auto_num,num1) VALUES (@item_clsno, 1,1)");
                    }
                    else
                    {
                        sbSqlExec.Append("  INSERT into t_bd_auto_subno (item_clsno, auto_num,num1) VALUES (@item_clsno, 2,1)");
                    }
                }
                if (sbSqlExec.Length > 0)
                {
                    SqlParameter[] saveArray = new SqlParameter[] { new SqlParameter("@item_clsno", System.Data.SqlDbType.VarChar, 20) };
                    saveArray[0].Value = prefix;
                    if (Repository.Database.ExecuteSqlCommand(sbSqlExec.ToString(), saveArray) <= 0)
                    {
                        return string.Empty;
                    }
                }
            }
            // The counter has already been advanced at this point, so each retry below produces
            // the next number in sequence.
            sbSqlExec.Length = 0;
            if (autoFlg == "itemno")
            {
                // When the system value verify_plu is "1", an 8- or 13-character number has its
                // last character replaced by a computed check digit before the existence check.
                if (GetSystemValByVarId("verify_plu") == "1")
                {
                    autoNo = GetPLU(autoNo);
                }
                sbSqlExec.Append(@" SELECT MAX(item_no) FROM t_bd_item_info WHERE item_no = @item_no ");
            }
            else if (autoFlg == "subno")
            {
                sbSqlExec.Append(" SELECT MAX(item_subno) FROM t_bd_item_info WHERE item_subno = @item_no ");
            }
            SqlParameter[] itemnoAarray = new SqlParameter[] { new SqlParameter("@item_no", System.Data.SqlDbType.VarChar, 20) };
            itemnoAarray[0].Value = autoNo;
            string itemno = Repository.Database.SqlQuery<string>(sbSqlExec.ToString(), itemnoAarray).FirstOrDefault();
            // A clash with an existing item_no, or item_subno for self codes, triggers a retry.
            // The retry count is raised from empty to "1", or by one.
            if (itemno != null && itemno.ToString().Length > 0)
            {
                if (string.IsNullOrEmpty(newAutoFunc))
                {
                    newAutoFunc = "1";
                }
                else
                {
                    int autoFunc = SIConverter.TryInt(newAutoFunc) + 1;
                    newAutoFunc = autoFunc.ToString();
                }
                // Past 35 retries in this frame an empty string is returned rather than recursing
                // further.
                if (SIConverter.TryInt(newAutoFunc) <= 35)//防止系统异常无限自动调用
                {
                    autoNo = AutoCreateNo(strSet, clsNo, autoFlg, supNo, newAutoFunc);
                }
                else
                {
                    //不满足条件，清空重建
                    return "";
                }
            }
            sbSqlExec.Length = 0;
            // Item numbers must also not match an existing barcode. This check runs on the number
            // returned by any retry above, with its own increment of the retry count.
            if (autoFlg == "itemno")
            {
                sbSqlExec.Append(@" SELECT MAX(item_barcode) FROM t_bd_item_barcode WHERE item_barcode = @item_no ");
                SqlParameter[] barcodeaArray = new SqlParameter[] { new SqlParameter("@item_no", System.Data.SqlDbType.VarChar, 20) };
                barcodeaArray[0].Value = autoNo;
                string item_barcode = Repository.Database.SqlQuery<string>(sbSqlExec.ToString(), barcodeaArray).FirstOrDefault();
                if (item_barcode != null && item_barcode.ToString().Length > 0)
                {
                    if (string.IsNullOrEmpty(newAutoFunc))
                    {
                        newAutoFunc = "1";
                    }
                    else
                    {
                        int autoFunc = SIConverter.TryInt(newAutoFunc) + 1;
                        newAutoFunc = autoFunc.ToString();
                    }
                    if (SIConverter.TryInt(newAutoFunc) <= 35)//防止系统异常无限自动调用
                    {
                        autoNo = AutoCreateNo(strSet, clsNo, autoFlg, supNo, newAutoFunc);
                    }
                    else
                    {
                        //不满足条件，清空重建
                        return "";
                    }
                }
            }
            return autoNo;
        }
        /// <summary>
        /// Replaces the last digit of an 8- or 13-digit numeric string with the EAN-8 or EAN-13
        /// check digit computed from the preceding digits. Any other length is returned unchanged.
        /// </summary>
        string GetPLU(string itemno)
        {
            switch (itemno.Length)
            {
                case 8:
                case 13:
                    try
                    {
                        int weightedSum = 0, plainSum = 0, total = 0;
                        // This call only validates: a non-numeric string throws before any
                        // truncation, and the catch returns it unchanged.
                        Convert.ToInt64(itemno);
                        if (itemno.Length > 8)
                            itemno = itemno.Substring(0, 12);
                        else
                            itemno = itemno.Substring(0, 7);
                        weightedSum = 0;
                        plainSum = 0;
                        total = 0;
                        // EAN-8 weights positions 0, 2, 4 and 6 by 3 and positions 1, 3 and 5 by
                        // 1.
                        if (itemno.Length == 7)
                        {
                            weightedSum += 3 * int.Parse(itemno.Substring(0, 0 + 1));
                            for (int i = 1; i <= 3; i++)
                            {
                                weightedSum += 3 * int.Parse(itemno.Substring(2 * i, 1));
                                plainSum += int.Parse(itemno.Substring((2 * i) - 1, 1));
                            }
                        }
                        else
                            for (int j = 1; j <= 6; j++)
                            {
                                // EAN-13 weights odd positions by 3 and even positions by 1. For
                                // "123456789012", the odd digits 2+4+6+8+0+2 = 22 give 66, the
                                // even digits sum to 26, and the total is 92.
                                weightedSum += 3 * int.Parse(itemno.Substring((2 * j) - 1, 1));
                                plainSum += int.Parse(itemno.Substring((2 * j) - 2, 1));
                            }
                        total = weightedSum + plainSum;
                        // The check digit is 10 minus the last digit of the total, with 10 written
                        // as "0". For a total of 92 this gives 8, so the result is
                        // "1234567890128".
                        weightedSum = 10 - int.Parse(total.ToString().Substring(total.ToString().Length - 1, 1));
                        if (weightedSum == 10)
                            itemno += "0";
                        else
                            itemno += weightedSum.ToString();

                        return itemno;
                    }
                    catch
                    {
                        // Reached when conversion or parsing fails, returning the string in
                        // whatever form it had at that point.
                        return itemno;
                    }
                // Lengths other than 8 and 13 get no check digit.
                default:
                    return itemno;
            }
        }
        /// <summary>
        /// Passes up to 100 characters to the database function dbo.f_get_zjm and returns its text.
        /// </summary>
        private string getZJMCode(string strchar)
        {
            string rs = string.Empty;
            // The word after the call is a column alias, and with no FROM clause the query yields
            // exactly one row.
            string sql = @"select top 1 dbo.f_get_zjm(@strchar)sysobjects";
            var parameter = new SqlParameter[] {  new SqlParameter("@strchar", System.Data.SqlDbType.VarChar, 100)};
            parameter[0].Value = strchar;
            var zjmStr = Repository.Database.SqlQuery<string>(sql, parameter).FirstOrDefault();
            // A null or whitespace-only result is turned into an empty string, so callers never
            // receive null.
            if (!string.IsNullOrWhiteSpace(zjmStr))
            {
                rs = SIConverter.TryStr(zjmStr);
            }
            return rs;
        }
    }
}
