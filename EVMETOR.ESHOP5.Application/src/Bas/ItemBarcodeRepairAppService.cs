/*
 * Finds and fills missing barcodes in t_bd_item_barcode for items whose number matches a prefix.
 * For each item, every color that appears with it is paired with every size that appears with it,
 * and a pair counts as a gap when no row exists or its item_barcode is null or empty. Each gap
 * gets two candidate codes: item+color+size and item+size+color. QueryNew pages through these
 * gaps, and Repair writes generated rows stamped with modify_date 2000-01-01 00:00:00. Revert
 * deletes rows carrying that stamp, so the stamp is the only link between Repair and Revert.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using System.Data;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ISHOP4.DAL;

namespace EVMETOR.ESHOP5.Application.Bas
{
    /// <summary>
    /// Row shape for the gap report; item_barcode carries the item+color+size candidate, while the
    /// query's item_barcode_2 column has no matching property here.
    /// </summary>
    public class ItemBarcodeRepairDTO : BaseReportDTO
    {
        /// <summary>
        /// 款色尺编码
        /// </summary>
        public string item_no { get; set; }
        /// <summary>
        /// 花色
        /// </summary>
        public string color_id { get; set; }
        /// <summary>
        /// 花色
        /// </summary>
        public string color_name { get; set; }
        /// <summary>
        /// 尺码
        /// </summary>
        public string size_id { get; set; }
        /// <summary>
        /// 尺码
        /// </summary>
        public string size_name { get; set; }
        /// <summary>
        /// 子码
        /// </summary>
        public string item_barcode { get; set; }
    }
    public class ItemBarcodeRepairAppService:BaseReportAppService<ItemBarcodeRepairDTO>
    {
        /// <summary>
        /// Ignores every argument and returns fixed SQL. Example: item A has rows (01,S) and
        /// (02,M), so colors {01,02} and sizes {S,M} give four pairs. The left join leaves (01,M)
        /// and (02,S) unmatched, giving item_barcode A01M and item_barcode_2 AMG01-style
        /// concatenations such as AM01. RTRIM removes trailing blanks from padded columns before
        /// the parts are joined.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            StringBuilder sb = new StringBuilder();

            sb.Append(@"    SELECT    t.* ,
                                    (RTRIM(t.item_no) + RTRIM(t.color_id) + RTRIM(t.size_id) ) AS item_barcode ,
                                    (RTRIM(t.item_no) + RTRIM(t.size_id) + RTRIM(t.color_id)  ) AS item_barcode_2 ,
                                    cc.color_name ,
                                    sc.size_name
                            FROM ( SELECT DISTINCT barcode.item_no ,
                                                c.color_id,
                                                s.size_id
                                        FROM    t_bd_item_barcode barcode
                                        inner join ( SELECT    item_no ,
                                                    color_id
                                            FROM      t_bd_item_barcode
                                            GROUP BY  item_no ,
                                                    color_id
                                        ) AS c ON barcode.item_no = c.item_no
                                        inner join ( SELECT    item_no ,
                                                    size_id
                                            FROM      t_bd_item_barcode
                                            GROUP BY  item_no ,
                                                    size_id
                                        ) AS s ON barcode.item_no = s.item_no
                                        WHERE   barcode.item_no LIKE @item_no
                                    ) AS t
                            LEFT JOIN dbo.t_bd_item_barcode AS barcode ON t.item_no = barcode.item_no
                                                            AND t.color_id = barcode.color_id
                                                            AND t.size_id = barcode.size_id
                            LEFT JOIN t_bd_color_code cc ON t.color_id = cc.color_id
                            LEFT JOIN t_bd_size_code sc ON t.size_id = sc.size_id
                            WHERE ISNULL(barcode.item_barcode, '') = ''
                ");
            // No arguments are passed and the SQL text contains no braces, so Format returns it as
            // built.
            string sql = string.Format(sb.ToString());
            return sql;
        }

        protected override string GetSumSqlString()
        {
            // An empty string means this report has no summary row.
            return "";
        }
        /// <summary>
        /// 获取默认排序
        /// </summary>
        /// <returns></returns>
        protected override string GetDefaultSort()
        {
            // Used when the caller gives no sort or one rejected by the pattern check in QueryNew.
            return "item_no";
        }


        /// <summary>
        /// 获取查询参数
        /// </summary>
        /// <param name="conditions"></param>
        /// <param name="time"></param>
        /// <returns></returns>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> param = new List<SqlParameter>();
            // The trailing % turns the LIKE into a prefix match, so " AB1 " becomes AB1% and
            // matches AB10, AB1X and so on.
            if (conditions.ContainsKey("item_no"))
            {
                param.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim()+"%"));
            }
            return param;
        }

        /// <summary>
        /// 条件查询
        /// </summary>
        /// <param name="beginPosition"></param>
        /// <param name="endPosition"></param>
        /// <param name="sort"></param>
        /// <param name="asc"></param>
        /// <param name="conditions"></param>
        /// <param name="currentOperId"></param>
        /// <param name="currentBranchNo"></param>
        /// <param name="currentBranchTradeType"></param>
        /// <param name="isAreaLogin"></param>
        /// <param name="currentAreaNo"></param>
        /// <param name="time"></param>
        /// <returns></returns>
        public ResultResponse<ItemBarcodeRepairDTO> QueryNew(int? beginPosition, int? endPosition, string sort, bool asc, Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo, DateTime? time)
        {
            ResultResponse<ItemBarcodeRepairDTO> ret = new ResultResponse<ItemBarcodeRepairDTO>();
            try
            {
                string sqlString = GetSqlString(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
                List<SqlParameter> param = GetParams(conditions, time);
                // Normalizes a null list so that ToArray below always has a list to work on.
                if (param == null || param.Count == 0)
                {
                    param = new List<SqlParameter>();
                }
                string defautSort = GetDefaultSort();
                //特殊条件
                string filter = string.Empty;
                if (conditions.ContainsKey("filter"))
                {
                    filter = SafeFilter(conditions["filter"].ToObject<string>());
                }
                if (string.IsNullOrEmpty(sqlString))
                {
                    throw new ArgumentNullException("sql查询语句", Message.ArgNull);
                }
                string defauleSort = defautSort;
                // A caller sort is used only if it consists of word characters, whitespace, commas
                // and dots, because it is pasted straight into the ORDER BY text.
                if (!string.IsNullOrEmpty(sort) && Regex.IsMatch(sort, @"^[\w\s,\.]+$"))
                {
                    defauleSort = sort;
                }
                // Builds one batch with two result sets. The first numbers the gap rows with
                // ROW_NUMBER in the chosen order, applies the extra filter, then keeps rn between
                // the inclusive bounds, so begin 1 and end 20 give rows 1 to 20. The second counts
                // det without the filter. ASC or DESC is added only when a caller sort was given;
                // otherwise the ORDER BY has no direction.
                string sql = string.Format("set ARITHABORT ON;  WITH det AS({0}) , " +
                                           "ret AS (SELECT ROW_NUMBER() OVER(ORDER BY {1} {2}) AS rn, * FROM det WHERE 1=1 {3} ) " +
                                           "SELECT * FROM ret WHERE 1=1 {4} {5} ;" +
                                           "WITH det AS({0}) SELECT COUNT(1) AS total FROM det; " +
                                           "set ARITHABORT OFF ",
                    sqlString,
                    defauleSort,
                    !string.IsNullOrEmpty(sort) ? asc ? "ASC" : "DESC" : "",
                    !string.IsNullOrEmpty(filter) ? string.Format("AND {0}", filter) : "",
                    beginPosition != null ? string.Format(" AND rn >= {0}", beginPosition.Value) : "",
                    endPosition != null ? string.Format(" AND rn <= {0}", endPosition.Value) : ""
                );
                DataSet ds = DBHelper.RunSqlText(sql, param.ToArray());
                // With no rows, Rows and Total keep their defaults and only the message is set.
                if (ds == null || ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0)
                {
                    ret.Message = "没有符合条件的数据!";
                    return ret;
                }

                ret.Rows = Converter.GetModelList<ItemBarcodeRepairDTO>(ds.Tables[0]).ToList();

                // Total comes from the second result set, so it counts every gap row and ignores
                // the extra filter.
                if (ds.Tables.Count > 1 && ds.Tables[1].Rows.Count > 0)
                {
                    DataRow row = ds.Tables[1].Rows[0];
                    ret.Total = Converter.Get(row["total"], 0);
                }
            }
            catch (Exception ex)
            {
                // Errors are reported in the response instead of being thrown to the caller.
                ret.SetSysError(ex.Message);
            }
            return ret;
        }

        /// <summary>
        /// 修复条码
        /// </summary>
        /// <param name="conditions"></param>
        /// <returns></returns>
        public ResultResponse<ItemBarcodeRepairDTO> Repair(Dictionary<string, object> conditions)
        {
            // Rows and Total are never filled here; callers only learn whether an error was set.
            ResultResponse<ItemBarcodeRepairDTO> ret = new ResultResponse<ItemBarcodeRepairDTO>();
            try
            {
                List<SqlParameter> param = new List<SqlParameter>();
                // Uses the same prefix rule as GetParams, so " AB1 " repairs every item starting
                // with AB1.
                if (conditions.ContainsKey("item_no"))
                {
                    param.Add(new SqlParameter("@item_no", ((dynamic)conditions["item_no"]).ToObject<string>().Trim() + "%"));
                }
                StringBuilder sb = new StringBuilder();
                // Empty-barcode rows are deleted first, so their pairs become unmatched in det and
                // are treated like any other gap. det is copied into #tmp_color_size before
                // inserting because both inserts must read the same gap list. Re-running det after
                // the first insert would drop the pairs it just filled. Each insert groups by
                // item, color and size, and MIN picks one code per pair. A row is written only
                // when its code is absent from the trimmed existing barcodes. The second insert
                // tries item+size+color and checks only whether that code is already in the table.
                // Every row inserted here gets the 2000-01-01 stamp that Revert looks for.
                sb.Append(@"    -- 删除子码为空的记录
                                DELETE FROM t_bd_item_barcode WHERE ISNULL(item_barcode,'') = '' AND item_no LIKE @item_no
                                -- 先查找漏子码的款号
                                ;WITH det AS(
	                                SELECT t.* ,
                                            (RTRIM(t.item_no) + RTRIM(t.color_id) + RTRIM(t.size_id) ) AS item_barcode,
                                            (RTRIM(t.item_no) + RTRIM(t.size_id) + RTRIM(t.color_id)  ) AS item_barcode_2 
                                    FROM ( SELECT DISTINCT barcode.item_no ,
                                                        c.color_id,
                                                        s.size_id
                                                FROM    t_bd_item_barcode barcode
                                                inner join ( SELECT    item_no ,
                                                            color_id
                                                    FROM      t_bd_item_barcode
                                                    GROUP BY  item_no ,
                                                            color_id
                                                ) AS c ON barcode.item_no = c.item_no
                                                inner join ( SELECT    item_no ,
                                                            size_id
                                                    FROM      t_bd_item_barcode
                                                    GROUP BY  item_no ,
                                                            size_id
                                                ) AS s ON barcode.item_no = s.item_no
                                                WHERE   barcode.item_no LIKE @item_no
                                            ) AS t
                                    LEFT JOIN dbo.t_bd_item_barcode AS barcode ON t.item_no = barcode.item_no
                                                                    AND t.color_id = barcode.color_id
                                                                    AND t.size_id = barcode.size_id
                                    WHERE ISNULL(barcode.item_barcode, '') = ''
                                )

                                SELECT * INTO #tmp_color_size FROM det;

                                --修复款号+花色+尺码 生成子码
                                INSERT  t_bd_item_barcode( item_no,color_id,size_id,item_barcode,modify_date)
                                SELECT  tt.item_no,tt.color_id,tt.size_id ,MIN(tt.item_barcode) AS item_barcode,'2000-01-01 00:00:00'
                                FROM  #tmp_color_size as tt
                                WHERE tt.item_barcode NOT IN (SELECT  LTRIM(RTRIM(item_barcode))
                                                                FROM  t_bd_item_barcode )
                                GROUP BY  tt.item_no,tt.color_id,tt.size_id  

                                --修复款号+尺码+花色 生成子码
                                INSERT  t_bd_item_barcode( item_no,color_id,size_id,item_barcode,modify_date)
                                SELECT  tt.item_no,tt.color_id,tt.size_id ,MIN(tt.item_barcode_2) AS item_barcode,'2000-01-01 00:00:00'
                                FROM  #tmp_color_size as tt
                                WHERE tt.item_barcode_2 NOT IN (SELECT  LTRIM(RTRIM(item_barcode))
                                                                FROM  t_bd_item_barcode )
                                GROUP BY  tt.item_no,tt.color_id,tt.size_id ");

                // The batch's result is discarded; the call is used only to run the delete and
                // insert statements.
                Repository.QueryReadUncommitted<ItemBarcodeRepairDTO>(sb.ToString(), param.ToArray());
            }
            catch (Exception ex)
            {
                ret.SetSysError(ex.Message);
            }
            return ret;
        }

        /// <summary>
        /// 还原生成的条码
        /// </summary>
        /// <param name="conditions"></param>
        /// <returns></returns>
        public ResultResponse<ItemBarcodeRepairDTO> Revert(Dictionary<string, object> conditions)
        {
            ResultResponse<ItemBarcodeRepairDTO> ret = new ResultResponse<ItemBarcodeRepairDTO>();
            try
            {
                List<SqlParameter> param = new List<SqlParameter>();
                if (conditions.ContainsKey("item_no"))
                {
                    // The same prefix rule applies here, so Revert reaches the same item range
                    // that Repair would.
                    param.Add(new SqlParameter("@item_no", ((dynamic)conditions["item_no"]).ToObject<string>().Trim() + "%"));
                }
                StringBuilder sb = new StringBuilder();
                // Deletes only rows stamped 2000-01-01 00:00:00 whose barcode is absent from the
                // non-empty barcodes in t_im_flow. Generated rows that have been used in flow
                // records are kept. The empty-barcode rows that Repair deleted first are not
                // brought back.
                sb.Append(@" DELETE t_bd_item_barcode WHERE item_no LIKE @item_no AND modify_date = '2000-01-01 00:00:00' AND item_barcode NOT IN (SELECT DISTINCT item_barcode FROM dbo.t_im_flow WHERE ISNULL(item_barcode,'') <> '') ");
                // Runs the delete through the same repository call as Repair and ignores any rows
                // it returns.
                Repository.QueryReadUncommitted<ItemBarcodeRepairDTO>(sb.ToString(), param.ToArray());
            }
            catch (Exception ex)
            {
                ret.SetSysError(ex.Message);
            }
            return ret;
        }

    }
}
