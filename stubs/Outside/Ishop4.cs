// Stands in for: EVMETOR.ISHOP4 (BLL, MODEL, DAL), the maker's older back-office data library.
// Small replacement written from its callers: only the members the code calls, each doing its work
// in plain ADO.NET on the program's own database (connection string "issESHOP5", Base64 as in
// Web.config, the same one the ESHOP5 repository reads).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Reflection;
using System.Text;
using EVMETOR.ISHOP4.DAL;
using EVMETOR.ISHOP4.MODEL;

namespace EVMETOR.ISHOP4.DAL
{
    /// <summary>商品校验结果：校验返回有效商品数，这些原因都不大于 0</summary>
    public enum ResultCodeEnum
    {
        /// <summary>商品不存在或无效</summary>
        ItemNoNull = 0,
        /// <summary>商品不允许发生该业务</summary>
        ItemNotAllowed = -1,
        /// <summary>捆绑、自动转货成分或不管库存的商品</summary>
        AutoConvertItem = -2
    }

    /// <summary>数据库访问</summary>
    public static class DBHelper
    {
        public static SqlConnection Open()
        {
            var setting = ConfigurationManager.ConnectionStrings["issESHOP5"];
            if (setting == null)
                throw new ConfigurationErrorsException("connectionStrings/issESHOP5 is missing");
            var conn = new SqlConnection(Encoding.ASCII.GetString(Convert.FromBase64String(setting.ConnectionString)));
            conn.Open();
            return conn;
        }

        /// <summary>执行 SQL 文本，返回结果集</summary>
        public static DataSet RunSqlText(string sql, params SqlParameter[] parameters)
        {
            using (SqlConnection conn = Open())
            using (var cmd = new SqlCommand(sql, conn))
            {
                if (parameters != null) cmd.Parameters.AddRange(parameters);
                var ds = new DataSet();
                new SqlDataAdapter(cmd).Fill(ds);
                return ds;
            }
        }

        /// <summary>执行 SQL 文本，返回第一个结果表（无结果时为空表）</summary>
        internal static DataTable Table(string sql, params SqlParameter[] parameters)
        {
            DataSet ds = RunSqlText(sql, parameters);
            return ds.Tables.Count > 0 ? ds.Tables[0] : new DataTable();
        }

        /// <summary>第一行第一列的文本，无结果时为 null</summary>
        internal static string Scalar(string sql, params SqlParameter[] parameters)
        {
            DataTable dt = Table(sql, parameters);
            return dt.Rows.Count > 0 && dt.Columns.Count > 0 && dt.Rows[0][0] != DBNull.Value ? dt.Rows[0][0].ToString() : null;
        }

        /// <summary>按列名插入一行，值以参数传入</summary>
        internal static void Insert(SqlConnection conn, SqlTransaction tx, string table, IDictionary<string, object> row)
        {
            var names = row.Keys.ToList();
            string sql = "insert into " + table + "(" + string.Join(",", names) + ") values("
                + string.Join(",", names.Select((n, i) => "@p" + i)) + ")";
            using (var cmd = new SqlCommand(sql, conn, tx))
            {
                for (int i = 0; i < names.Count; i++)
                    cmd.Parameters.AddWithValue("@p" + i, row[names[i]] ?? DBNull.Value);
                cmd.ExecuteNonQuery();
            }
        }
    }
}

namespace EVMETOR.ISHOP4.MODEL
{
    /// <summary>门店客户（小票抬头）信息</summary>
    public class t_sys_customer
    {
        public string name { get; set; }
        public string tel { get; set; }
        public string address { get; set; }
        public string acct_no { get; set; }
    }
}

namespace EVMETOR.ISHOP4.BLL
{
    /// <summary>公共业务：单号与系统参数</summary>
    public static class CommonBLL
    {
        // 流水号按 单据类型 + 门店 + 日期 存放在 t_sys_sheet_no_flow，与 ESHOP5 的取号共用一个计数。
        private const string NextFlowSql =
            "set nocount on; declare @flow_no int; begin tran;"
            + " update t_sys_sheet_no_flow with (updlock, holdlock) set @flow_no = flow_no = flow_no + 1"
            + " where sheet_id=@sheet_id and branch_no=@branch_no and oper_day=@oper_day;"
            + " if @flow_no is null begin set @flow_no = 1;"
            + " insert into t_sys_sheet_no_flow(sheet_id, branch_no, oper_day, flow_no) values(@sheet_id, @branch_no, @oper_day, @flow_no); end;"
            + " commit tran; select @flow_no;";

        /// <summary>取新单号：类型 + 4 位门店 + yyMMdd + 4 位流水</summary>
        public static string GetSheetNo(string transNo, string branchNo)
        {
            string trans = (transNo ?? string.Empty).Trim().ToUpper();
            string branch = (branchNo ?? string.Empty).Trim();
            branch = branch.Length > 4 ? branch.Substring(0, 4) : branch.PadLeft(4, '0');
            string day = DateTime.Now.ToString("yyMMdd");
            int flowNo;
            int.TryParse(DBHelper.Scalar(NextFlowSql, new SqlParameter("@sheet_id", trans),
                new SqlParameter("@branch_no", branch), new SqlParameter("@oper_day", day)), out flowNo);
            return trans + branch + day + flowNo.ToString("0000");
        }

        /// <summary>系统参数值，未设置时为空串</summary>
        public static string GetSystemValue(string varId)
        {
            return (DBHelper.Scalar("select sys_var_value from t_sys_system (nolock) where sys_var_id = @sys_var_id",
                new SqlParameter("@sys_var_id", varId)) ?? string.Empty).Trim();
        }
    }

    /// <summary>门店客户信息</summary>
    public class SYSCustomerBll
    {
        /// <summary>门店的客户信息，没有时为 null</summary>
        public t_sys_customer SelectCustomer(string branchNo)
        {
            DataTable dt = DBHelper.Table("select top 1 name, tel, address, acct_no from t_sys_customer where branch_no = @branch_no",
                new SqlParameter("@branch_no", branchNo ?? string.Empty));
            if (dt.Rows.Count == 0) return null;
            DataRow r = dt.Rows[0];
            return new t_sys_customer { name = r["name"] as string, tel = r["tel"] as string, address = r["address"] as string, acct_no = r["acct_no"] as string };
        }
    }

    /// <summary>供应商商品</summary>
    public class BDSupcustItemBll
    {
        private static readonly Dictionary<string, string> SaleWays = new Dictionary<string, string>
        {
            { "A", "购销" }, { "B", "代销" }, { "C", "联营" }, { "D", "租赁" }, { "E", "自产" }, { "F", "扣率代销" }
        };

        /// <summary>供应商经营方式与扣率，形如 "联营#17.00"；供应商不存在时为空串</summary>
        public string selSupFlag2(string supplierNo)
        {
            DataTable dt = DBHelper.Table("select sale_way, discount from t_bd_supcust_info where supcust_no = @supcust_no",
                new SqlParameter("@supcust_no", supplierNo ?? string.Empty));
            if (dt.Rows.Count == 0) return string.Empty;
            string code = (dt.Rows[0]["sale_way"] as string ?? "A").Trim();
            string way;
            if (!SaleWays.TryGetValue(code, out way)) way = code;
            decimal rate = dt.Rows[0]["discount"] == DBNull.Value ? 0 : Convert.ToDecimal(dt.Rows[0]["discount"]);
            return way + "#" + rate.ToString("0.00");
        }
    }

    /// <summary>商品档案废弃表</summary>
    public class ItemOutBll
    {
        /// <summary>废弃表中该款号的记录</summary>
        public DataTable CheckItemNOUique(string itemNo)
        {
            return DBHelper.Table("select item_no from t_bd_item_info_out where item_no = @item_no",
                new SqlParameter("@item_no", itemNo ?? string.Empty));
        }
    }

    /// <summary>分货向导</summary>
    public class SendGuideBll
    {
        /// <summary>
        /// 生成直调出库单：每个收货门店一张，明细与条码数量随单写入，全部在一个事务里。
        /// details 的键为收货门店，值为该单明细（明细已带单号）。
        /// </summary>
        public bool InsertOrderDetail<T>(string operId, string stockNo, Dictionary<string, List<T>> details, string memo)
        {
            using (SqlConnection conn = DBHelper.Open())
            using (SqlTransaction tx = conn.BeginTransaction())
            {
                foreach (var sheet in details)
                {
                    string sheetNo = null;
                    decimal amount = 0;
                    foreach (T detail in sheet.Value)
                    {
                        var row = Columns(detail);
                        sheetNo = row["sheet_no"] as string;
                        amount += row.ContainsKey("sub_amt") ? Convert.ToDecimal(row["sub_amt"]) : 0;
                        DBHelper.Insert(conn, tx, typeof(T).Name, row);
                        foreach (var p in detail.GetType().GetProperties().Where(x => x.PropertyType != typeof(string) && typeof(IEnumerable).IsAssignableFrom(x.PropertyType)))
                            foreach (object child in (IEnumerable)p.GetValue(detail) ?? new object[0])
                                DBHelper.Insert(conn, tx, child.GetType().Name, Columns(child));
                    }
                    if (sheetNo == null) continue;
                    DBHelper.Insert(conn, tx, "t_im_sheet_master", new Dictionary<string, object>
                    {
                        { "sheet_no", sheetNo }, { "trans_no", "DO" }, { "db_no", "-" }, { "branch_no", stockNo },
                        { "d_branch_no", sheet.Key }, { "sheet_amt", amount }, { "oper_id", operId }, { "oper_date", DateTime.Now },
                        { "approve_flag", "0" }, { "order_status", "0" }, { "memo", memo }
                    });
                }
                tx.Commit();
            }
            return true;
        }

        /// <summary>实体中已赋值的简单属性（列名即属性名）；库生成的列与不映射的属性不写</summary>
        private static Dictionary<string, object> Columns(object entity)
        {
            var row = new Dictionary<string, object>();
            foreach (PropertyInfo p in entity.GetType().GetProperties())
            {
                Type t = Nullable.GetUnderlyingType(p.PropertyType) ?? p.PropertyType;
                if (!(t.IsPrimitive || t == typeof(string) || t == typeof(decimal) || t == typeof(DateTime))) continue;
                if (p.GetCustomAttributes(true).Any(a => a.GetType().Name == "NotMappedAttribute" || a.GetType().Name == "DatabaseGeneratedAttribute")) continue;
                object v = p.GetValue(entity);
                if (v != null) row[p.Name] = v;
            }
            return row;
        }
    }

    /// <summary>短信流水</summary>
    public class MSMessFlowBll
    {
        /// <summary>短信平台返回值的错误说明：返回值为正数（发送条数）表示成功，此时为空串</summary>
        public string getErrMsg(int result, string supplier)
        {
            return result > 0 ? string.Empty : string.Format("{0}短信发送失败，返回码：{1}", supplier, result);
        }

        public string getErrMsg(string result, string supplier)
        {
            int code;
            return int.TryParse((result ?? string.Empty).Trim(), out code)
                ? getErrMsg(code, supplier)
                : string.Format("{0}短信发送失败，返回：{1}", supplier, result);
        }
    }

    /// <summary>数值运算</summary>
    public static class MathExt
    {
        /// <summary>四舍五入（中点远离零），如 2.345 → 2.35</summary>
        public static decimal Round(decimal value, int decimals)
        {
            return Math.Round(value, decimals, MidpointRounding.AwayFromZero);
        }

        public static decimal? Round(decimal? value, int decimals)
        {
            return value.HasValue ? Round(value.Value, decimals) : (decimal?)null;
        }
    }
}
