/*
 * Builds a per-branch distribution worksheet and turns the quantities entered on it into transfer
 * sheets. Query assembles one SQL statement that lists item barcodes with stock at the sending
 * branch and across the head-branch prefix, then pivots sales quantity, sales amount, stock and
 * in-transit quantity into a column group for each receiving branch. SaveSheet reads each branch's
 * _f5 column back from those rows and, depending on sheetFlag, creates DY sheets, DO sheets, or DY
 * sheets first and then DO sheets copied from them. Each order is committed in its own
 * transaction, so a failure stops the remaining orders of that step but leaves earlier ones saved,
 * and the returned HTML message lists every sheet number that was created.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.DCM
{
    public partial class DistributionGuideAppService:BaseAppService
    {
        /// <summary>
        /// Both services are created once per instance of this class; the master builders draw
        /// sheet numbers and the detail builders draw scheme prices from them.
        /// </summary>
        private ISheetNoService _sheetNoSrv = new SheetNoService();
        private IPriceService _priceSrv = new PriceService();
        /// <summary>
        /// Returns the named argument as trimmed text, or an empty string when the key is absent,
        /// so callers can test Length &gt; 0 to mean the filter was given.
        /// </summary>
        private string GetQueryParam(JObject args,string name)
        {
            if(args[name]==null)
            {return string.Empty; }
            return args[name].ToString().Trim();
        }
        /// <summary>
        /// Returns one row per item barcode: fixed item and stock columns, then for each entry of
        /// branchNos the five columns [b_f1]..[b_f5] (sales qty, sales amount, stock, in-transit
        /// qty, and a constant 0.00), then three totals. Filter values reach the SQL only through
        /// parameters, while branch codes are embedded as bracketed identifiers or quoted literals
        /// after escaping.
        /// </summary>
        public DataTable Query(JObject args, string currentBranchNo, string[] branchNos)
        {
            List<SqlParameter> sqlParams = new List<SqlParameter>();
            // outBranch chooses the sending branch's stock rows in either inner query, which
            // become out_stock.
            sqlParams.Add(new SqlParameter("@out_branch", SqlDbType.VarChar) { Value = GetQueryParam(args,"outBranch") });
            // The trailing % turns this into a prefix match: with currentBranchNo "01", every
            // branch whose number starts with "01" is summed into head_stock.
            sqlParams.Add(new SqlParameter("@head_branch", SqlDbType.VarChar) { Value = currentBranchNo + "%" });
            // Passed to fn_get_item_price_base to produce the sale_price column.
            sqlParams.Add(new SqlParameter("@branch_no", SqlDbType.VarChar) { Value = currentBranchNo });
            // Branch codes are placed inside [..] identifiers, so each ] is doubled and a null
            // entry becomes an empty name; for example "A]1" becomes "A]]1", which SQL Server
            // reads as the column A]1.
            string[] quotedBranchNos = branchNos.Select(b => (b ?? string.Empty).Replace("]", "]]")).ToArray();
            StringBuilder sbSql = new StringBuilder();
            sbSql.Append("SELECT a.item_no, a.item_barcode, a.item_name, a.price, a.newprod_tiem, a.purchase_tax, a.sale_price,\r\n");
            sbSql.Append("b.size_name, c.color_name, d.season_name, ISNULL(a.stock_qty, 0) AS out_stock, ISNULL(stk.stock_qty, 0) AS head_stock,\r\n");
            for (int i = 0; i < quotedBranchNos.Length; i++)
            {
                // f1 to f4 come from the pivot tables t1 to t4 joined further down, with missing
                // pivot cells read as 0. f5 is always 0.00 here, and it is the column
                // CreateBarcodeDetails later reads back as the quantity to send to that branch.
                sbSql.AppendFormat("ISNULL(t1.[{0}], 0) AS [{0}_f1], ISNULL(t2.[{0}], 0) AS [{0}_f2], ISNULL(t3.[{0}], 0) AS [{0}_f3], ISNULL(t4.[{0}], 0) AS [{0}_f4], 0.00 AS [{0}_f5], ", quotedBranchNos[i]);
            }
            // Each total adds the same ISNULL terms across all branches; with branches X and Y,
            // sum_pos_qty is ISNULL(t1.[X], 0)+ISNULL(t1.[Y], 0). The in-transit pivot t4 has no
            // total.
            sbSql.Append(string.Join("+", quotedBranchNos.Select(b => string.Format("ISNULL(t1.[{0}], 0)", b))) + "AS sum_pos_qty,");
            sbSql.Append(string.Join("+", quotedBranchNos.Select(b => string.Format("ISNULL(t2.[{0}], 0)", b))) + "AS sum_pos_amt,");
            sbSql.Append(string.Join("+", quotedBranchNos.Select(b => string.Format("ISNULL(t3.[{0}], 0)", b))) + "AS sum_stock_qty ");
            // With validStock "1" the inner query starts from the sending branch's barcode stock
            // rows with stock_qty > 0, so only barcodes in stock there appear. Otherwise it starts
            // from every item barcode and left-joins that branch's stock, so barcodes with no
            // stock row still appear, with out_stock 0 through ISNULL. Both forms keep only
            // sale_flag <> '2' and combine_sta = '0'.
            if (GetQueryParam(args,"validStock") == "1")
            {
                sbSql.Append("FROM (\r\nSELECT a.item_no, a.item_barcode, a.stock_qty, b.item_name, b.price, b.newprod_tiem, b.season_no, b.purchase_tax, dbo.fn_get_item_price_base(a.item_no, @branch_no, '2') AS sale_price,\r\nc.size_id, c.color_id\r\nFROM t_im_barcode_stock a WITH(NOLOCK)\r\nINNER JOIN t_bd_item_info b WITH(NOLOCK) ON a.item_no = b.item_no\r\nINNER JOIN t_bd_item_barcode c WITH(NOLOCK) ON a.item_no = c.item_no AND a.item_barcode = c.item_barcode\r\nWHERE a.branch_no = @out_branch\r\nAND a.stock_qty > 0\r\nAND b.sale_flag <> '2'\r\nAND b.combine_sta = '0'\r\n");
            }
            else
            {
                sbSql.Append("FROM (\r\nSELECT b.item_no, b.item_name, b.price, b.newprod_tiem, b.season_no, b.purchase_tax, dbo.fn_get_item_price_base(b.item_no, @branch_no, '2') AS sale_price,\r\nc.item_barcode, c.size_id, c.color_id, a.stock_qty\r\nFROM t_bd_item_info b WITH(NOLOCK)\r\nINNER JOIN t_bd_item_barcode c WITH(NOLOCK) ON b.item_no = c.item_no\r\nLEFT JOIN t_im_barcode_stock a WITH(NOLOCK) ON c.item_no = a.item_no AND c.item_barcode = a.item_barcode AND a.branch_no = @out_branch\r\nWHERE b.sale_flag <> '2'\r\nAND b.combine_sta = '0'\r\n");
            }
            // Each requested item number gets its own parameter, @item_no0, @item_no1 and so on,
            // so the IN list has one placeholder per entry. An empty array adds no condition.
            if (args["itemNos"] != null)
            {
                string[] itemNos = args["itemNos"].ToObject<string[]>();
                if (itemNos.Length > 0)
                {
                    sbSql.Append("AND b.item_no IN (");
                    for (int i = 0; i < itemNos.Length; i++)
                    {
                        if (i > 0)
                        {
                            sbSql.Append(",");
                        }
                        sbSql.AppendFormat("@item_no{0}", i);
                        sqlParams.Add(new SqlParameter("@item_no" + i, SqlDbType.VarChar) { Value = itemNos[i] });
                    }
                    sbSql.Append(")");
                }
            }
            // Each optional filter appends an AND to the inner WHERE only when its argument is
            // non-empty. Class and brand match by prefix (value + "%"), while the supplier may
            // appear anywhere in main_supcust ("%" + value + "%").
            string nullString;
            nullString = GetQueryParam(args, "itemCls");
            if (nullString.Length > 0)
            {
                sbSql.Append("AND b.item_clsno LIKE @item_clsno ");
                sqlParams.Add(new SqlParameter("@item_clsno", SqlDbType.VarChar) { Value = nullString + "%" });
            }
            nullString = GetQueryParam(args, "itemBrand");
            if (nullString.Length > 0)
            {
                sbSql.Append("AND b.item_brand LIKE @item_brand ");
                sqlParams.Add(new SqlParameter("@item_brand", SqlDbType.VarChar) { Value = nullString + "%" });
            }
            nullString = GetQueryParam(args, "supNo");
            if (nullString.Length > 0)
            {
                sbSql.Append("AND b.main_supcust LIKE @sup_no ");
                sqlParams.Add(new SqlParameter("@sup_no", SqlDbType.VarChar) { Value = "%" + nullString + "%" });
            }
            // Closes the inner query as alias a and looks up size, color and season names; left
            // joins keep rows whose codes have no match, and those names come back as null.
            sbSql.Append(") a\r\nLEFT JOIN t_bd_size_code b WITH(NOLOCK) ON a.size_id = b.size_id\r\nLEFT JOIN t_bd_color_code c WITH(NOLOCK) ON a.color_id = c.color_id\r\nLEFT JOIN t_bd_season_code d WITH(NOLOCK) ON a.season_no = d.season_id\r\n");
            // stk sums stock per barcode over every branch matching @head_branch, which gives the
            // head_stock column.
            sbSql.Append("LEFT JOIN (\r\n  SELECT item_no, item_barcode, SUM(stock_qty) AS stock_qty\r\n  FROM t_im_barcode_stock WITH(NOLOCK)\r\n  WHERE branch_no LIKE @head_branch\r\n  GROUP BY item_no, item_barcode\r\n) stk ON a.item_no = stk.item_no AND a.item_barcode = stk.item_barcode\r\n");
            // strBranchNos is the bracketed column list used by each PIVOT. subBranchNos holds the
            // same codes as quoted string literals, with each ' doubled, for the IN filters.
            string strBranchNos = string.Join(",", quotedBranchNos.Select(b => string.Format("[{0}]", b)));
            string subBranchNos = string.Join(",", branchNos.Select(b => string.Format("'{0}'", (b ?? string.Empty).Replace("'", "''"))));
            // The date filter applies only to the daily-sales pivots t1 and t2, not to stock or
            // in-transit. Unparsable dates are ignored. With only a begin date it becomes "WHERE
            // oper_date >= 'yyyy-MM-dd'", with only an end date "WHERE oper_date <= ...", and with
            // both the two conditions joined by AND.
            string dateWhere = string.Empty;
            nullString = GetQueryParam(args, "beginDate");
            DateTime dtValue;
            if (nullString.Length > 0 && DateTime.TryParse(nullString, out dtValue))
            {
                dateWhere = string.Format("WHERE oper_date >= '{0:yyyy-MM-dd}' ", dtValue);
            }
            nullString = GetQueryParam(args, "endDate");
            if (nullString.Length > 0 && DateTime.TryParse(nullString, out dtValue))
            {
                if (dateWhere.Length == 0)
                {
                    dateWhere = "WHERE ";
                }
                else
                {
                    dateWhere += "AND ";
                }
                dateWhere += string.Format("oper_date <= '{0:yyyy-MM-dd}'", dtValue);
            }
            // t1 turns daily sales rows into one column per branch. Each row's quantity is
            // sale_qty + giv_qty - ret_qty, its branch is the first four characters of branch_no,
            // and PIVOT sums these per barcode. Only codes listed in strBranchNos become columns,
            // so branchNos entries are matched against that four-character code.
            sbSql.AppendFormat("LEFT JOIN (\r\n  SELECT a.item_barcode, {0}\r\n  FROM (\r\n    SELECT item_barcode, LEFT(branch_no, 4) AS branch_no, sale_qty + giv_qty - ret_qty AS pos_qty\r\n    FROM t_rm_daysum WITH(NOLOCK)\r\n    {1}\r\n  ) t\r\n  PIVOT (SUM(pos_qty) FOR branch_no IN ({0})) a\r\n) t1 ON a.item_barcode = t1.item_barcode\r\n", strBranchNos, dateWhere);
            // t2 has the same shape as t1 but sums the net amount sale_amt - ret_amt.
            sbSql.AppendFormat("LEFT JOIN (\r\n  SELECT a.item_barcode, {0}\r\n  FROM (\r\n    SELECT item_barcode, LEFT(branch_no, 4) AS branch_no, sale_amt - ret_amt AS pos_amt\r\n    FROM t_rm_daysum WITH(NOLOCK)\r\n    {1}\r\n  ) t\r\n  PIVOT (SUM(pos_amt) FOR branch_no IN ({0})) a\r\n) t2 ON a.item_barcode = t2.item_barcode\r\n", strBranchNos, dateWhere);
            // t3 pivots current stock summed per four-character branch code, with rows filtered
            // beforehand to the listed codes.
            sbSql.AppendFormat("LEFT JOIN (\r\n  SELECT a.item_barcode, {0}\r\n  FROM (\r\n    SELECT item_barcode, LEFT(branch_no, 4) AS branch_no, stock_qty\r\n    FROM t_im_barcode_stock WITH(NOLOCK)\r\n    WHERE LEFT(branch_no, 4) IN ({1})\r\n  ) t\r\n  PIVOT (SUM(stock_qty) FOR branch_no IN ({0})) a\r\n) t3 ON a.item_barcode = t3.item_barcode\r\n", strBranchNos, subBranchNos);
            // Look-back window in days for in-transit sheets, read from the add_onthewaystock_day
            // setting.
            int dcmStockDays = 14;
            nullString = SysSettingSrv.GetSystemValByVarId("add_onthewaystock_day");
            // TryParse leaves 0 in dcmStockDays on failure, so the default of 14 must be restored
            // when the setting is missing or not a number.
            if (!int.TryParse(nullString, out dcmStockDays))
            {
                dcmStockDays = 14;
            }
            // t4 sums the remaining quantity (qty minus qty2, with null read as 0) on sheets with
            // approve_flag '1' and order_status '0' or '3' whose work_date falls within the last
            // dcmStockDays days. DO sheets match on the full d_branch_no, and MD sheets with db_no
            // '-' match on its first four characters. UNION ALL feeds both into one PIVOT, so a
            // branch receiving both kinds gets their sum. The whole result is ordered by item_no.
            sbSql.AppendFormat("LEFT JOIN (\r\n  SELECT a.item_barcode, {1}\r\n  FROM (\r\n    SELECT a.d_branch_no, b.item_barcode, SUM(qty - ISNULL(qty2, 0)) AS dcm_otw_qty\r\n    FROM t_im_sheet_master a WITH(NOLOCK)\r\n    INNER JOIN t_im_sheet_barcode_qty b WITH(NOLOCK) ON a.sheet_no = b.sheet_no\r\n    WHERE a.trans_no = 'DO' AND a.approve_flag = '1' AND a.order_status IN ('0', '3')\r\n    AND a.work_date >= DATEADD(day, -{0}, GETDATE())\r\n    AND a.d_branch_no IN ({2})\r\n    GROUP BY a.d_branch_no, b.item_barcode\r\n    UNION ALL\r\n    SELECT LEFT(a.d_branch_no, 4) AS d_branch_no, b.item_barcode, SUM(qty - ISNULL(qty2, 0)) AS dcm_otw_qty\r\n    FROM t_im_sheet_master a WITH(NOLOCK)\r\n    INNER JOIN t_im_sheet_barcode_qty b WITH(NOLOCK) ON a.sheet_no = b.sheet_no\r\n    WHERE a.trans_no = 'MD' AND a.db_no = '-' AND a.approve_flag = '1'\r\n    AND a.order_status IN ('0', '3')\r\n    AND a.work_date >= DATEADD(day, -{0}, GETDATE())\r\n    AND LEFT(a.d_branch_no, 4) IN ({2})\r\n    GROUP BY LEFT(a.d_branch_no, 4), b.item_barcode ) t\r\n  PIVOT (SUM(dcm_otw_qty) FOR d_branch_no IN ({1})) a\r\n) t4 ON a.item_barcode = t4.item_barcode\r\nORDER BY a.item_no\r\n", dcmStockDays, strBranchNos, subBranchNos);//DCM待发货数量
            // Runs the assembled text with every parameter collected above, including the variable
            // number of @item_no entries.
            return Repository.Database.SqlQueryForDatatable(sbSql.ToString(), CommandType.Text, sqlParams.ToArray());
        }
        /// <summary>
        /// One barcode line to be saved, together with the sale_price and purchase tax taken from
        /// its worksheet row; the detail builders copy these onto the per-item detail.
        /// </summary>
        private class _Barcode
        {
            public t_im_sheet_barcode_qty BaseInfo { get; set; }
            public decimal? sale_price { get; set; }
            public decimal? tax { get; set; }
            /// <summary>
            /// Replaces BaseInfo with a new entity that keeps only item, barcode and qty, and
            /// clears trans_no, sheet_no and line_no. CreateDOOrders calls it on lines it shares
            /// with an already committed DY order, so the DO sheet gets new rows instead of
            /// altering the objects saved under the DY sheet.
            /// </summary>
            public void ReloadBaseInfo()
            {
                t_im_sheet_barcode_qty e = new t_im_sheet_barcode_qty();
                e.trans_no = string.Empty;
                e.sheet_no = string.Empty;
                e.line_no = 0;
                e.item_no = BaseInfo.item_no;
                e.item_barcode = BaseInfo.item_barcode;
                e.qty = BaseInfo.qty;
                BaseInfo = e;
            }
        }
        /// <summary>
        /// One sheet for one receiving branch: T1 is the header type, T2 the detail type holding
        /// one row per item, and BarcodeDetails holds the barcode-level lines behind those details.
        /// </summary>
        private class _Order<T1,T2> where T1 : BaseEntity where T2 : BaseEntity
        {
            public string InBranchNo { get; set; }
            public string OperId { get; set; }
            public T1 Master { get; set; }
            public List<T2> Details { get; set; }

            public List<_Barcode> BarcodeDetails { get; set; }
        }
        /// <summary>
        /// sheetFlag 1 creates DY sheets only, 2 creates DO sheets only, and 3 creates DY sheets
        /// and then DO sheets. With 3, the DO step receives the committed DY orders and copies each
        /// one's lines; with 2 the DO lines come straight from details. A failing step marks the
        /// result as an exception, but sheets it had already committed are still listed.
        /// </summary>
        public EVMETOR.ESHOP5.Application.Core.Result SaveSheet(string outBranchNo, string[] inBranches, List<JToken> details, string operId, string currBranchNo,int sheetFlag)
        {
            EVMETOR.ESHOP5.Application.Core.Result msg = new EVMETOR.ESHOP5.Application.Core.Result();
            StringBuilder sb = new StringBuilder();
            //DY
            List<_Order<t_pm_sheet_master, t_pm_sheet_detail>> listDY=null;
            if (sheetFlag == 1||sheetFlag==3)
            {
                Result<object> resultDY = CreateDYOrders(outBranchNo, inBranches, details, operId, currBranchNo);
                // Data always holds only the orders that committed, even when an exception is
                // reported, so the list printed here and passed to the DO step is exactly what was
                // saved.
                listDY = resultDY.Data as List<_Order<t_pm_sheet_master, t_pm_sheet_detail>>;
                if (resultDY.StateCode == StateCode.ExceptionState)
                {
                    msg.StateCode = StateCode.ExceptionState;
                    sb.AppendFormat("<span style='color: red;'>要货单生成失败，错误信息</span>：{0}<br />{1}", resultDY.Message, Environment.NewLine);
                }
                if (listDY.Count > 0)
                {
                    sb.AppendFormat("生成要货单：<br />{0}", Environment.NewLine);
                    foreach (var dy in listDY)
                    {
                        sb.AppendFormat("<span style='color: blue;'>分店[{0}]，单号[{1}]</span><br />{2}", dy.InBranchNo, dy.Master.sheet_no, Environment.NewLine);
                    }
                }
            }
            //DO
            {
                // When listDY is null or empty (flag 2, or a DY step that committed nothing),
                // CreateDOOrders falls back to building DO lines from details.
                List<_Order<t_im_sheet_master, t_im_sheet_detail>> listDO = null;
                if (sheetFlag == 2 || sheetFlag == 3)
                {
                    Result<object> resultDO = CreateDOOrders(outBranchNo, inBranches, details, operId, currBranchNo,listDY);
                    listDO = resultDO.Data as List<_Order<t_im_sheet_master, t_im_sheet_detail>>;
                    if (resultDO.StateCode == StateCode.ExceptionState)
                    {
                        msg.StateCode = StateCode.ExceptionState;
                        sb.AppendFormat("直调出库单生成失败，错误信息：{0}<br />{1}", resultDO.Message, Environment.NewLine);
                    }
                    if (listDO.Count > 0)
                    {
                        sb.AppendFormat("生成出库单：<br />{0}", Environment.NewLine);
                        foreach (var o in listDO)
                        {
                            sb.AppendFormat("<span style='color: blue;'>分店[{0}]，单号[{1}]</span><br />{2}", o.InBranchNo, o.Master.sheet_no, Environment.NewLine);
                        }
                    }
                }
            }
            // The success prefix is added only when neither step set the exception state;
            // otherwise the message is just the lines gathered in sb.
            if (msg.StateCode == StateCode.ValidState)
            {
                msg.Message = string.Format("单据生成成功！<br />{0}{1}", Environment.NewLine, sb);
            }
            else
            {
                msg.Message = sb.ToString();
            }
            return msg;
        }

        /// <summary>
        /// Saves one order inside one transaction: details, then barcode lines, then the master,
        /// each followed by Save. Commit runs only after all three, so if any Save throws, the
        /// transaction is disposed uncommitted and rolled back.
        /// </summary>
        private void CommitData<T1,T2>(_Order<T1, T2> order) where T1 : BaseEntity where T2 : BaseEntity
        {
            using (var trans = Repository.Database.BeginTransaction())//DbContextTransaction
            {
                Repository.Add(order.Details);
                Repository.Save();
                Repository.Add(order.BarcodeDetails.Select(b => b.BaseInfo).ToList());
                Repository.Save();
                Repository.Add(order.Master);
                Repository.Save();
                trans.Commit();
            }
        }

        /// <summary>
        /// Builds one DO order per receiving branch and skips branches with no barcode lines. The
        /// orders are then committed one at a time; the first exception stops the loop, its message
        /// goes into the result, later orders are not saved, and Data holds only the orders
        /// committed so far.
        /// </summary>
        private Result<Object> CreateDOOrders(string outBranchNo, string[] inBranches, List<JToken> details,string operId,string currBranchNo, List<_Order<t_pm_sheet_master,t_pm_sheet_detail>> listDY)
        {
            List<_Order<t_im_sheet_master, t_im_sheet_detail>> orders = new List<_Order<t_im_sheet_master, t_im_sheet_detail>>();
            if (listDY != null && listDY.Count > 0)
            {
                foreach (var dy in listDY)
                {
                    _Order<t_im_sheet_master, t_im_sheet_detail> order = new _Order<t_im_sheet_master, t_im_sheet_detail>();
                    order.InBranchNo = dy.InBranchNo;
                    order.OperId = operId;
                    order.BarcodeDetails = dy.BarcodeDetails;
                    if (order.BarcodeDetails.Count == 0)
                        continue;
                    // The memo is replaced so that it names the DY sheet this DO sheet was made
                    // from.
                    order.Master = CreateDOMaster(outBranchNo, dy.InBranchNo, operId, currBranchNo);
                    order.Master.memo = string.Format("配送制单[{0}]", dy.Master.sheet_no);
                    order.Details = CreateDODetails(order.BarcodeDetails, order.Master.sheet_no,outBranchNo,dy.InBranchNo, currBranchNo);
                    order.Master.sheet_amt = order.Details.Sum(d => d.sub_amt);
                    // These lines are shared with the DY order, so they are reloaded before the DO
                    // transaction and sheet number are set. sale_price and tax survive because
                    // only BaseInfo is replaced.
                    order.BarcodeDetails.ForEach(delegate(_Barcode b)
                    {
                        b.ReloadBaseInfo();
                        b.BaseInfo.trans_no = "DO";
                        b.BaseInfo.sheet_no = order.Master.sheet_no;
                    });
                    orders.Add(order);
                }
            }
            else
            {
                foreach (string s in inBranches)
                {
                    _Order<t_im_sheet_master, t_im_sheet_detail> order = new _Order<t_im_sheet_master, t_im_sheet_detail>();
                    order.InBranchNo = s;
                    order.OperId = operId;
                    // CreateBarcodeDetails already sets trans_no to "DO"; only the sheet number is
                    // missing until the master is numbered below.
                    order.BarcodeDetails = CreateBarcodeDetails(s, "DO", details);
                    if (order.BarcodeDetails.Count == 0)
                        continue;
                    order.Master = CreateDOMaster(outBranchNo, s, operId, currBranchNo);
                    order.Details = CreateDODetails(order.BarcodeDetails, order.Master.sheet_no,outBranchNo,s, currBranchNo);
                    order.Master.sheet_amt = order.Details.Sum(d => d.sub_amt);
                    // The sheet number exists only after CreateDOMaster runs, so the barcode lines
                    // receive it afterwards.
                    order.BarcodeDetails.ForEach(delegate(_Barcode b)
                    {
                        b.BaseInfo.sheet_no = order.Master.sheet_no;
                    });
                    orders.Add(order);
                }
            }
            Result<Object> r = new Result<object>();
            List<_Order<t_im_sheet_master, t_im_sheet_detail>> lstSuccess = new List<_Order<t_im_sheet_master, t_im_sheet_detail>>();
            try
            {
                foreach (var o in orders)
                {
                    // If CommitData throws, this order is not added to lstSuccess.
                    CommitData(o);
                    lstSuccess.Add(o);
                }
            }
            catch (Exception e)
            {
                r.StateCode = StateCode.ExceptionState;
                r.Message = e.Message;
            }
            r.Data = lstSuccess;
            return r;
        }

        /// <summary>
        /// Outbound header: the sending branch is branch_no and the receiver is d_branch_no, db_no
        /// is "-", and the sheet number is drawn under currBranchNo, which is also stored as
        /// branch_flag. It starts unapproved with status Not.
        /// </summary>
        private t_im_sheet_master CreateDOMaster(string outBranchNo,string inBranchNo,string operId,string currBranchNo)
        {
            t_im_sheet_master m = new t_im_sheet_master();
            m.sheet_no = _sheetNoSrv.GetSheetNo("DO", currBranchNo);
            m.trans_no = "DO";
            m.db_no = "-";
            m.branch_no = outBranchNo;
            m.d_branch_no = inBranchNo;
            m.voucher_no = string.Empty;
            m.supcust_no = string.Empty;
            m.approve_flag = ApproveFlag.NotApproved;
            m.oper_date = DateTime.Now;
            m.order_man = operId;
            m.oper_id = operId;
            m.branch_flag = currBranchNo;
            m.order_status = OrderStatus.Not;
            m.memo = "配送制单";
            return m;
        }

        /// <summary>
        /// Collapses barcode lines into one detail per item number, in order of first appearance,
        /// with row_id counting from 1. valid_price comes from the scheme price list for the
        /// distinct items, or 0 when an item has none. sale_price and tax are taken from the item's
        /// first line. sub_amt is recomputed after each line: barcodes of item A with qty 2 and 3
        /// at price 10 give real_qty 5 and sub_amt 50.
        /// </summary>
        private List<t_im_sheet_detail> CreateDODetails(List<_Barcode> barcodeDetails,string sheetNo, string outBranchNo, string inBranchNo,string currBranchNo)
        {
            List<t_im_sheet_detail> result = new List<t_im_sheet_detail>();
            List<string> itemNos = barcodeDetails.Select(b => b.BaseInfo.item_no).Distinct().ToList();
            List<PriceDTO> plist = _priceSrv.GetSchemePriceList(itemNos, inBranchNo, outBranchNo, currBranchNo);
            var lineNo = 1;
            foreach (var b in barcodeDetails)
            {
                var barcode = b.BaseInfo;
                var d = result.Find(rd => rd.item_no == barcode.item_no);
                if (d == null)
                {
                    d = new t_im_sheet_detail();
                    d.row_id = lineNo++;
                    d.sheet_no = sheetNo;
                    d.item_no = barcode.item_no;
                    d.real_qty = 0;
                    d.sale_price = b.sale_price;
                    d.tax = b.tax;
                    d.memo = string.Empty;
                    var price = plist.Find(p => p.item_no == barcode.item_no);
                    d.valid_price = price == null ? 0 : price.price;
                    result.Add(d);
                }
                d.real_qty = d.real_qty + barcode.qty;
                d.sub_amt = d.real_qty * d.valid_price;

            }
            return result;
        }
        /// <summary>
        /// Reads "&lt;branch&gt;_f5" from each worksheet row as a decimal and skips rows where it
        /// is zero or negative, so a branch with no positive quantity gets an empty list and
        /// callers skip its order. sale_price and purchase_tax are the columns Query returns.
        /// sheet_no stays empty and line_no 0 until the caller numbers the sheet.
        /// </summary>
        private List<_Barcode> CreateBarcodeDetails(string inBranchNo, string transNo, List<JToken> details)
        {
            List<_Barcode> result = new List<_Barcode>();
            foreach (var detail in details)
            {
                decimal qty = detail[inBranchNo + "_f5"].ToObject<decimal>();
                if (qty <= 0)
                {
                    continue;
                }
                t_im_sheet_barcode_qty b = new t_im_sheet_barcode_qty();
                b.trans_no = transNo;
                b.sheet_no = string.Empty;
                b.line_no = 0;
                b.item_no = detail["item_no"].ToString().Trim();
                b.item_barcode = detail["item_barcode"].ToString().Trim();
                b.qty = qty;
                var bb = new _Barcode();
                bb.BaseInfo = b;
                bb.sale_price = detail["sale_price"].ToObject<decimal?>();
                bb.tax = detail["purchase_tax"].ToObject<decimal?>();
                result.Add(bb);
            }
            return result;
        }

        /// <summary>
        /// outBranchNo is cut to its first four characters, so the DY header's d_branch_no and the
        /// price lookup use the four-character code that Query's pivots also use. It must be at
        /// least four characters long, or Substring throws before the try block. Only the local
        /// copy changes; the DO step still receives the full value from SaveSheet.
        /// </summary>
        private Result<Object> CreateDYOrders(string outBranchNo, string[] inBranches, List<JToken> details, string operId, string currBranchNo)
        {
            outBranchNo = outBranchNo.Substring(0, 4);
            List<_Order<t_pm_sheet_master, t_pm_sheet_detail>> orders = new List<_Order<t_pm_sheet_master, t_pm_sheet_detail>>();
            foreach (string s in inBranches)
            {
                _Order<t_pm_sheet_master, t_pm_sheet_detail> order = new _Order<t_pm_sheet_master, t_pm_sheet_detail>();
                order.InBranchNo = s;
                order.OperId = operId;
                order.BarcodeDetails = CreateBarcodeDetails(s, "DY", details);
                if (order.BarcodeDetails.Count == 0)
                    continue;
                order.Master = CreateDYMaster(outBranchNo, s, operId);
                order.Details = CreateDYDetails(order.BarcodeDetails,order.Master.sheet_no, outBranchNo, s, currBranchNo);
                order.Master.sheet_amt = order.Details.Sum(d => d.sub_amt);
                order.BarcodeDetails.ForEach(delegate(_Barcode b)
                {
                    b.BaseInfo.sheet_no = order.Master.sheet_no;
                });
                orders.Add(order);
            }
            Result<Object> r = new Result<object>();
            List<_Order<t_pm_sheet_master, t_pm_sheet_detail>> lstSuccess = new List<_Order<t_pm_sheet_master, t_pm_sheet_detail>>();
            try
            {
                foreach (var o in orders)
                {
                    // Same commit loop as CreateDOOrders: the first failure ends the loop, and
                    // only earlier orders remain in lstSuccess.
                    CommitData(o);
                    lstSuccess.Add(o);
                }
            }
            catch (Exception e)
            {
                r.StateCode = StateCode.ExceptionState;
                r.Message = e.Message;
            }
            r.Data = lstSuccess;
            return r;
        }

        /// <summary>
        /// Request header owned by the receiving branch: its sheet number is drawn under
        /// inBranchNo, branch_no and branch_flag are inBranchNo, d_branch_no is the four-character
        /// sending code, db_no is "+", and valid_date is 30 days after today.
        /// </summary>
        private t_pm_sheet_master CreateDYMaster(string outBranchNo, string inBranchNo,string operId)
        {
            t_pm_sheet_master m = new t_pm_sheet_master();
            m.sheet_no = _sheetNoSrv.GetSheetNo("DY", inBranchNo);
            m.trans_no = "DY";
            m.db_no = "+";
            m.branch_no = inBranchNo;
            m.d_branch_no = outBranchNo;
            m.voucher_no = string.Empty;
            m.supcust_no = string.Empty;
            m.approve_flag = ApproveFlag.NotApproved;
            m.oper_date = DateTime.Now;
            m.valid_date = DateTime.Today.AddDays(30);
            m.order_man = operId;
            m.oper_id = operId;
            m.branch_flag = inBranchNo;
            m.order_status = OrderStatus.Not;
            m.memo = "配送制单";
            return m;
        }

        /// <summary>
        /// Same per-item aggregation as CreateDODetails; the only difference is that the price
        /// lookup passes inBranchNo as its last argument where the DO builder passes currBranchNo.
        /// Three barcode lines of qty 1 for an item without a scheme price give real_qty 3 and
        /// sub_amt 0.
        /// </summary>
        private List<t_pm_sheet_detail> CreateDYDetails(List<_Barcode> barcodeDetails, string sheetNo,string outBranchNo,string inBranchNo, string currBranchNo)
        {
            List<t_pm_sheet_detail> result = new List<t_pm_sheet_detail>();
            List<string> itemNos = barcodeDetails.Select(b => b.BaseInfo.item_no).Distinct().ToList();
            List<PriceDTO> plist = _priceSrv.GetSchemePriceList(itemNos,inBranchNo,outBranchNo,inBranchNo);
            var lineNo = 1;
            foreach (var b in barcodeDetails)
            {
                var barcode = b.BaseInfo;
                var d = result.Find(rd => rd.item_no == barcode.item_no);
                if (d == null)
                {
                    d = new t_pm_sheet_detail();
                    d.row_id = lineNo++;
                    d.sheet_no = sheetNo;
                    d.item_no = barcode.item_no;
                    d.real_qty = 0;
                    d.sale_price = b.sale_price;
                    d.tax = b.tax;
                    d.memo = string.Empty;
                    var price = plist.Find(p => p.item_no == barcode.item_no);
                    d.valid_price = price == null ? 0 : price.price;
                    result.Add(d);
                }
                d.real_qty = d.real_qty + barcode.qty;
                d.sub_amt = d.real_qty * d.valid_price;

            }
            return result;
        }
    }
}
