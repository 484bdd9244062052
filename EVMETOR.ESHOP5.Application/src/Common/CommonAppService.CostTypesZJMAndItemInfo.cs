/*
 * Serves item-entry lookups for CommonAppService: a search over base codes of type "IN", a scalar
 * call to the database function dbo.f_get_zjm, and a full item record with per-barcode stock for a
 * branch. GetItemInfo runs three raw SQL queries: the item row joined to branch prices and code
 * tables, the names of the S-series code types, and a barcode stock query. The stock query's join
 * filters are built from the operator's rights and the request flags. For operators other than
 * "1001", price and supplier columns are blanked in memory according to GlobalContext.Gvar. The
 * remaining private members are one-argument predicates and converters over suppliers, customers,
 * branches, data rights and promotion types.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.Pur;
using EVMETOR.ESHOP5.Domain.Admin;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.Pur;
using EVMETOR.ESHOP5.Domain.Pur.Contract;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.PublicComponent;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using EVMETOR.ESHOP5.Common;
using System.Linq.Expressions;
namespace EVMETOR.ESHOP5.Application.Common
{
    public partial class CommonAppService : BaseAppService
    {
        #region  公共业务
        /// <summary>
        /// Returns code_id/code_name pairs from t_bd_base_code rows whose type_no is "IN",
        /// optionally narrowed by searchVal. All filters collected in exList are handed to
        /// Repository.Query together.
        /// </summary>
        public virtual List<MItemDTO> MQueryCostTypes(Dictionary<string, dynamic> dicQueryParams, string currentOperId, string currentBranchNo)
        {
            List<Expression<Func<t_bd_base_code, bool>>> exList = new List<Expression<Func<t_bd_base_code, bool>>>();
            // Defaults to 20 and is replaced by the "topNum" parameter; Convert.ToInt32 throws on
            // non-numeric text such as "abc", and nothing here catches it.
            int topNum = 20;
            if (dicQueryParams.ContainsKey("topNum"))
            {
                topNum = System.Convert.ToInt32(dicQueryParams["topNum"]);
            }
            string searchVal = "";
            if (dicQueryParams.ContainsKey("searchVal"))
            {
                // A substring match on either field: searchVal "01" matches code_id "A010" as well
                // as any name containing "01". The value comes from a dynamic dictionary, so a
                // non-string value fails at run time on this assignment.
                searchVal = dicQueryParams["searchVal"];
                exList.Add(p => p.code_id.Contains(searchVal) || p.code_name.Contains(searchVal));
            }
            // Added unconditionally, so even without searchVal only "IN" codes are returned.
            exList.Add(p => p.type_no.Equals("IN"));
            exList.Take(topNum);

            // Each row becomes an MItemDTO with item_no from code_id and item_name from code_name;
            // e => e.code_name is the sort key passed to Repository.Query.
            var result = Repository.Query<t_bd_base_code, string>(exList, e => e.code_name, true).Select(p => new MItemDTO { item_no = p.code_id, item_name = p.code_name }).ToList();
            return result;
        }

        /// <summary>
        /// Runs dbo.f_get_zjm on code over the repository's own connection and returns the result
        /// as text, or an empty string when there is no value.
        /// </summary>
        public string GetZJM(string code)
        {
            object o = null;
            // The code travels as the @code parameter rather than being spliced into the SQL text.
            String sql = "select top 1 dbo.f_get_zjm(@code)";
            SqlParameter[] parameters = new[] {
                new SqlParameter("@code", code)
            };
            var connection = Repository.Database.Connection;
            try
            {
                var command = connection.CreateCommand();
                command.CommandText = sql;
                command.Parameters.AddRange(parameters);
                // A raw ADO.NET command needs an open connection, so it is opened here; the
                // finally block closes it again if an exception left it open.
                connection.Open();
                o = command.ExecuteScalar();
                connection.Close();
            }
            catch (System.Exception ex)
            {
                connection.Close();
                throw ex;
            }
            finally
            {
                if (connection != null && connection.State != ConnectionState.Closed) connection.Close();
            }
            // ExecuteScalar yields null when no row comes back and DBNull.Value when the function
            // returns SQL NULL; both map to "".
            if (object.Equals(o, null) || object.Equals(o, DBNull.Value))
            {
                return "";
            }
            else
            {
                return (o.ToString());
            }
        }

        /// <summary>
        /// 开单选择款号返回信息
        /// </summary>
        /// <param name="args">
        ///         item_no:款号编码
        ///         branch_no:门店编码
        ///         showGrantBranchStock:是否显示授权门店的库存("0":不显示 "1":显示)
        ///         operId:操作员编码
        ///         areaNo:区域编码
        ///         isArea:是否按区域搜索
        /// </param>
        public virtual dynamic GetItemInfo(JObject args)
        {
            // Every failure inside is logged and turned into { code = false, message } instead of
            // being thrown. This includes missing JSON keys, a branch number shorter than four
            // characters, and a PriceRight string too short for the positions read.
            try
            {
                // args["item_no"] is null when the key is absent, so ToObject throws and control
                // reaches the catch below, not the "款号无效" branch.
                string itemNo = args["item_no"].ToObject<string>();
                if (string.IsNullOrWhiteSpace(itemNo))
                    return new { code = false, message = "款号无效！" };

                var branchNo = args["branch_no"].ToObject<string>();
                if (string.IsNullOrWhiteSpace(branchNo))
                    return new { code = false, message = "分店无效！" };

                #region  商品基本信息
                //款号信息

                var gVar = PublicComponent.GlobalContext.Gvar;
                // Looked up by the logged-in operator id from GlobalContext, not from args. Its
                // stock_flag and other_stock_flag decide below whether stock figures are shown; a
                // missing operator gives null and that check is skipped.
                var curoper = Repository.t_sys_operator.Where(x => x.oper_id == gVar.OperId).FirstOrDefault();
                // Prices come from t_pc_branch_price for the first four characters of @branch_no,
                // so "000101" reads the prices of "0001". Code fields are shown as "[code]name"
                // through QUOTENAME, and pro_code1..15 resolve against base codes of type S1–S9,
                // SF, SG, SH, SJ, SM, SN. gross_profit_rate is (sale_price - price) / sale_price
                // rounded to four places: sale 100 and price 60 give 0.4, and a zero sale price
                // gives 0.
                String sqlitem = @"SELECT a.item_no, 
                                a.item_name , 
                                a.item_subno, a.item_rem, a.item_brand, QUOTENAME(a.item_brand) + b.item_brandname AS item_brandname, a.item_subname, a.item_clsno, QUOTENAME(a.item_clsno) + c.item_clsname AS item_clsname
	                , a.item_size, a.main_supcust, QUOTENAME(a.main_supcust) + d.sup_name AS sup_name, isnull(t16.code_name,a.unit_no) as unit_no, d.sale_way
	                , CASE d.sale_way WHEN 'A' THEN '购销' WHEN 'B' THEN '代销' WHEN 'C' THEN  '联营' WHEN 'D' THEN '租赁' WHEN 'E' THEN '自产' WHEN 'F' THEN '扣率代销' ELSE '' END AS sale_way_text
	                , d.discount, a.purchase_spec, CASE bp.sale_price WHEN 0 THEN 0 ELSE ROUND((bp.sale_price - bp.price) / bp.sale_price, 4) END AS gross_profit_rate
	                , a.combine_sta, CASE a.combine_sta WHEN '0' THEN '普通商品' WHEN '1' THEN '捆绑商品' WHEN '2' THEN '制单拆分' WHEN '3' THEN '制单组合' ELSE '' END AS item_type_text
	                , a.year_no, a.code_order, CASE a.code_order WHEN '0' THEN '款号+花色+尺码' WHEN '1' THEN '款号+尺码+花色' WHEN '4' THEN '款号+花色' WHEN '2' THEN '款号+尺码' WHEN '3' THEN '款号' ELSE	'' END AS code_order_text
	                , a.season_no, e.season_name, bp.price AS purchase_price, bp.sale_price, bp.base_price, a.sale_min_price, bp.scheme_price, bp.vip_price, a.tags_price
	                , ISNULL(a.fabric_no, '') AS fabric_no, ISNULL(f.fabric_name, '') AS fabric_name, ISNULL(a.lining_no, '') AS lining_no, ISNULL(g.lining_name, '') AS lining_name, a.price_property, h.price_feature_name
	                , a.item_stock, a.en_dis, a.change_price, a.en_gift, a.vip_acc_flag, a.branch_price,isnull(isnull(bp.promote_flag,a.promote_flag),'1') as promote_flag, a.item_supcust, a.product_area, a.item_englishname, a.purchase_tax, a.sale_tax, a.po_cycle
	                , isnull(bp.sale_flag,'0') sale_flag, CASE isnull(bp.sale_flag,'0') WHEN '0' THEN '正常' WHEN '1' THEN '停售' WHEN '2' THEN '淘汰' WHEN '3' THEN '停购' ELSE '' END AS sale_flag_text
	                , CONVERT(VARCHAR(15), a.newprod_tiem, 23) AS newprod_tiem, a.dpfm_type, CASE a.dpfm_type WHEN '0' THEN '按比例' WHEN '1' THEN '按金额' ELSE '' END AS dpfm_type_text, a.return_rate
	                , a.safe_standard, a.exec_standard, a.item_level, a.model, a.memo, a.vip_acc_num, CONVERT(VARCHAR(15), a.build_date, 23) AS build_date, a.new_oper_id, i.oper_name AS new_oper_name, CONVERT(VARCHAR(15), a.modify_date, 23) AS modify_date, a.modify_oper_id, j.oper_name AS modify_oper_name
	                , bp.vip_price2, bp.vip_price3, bp.vip_price4, bp.vip_price5, bp.base_price1, bp.base_price2, bp.base_price3, bp.base_price4, bp.base_price5, bp.base_price6, bp.base_price7, bp.base_price8
	                , a.pro_code1, a.pro_code2, a.pro_code3, a.pro_code4, a.pro_code5, a.pro_code6, a.pro_code7, a.pro_code8, a.pro_code9, a.pro_code10, a.pro_code11, a.pro_code12, a.pro_code13, a.pro_code14, a.pro_code15
	                , ISNULL(t1.code_name, '') AS pro_name1, ISNULL(t2.code_name, '') AS pro_name2, ISNULL(t3.code_name, '') AS pro_name3, ISNULL(t4.code_name, '') AS pro_name4, ISNULL(t5.code_name, '') AS pro_name5
	                , ISNULL(t6.code_name, '') AS pro_name6, ISNULL(t7.code_name, '') AS pro_name7, ISNULL(t8.code_name, '') AS pro_name8, ISNULL(t9.code_name, '') AS pro_name9, ISNULL(t10.code_name, '') AS pro_name10
	                , ISNULL(t11.code_name, '') AS pro_name11, ISNULL(t12.code_name, '') AS pro_name12, ISNULL(t13.code_name, '') AS pro_name13, ISNULL(t14.code_name, '') AS pro_name14, ISNULL(t15.code_name, '') AS pro_name15
                FROM dbo.t_bd_item_info a
                left join dbo.t_pc_branch_price bp on a.item_no = bp.item_no and bp.branch_no = left(@branch_no,4)
                LEFT JOIN dbo.t_bd_item_brand b ON b.item_brand = a.item_brand
                LEFT JOIN dbo.t_bd_item_cls c ON c.item_clsno = a.item_clsno
                LEFT JOIN dbo.t_bd_supcust_info d ON d.supcust_no = a.main_supcust AND d.supcust_flag = 'S'
                LEFT JOIN dbo.t_bd_season_code e ON e.season_id = a.season_no
                LEFT JOIN dbo.t_bd_fabric_code f ON f.fabric_id = a.fabric_no
                LEFT JOIN dbo.t_bd_lining_code g ON g.lining_id = a.lining_no
                LEFT JOIN dbo.t_bd_price_feature_code h ON h.price_feature_id = a.price_property
                LEFT JOIN dbo.t_sys_operator i on i.oper_id = a.new_oper_id
                LEFT JOIN dbo.t_sys_operator j ON j.oper_id = a.modify_oper_id
                LEFT JOIN dbo.t_bd_base_code t1 ON t1.code_id = a.pro_code1 AND t1.type_No = 'S1'
                LEFT JOIN dbo.t_bd_base_code t2 ON t2.code_id = a.pro_code2 AND t2.type_No = 'S2'
                LEFT JOIN dbo.t_bd_base_code t3 ON t3.code_id = a.pro_code3 AND t3.type_No = 'S3'
                LEFT JOIN dbo.t_bd_base_code t4 ON t4.code_id = a.pro_code4 AND t4.type_No = 'S4'
                LEFT JOIN dbo.t_bd_base_code t5 ON t5.code_id = a.pro_code5 AND t5.type_No = 'S5'
                LEFT JOIN dbo.t_bd_base_code t6 ON t6.code_id = a.pro_code6 AND t6.type_No = 'S6'
                LEFT JOIN dbo.t_bd_base_code t7 ON t7.code_id = a.pro_code7 AND t7.type_No = 'S7'
                LEFT JOIN dbo.t_bd_base_code t8 ON t8.code_id = a.pro_code8 AND t8.type_No = 'S8'
                LEFT JOIN dbo.t_bd_base_code t9 ON t9.code_id = a.pro_code9 AND t9.type_No = 'S9'
                LEFT JOIN dbo.t_bd_base_code t10 ON t10.code_id = a.pro_code10 AND t10.type_No = 'SF'
                LEFT JOIN dbo.t_bd_base_code t11 ON t11.code_id = a.pro_code11 AND t11.type_No = 'SG'
                LEFT JOIN dbo.t_bd_base_code t12 ON t12.code_id = a.pro_code12 AND t12.type_No = 'SH'
                LEFT JOIN dbo.t_bd_base_code t13 ON t13.code_id = a.pro_code13 AND t13.type_No = 'SJ'
                LEFT JOIN dbo.t_bd_base_code t14 ON t14.code_id = a.pro_code14 AND t14.type_No = 'SM'
                LEFT JOIN dbo.t_bd_base_code t15 ON t15.code_id = a.pro_code15 AND t15.type_No = 'SN'
                LEFT JOIN dbo.t_bd_base_code t16 ON t16.code_id = a.unit_no AND t16.type_No = 'DW'
                WHERE a.item_no = @item_no";


                // Both values are bound as parameters. An unknown item_no gives an empty table,
                // which operator "1001" receives as is; for other operators, any Rows[0] write
                // below throws and the catch reports it.
                DataTable iteminfo = this.Repository.Database.SqlQueryForDatatable(sqlitem, CommandType.Text,
                    new SqlParameter("@item_no", itemNo),
                    new SqlParameter("@branch_no", branchNo)
                );

                /* 初始化基本资料库*/
                DataTable dtbasecode = this.Repository.Database.SqlQueryForDatatable("SELECT type_no, [type_name], use_flag from dbo.t_bd_basecode_type WHERE type_no IN('S1','S2','S3','S4','S5','S6','S7','S8','S9','SF','SG','SH','SJ','SM','SN')", CommandType.Text);


                //非管理员
                //根据权限显示供应商
                string stockWhere = "and 1=1";
                // Operator "1001" skips all masking and the stock-visibility check, so stockWhere
                // stays "and 1=1". For anyone else, fields are overwritten only in the fetched
                // DataTable; the database rows are untouched.
                if (!gVar.OperId.Trim().Equals("1001"))
                {

                    if (!gVar.IsSupVisible)
                    {
                        // The masked text replaces the "[code]name" supplier label built in the
                        // SQL.
                        iteminfo.Rows[0]["sup_name"] = "************";
                    }

                    //价格权限
                    if (gVar.PriceRight.Substring(0, 1) == "0")
                    {
                        // PriceRight is read one character per position, and "0" hides: 0 covers
                        // purchase price and gross profit rate, 2 sale and minimum sale price, 3
                        // the base prices, 4 the VIP prices, 5 the scheme price. For "011111" only
                        // purchase price and gross profit rate become 0.00.
                        iteminfo.Rows[0]["purchase_price"] = 0.00;
                        iteminfo.Rows[0]["gross_profit_rate"] = 0.00;
                    }
                    if (gVar.PriceRight.Substring(2, 1) == "0")
                    {
                        iteminfo.Rows[0]["sale_price"] = 0.00;
                        iteminfo.Rows[0]["sale_min_price"] = 0.00;
                    }
                    if (gVar.PriceRight.Substring(3, 1) == "0")
                    {
                        iteminfo.Rows[0]["base_price"] = 0.00;
                        iteminfo.Rows[0]["base_price1"] = 0.00;
                        iteminfo.Rows[0]["base_price2"] = 0.00;
                        iteminfo.Rows[0]["base_price3"] = 0.00;
                        iteminfo.Rows[0]["base_price4"] = 0.00;
                        iteminfo.Rows[0]["base_price5"] = 0.00;
                        iteminfo.Rows[0]["base_price6"] = 0.00;
                        iteminfo.Rows[0]["base_price7"] = 0.00;
                        iteminfo.Rows[0]["base_price8"] = 0.00;
                    }

                    if (gVar.PriceRight.Substring(4, 1) == "0")
                    {
                        iteminfo.Rows[0]["vip_price"] = 0.00;
                        iteminfo.Rows[0]["vip_price2"] = 0.00;
                        iteminfo.Rows[0]["vip_price3"] = 0.00;
                        iteminfo.Rows[0]["vip_price4"] = 0.00;
                        iteminfo.Rows[0]["vip_price5"] = 0.00;
                    }

                    if (gVar.PriceRight.Substring(5, 1) == "0")
                    {
                        iteminfo.Rows[0]["scheme_price"] = 0.00;
                    }

                    if (curoper != null)
                    {
                        // Stock stays visible in two cases: the request's first four characters
                        // equal the login branch and stock_flag is "1", or they differ and
                        // other_stock_flag is "1". Example: login "0001", branch "000101",
                        // stock_flag "0" fails the first test, and fails the second because the
                        // branches match, giving " and 1=0".
                        if (!(gVar.LoginBranchNo == branchNo.Substring(0, 4) && curoper.stock_flag == "1"))
                        {
                            
                            if (!(gVar.LoginBranchNo != branchNo.Substring(0, 4) && curoper.other_stock_flag == "1"))
                            {
                                
                                // This replaces rather than appends. Placed in the stock join's ON
                                // clause, it makes that LEFT JOIN match nothing, so every barcode
                                // is still listed but with stock_qty 0.
                                stockWhere = " and 1=0";
                            }
                        }

                    

                    }
                     
                } 
                #endregion

                #region 尺码库存
                String sqlstock = "";


                    // A six-character branch number gives one output row per matching stock row.
                    // Any other length uses the grouped query, which sums stock_qty per barcode,
                    // color and size across all matching rows. {0} later receives stockWhere
                    // inside the stock join and {1} receives growsql inside the t_bd_branch_info
                    // join; missing color or size names fall back to their ids.
                    if (branchNo.Length == 6)
                    {
                        sqlstock = @"SELECT barcode.item_no,barcode.item_barcode,
				            ISNULL(color.color_name,barcode.color_id) AS color_name,
				            ISNULL(size.size_name,barcode.size_id) AS size_name,
				            isnull(barcodestock.stock_qty,0.00) as stock_qty
                    FROM dbo.t_bd_item_barcode barcode
                    LEFT JOIN dbo.t_im_barcode_stock barcodestock ON barcode.item_no = barcodestock.item_no AND barcode.item_barcode = barcodestock.item_barcode {0}
                    LEFT JOIN dbo.t_bd_color_code color ON barcode.color_id = color.color_id
                    LEFT JOIN dbo.t_bd_size_code size ON barcode.size_id = size.size_id
                    LEFT JOIN dbo.t_bd_branch_info info ON  left(barcodestock.branch_no,4) = info.branch_no  {1}
                    where barcode.item_no = @item_no";
                    }
                    else
                    {
                        sqlstock = @"SELECT barcode.item_no,barcode.item_barcode,
				            ISNULL(color.color_name,barcode.color_id) AS color_name,
				            ISNULL(size.size_name,barcode.size_id) AS size_name,
				            sum(isnull(barcodestock.stock_qty,0.00)) as stock_qty
                    FROM dbo.t_bd_item_barcode barcode
                    LEFT JOIN dbo.t_im_barcode_stock barcodestock ON barcode.item_no = barcodestock.item_no AND barcode.item_barcode = barcodestock.item_barcode  {0}
                    LEFT JOIN dbo.t_bd_color_code color ON barcode.color_id = color.color_id
                    LEFT JOIN dbo.t_bd_size_code size ON barcode.size_id = size.size_id
                    LEFT JOIN dbo.t_bd_branch_info info ON  left(barcodestock.branch_no,4) = info.branch_no  {1}
                    where barcode.item_no = @item_no
                    group by barcode.item_no,barcode.item_barcode,ISNULL(color.color_name,barcode.color_id),ISNULL(size.size_name,barcode.size_id)";
                    }

                    //根据授权关系显示门店库存
                    string showstore = args["showGrantBranchStock"].ToObject<string>();
                    string growsql = "";
                    string areaLike = "";
                    // When granted branches are shown, the branch choice comes from growsql,
                    // applied to stock rows through stockWhere. A missing "showGrantBranchStock" key
                    // throws like item_no.
                    if (showstore == "1")
                    {
                        //operId
                        string operId = gVar.OperId;
                        //区域编码
                        string areaNo = args["areaNo"].ToObject<string>();

                        bool isArea = args["isArea"].ToObject<bool>();

                        // Read from the database configuration; only the exact text "1" turns it
                        // on.
                        bool lookOtherStock = ConfigManager.GetDBConfig<string>("Look_Other_Stock") == "1";

                      // For operator "1001" and for operators whom SuperGrant_flag approves, no
                      // branch filter is appended to stockWhere, so stock from every branch can
                      // join.
                      bool ischeckgrant = _grantSrv.SuperGrant_flag(operId);
                        if (operId != "1001" && !ischeckgrant)
                        {
                            //按区域搜索--在总部
                            if (isArea && !string.IsNullOrEmpty(areaNo.Trim()))
                            {
                                // With Look_Other_Stock set, the area is ignored and branches
                                // under header "0000" count. Otherwise branch_clsno must start
                                // with the trimmed area: areaNo " 02 " gives the pattern "02%".
                                // Branches with trade_type "1" are excluded either way.
                                if (lookOtherStock)
                                    growsql += " and info.branch_header='0000' and trade_type!='1' ";
                                else
                                {
                                    areaLike = areaNo.Trim() + "%";
                                    growsql += " and  info.branch_clsno like @area_like and trade_type!='1' ";
                                }
                            }
                            else if (branchNo == "0000")//总部
                            {
                                // Exactly "0000" is treated as headquarters and sees every branch
                                // whose branch_header is "0000".
                                growsql += " and info.branch_header='0000' and trade_type!='1' ";
                            }
                            else if (lookOtherStock)
                            {
                                growsql += " and info.branch_header='0000' and trade_type!='1' ";
                            }
                            //按当前门店搜索
                            else
                            {
                                // Otherwise the first four characters of info.branch_no are
                                // compared with @branch_no as sent.
                                growsql += " and left(info.branch_no,4)=@branch_no";
                            }
                            // growsql acts twice: inside this EXISTS, which decides which stock
                            // rows join, and through {1} on the outer t_bd_branch_info join.
                            stockWhere += " and exists (select 1 from dbo.t_bd_branch_info info where left(barcodestock.branch_no,4) = info.branch_no " + growsql + ")";

                        }
                    }
                    else if (branchNo.Length == 6)
                    {
                        // A six-character branch number matches stock rows exactly.
                        stockWhere += " and barcodestock.branch_no = @branch_no ";
                    }
                    else
                    {
                        // A shorter number such as "0001" matches every stock row whose branch_no
                        // starts with it, and the grouped query sums those rows.
                        stockWhere += " and left(barcodestock.branch_no,4) = @branch_no";
                    }


                    // @area_like is always supplied, as an empty string when no pattern was built,
                    // so it is bound whichever growsql text was assembled.
                    sqlstock = string.Format(sqlstock, stockWhere, growsql);

                    DataTable itemsize = this.Repository.Database.SqlQueryForDatatable(sqlstock, CommandType.Text,
                        new SqlParameter("@item_no", itemNo),
                        new SqlParameter("@branch_no", branchNo),
                        new SqlParameter("@area_like", areaLike)
                    );



                #endregion 

                //完整信息

                return new { code = true, message = string.Empty, iteminfo = iteminfo, basecode = dtbasecode, itemsize = itemsize };
            }
            catch (Exception exc)
            {
                // Returns the same { code, message } shape as the validation failures at the top,
                // carrying the exception's message.
                Logger.Error(exc);
                return new { code = false, message = exc.Message };
            }
        }
        #endregion

        #region Business method
        /// <summary>
        /// True for any non-null predicate; the predicate itself is not evaluated.
        /// </summary>
        private static bool IsPredicateExist(Expression<Func<t_bd_item_cls, bool>> w)
        {
            return w != null;
        }

        private static bool MSupplyIsSellFlag(t_bd_supcust_info e)
        {
            // string.Equals compares case-sensitively, so only "C" is dropped, and a null sale_way
            // throws.
            return !e.sale_way.Equals("C");//过滤掉联营
        }

        private bool MSupplyIsnotJionAndFrozen(t_bd_supcust_info e)
        {
            // True only when neither CheckIsJointVenture nor CheckIsFrozenBussiness on _supSrv
            // returns true for the supplier.
            return !_supSrv.CheckIsJointVenture(e) && !_supSrv.CheckIsFrozenBussiness(e);
        }

        private static bool ProIsVipExist(CustomerDTO i)
        {
            // Only null and empty are rejected, so a whitespace-only card id counts as present.
            return !string.IsNullOrEmpty(i.vip_card_id);
        }

        private static string ProGetVipCom(CustomerDTO c)
        {
            // Returns the card id unchanged, including null.
            return c.vip_card_id;
        }

        private static bool IsVipExist(CustomerDTO i)
        {
            // Same test as ProIsVipExist.
            return !string.IsNullOrEmpty(i.vip_card_id);
        }

        private static string GetVipCom(CustomerDTO c)
        {
            return c.vip_card_id;
        }

        private void MCorrectName(PromotionTypeDTO e)
        {
            // Overwrites name in place with PromotionRangeConvert's result, so the caller's object
            // itself changes.
            e.name=	PromotionRangeConvert(e.name);
        }

       

        private void CorrectName(PromotionTypeDTO e)
        {
            // Same in-place rewrite as MCorrectName.
            e.name = PromotionRangeConvert(e.name);
        }
        #endregion

        #region Helper

        private static bool IsSecondDataRight(DataRight e)
        {
            // Matches only secondWrite; IsFirstDataRight and IsThirdDataRight test the other two
            // write levels.
            return e.dataRightType == DataRightType.secondWrite;
        }

        private ItemBrandDTO ConvertBrand(t_bd_item_brand b)
        {
            // Delegates to the Convert overload for t_bd_item_brand.
            return Convert(b);
        }

        #endregion

        #region Business method
        

        private static SupplyDTO QueryForShopSup(t_bd_supcust_info s)
        {
            // id is the trimmed supcust_no and name is "[id]sup_name", so "001  " with "Foo" gives
            // "[001]Foo". oper_name, sale_way_name and branch_name stay empty, branch_grant fills
            // branch_no, and discount fills sup_rate; a null supcust_no throws.
            return new SupplyDTO
            {
                id = s.supcust_no.Trim(),
                name = string.Format("[{0}]{1}", s.supcust_no.Trim(), s.sup_name),
                oper_id = s.oper_id,
                oper_name = "",
                sale_way = s.sale_way,
                sale_way_name = "",
                pay_flag = s.pay_flag,
                check_out_flag = s.check_out_flag,
                check_out_date = s.check_out_date,
                check_out_day = s.check_out_day,
                branch_no = s.branch_grant,
                branch_name = "",
                sup_rate = s.discount,
                supcust_clsno = s.supcust_clsno
            };
        }

        private static ItemSupplyDTO MItemSupGet(SupplyDTO s)
        {
            // pid takes the trimmed supcust_clsno, so a null class number throws
            // NullReferenceException.
            ItemSupplyDTO n = new ItemSupplyDTO
            {
                id = s.id,
                name = s.name,
                pid = s.supcust_clsno.Trim()
            };
            return n;
        }

        private static bool IsFirstDataRight(DataRight e)
        {
            // Matches only firstWrite.
            return e.dataRightType == DataRightType.firstWrite;
        }

        private ItemClassDTO ConvertClass(t_bd_item_cls b)
        {
            // Delegates to the Convert overload for t_bd_item_cls.
            return Convert(b);
        }

        private static POItemDTO ToPOItemDTO(JObject i)
        {
            // Json.NET copies the JObject's properties onto a new POItemDTO by name; properties
            // with no matching member are ignored under default settings.
            return i.ToObject<POItemDTO>();
        }

        private static bool IsThirdDataRight(DataRight e)
        {
            // Matches only thirdWrite.
            return e.dataRightType == DataRightType.thirdWrite;
        }

        private static bool IsBeginWith0000(t_bd_branch_info p)
        {
            // Tests only that branch_no has exactly four characters, not its content: "0001"
            // passes and "000101" does not.
            return p.branch_no.Length == 4;
        }

        private static string MGetBranchNo(t_bd_branch_info p)
        {
            return p.branch_no;
        }

        private static bool IsBeginWith0000_1(t_bd_branch_info p)
        {
            // Same length-four test as IsBeginWith0000.
            return p.branch_no.Length == 4 ;
        }

        private bool ProSupplyIsNotJoinAndFrozen(t_bd_supcust_info e)
        {
            // Same two _supSrv checks as MSupplyIsnotJionAndFrozen.
            return !_supSrv.CheckIsJointVenture(e) && !_supSrv.CheckIsFrozenBussiness(e);
        }
        #endregion
    }
}
