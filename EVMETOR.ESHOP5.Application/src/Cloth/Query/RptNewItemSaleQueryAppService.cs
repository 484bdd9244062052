/*
 * Builds the SQL, summary clause, sort column and parameters for a report of recently added items,
 * with one row per item barcode. Each row shows net till sales, net approved SO/RI sheet quantity
 * and amount, and stock. GetSqlString reads the enabled new-product feature setting and takes the
 * day count after its '/'. GetNewSaleItem then picks one of three query templates by the setting's
 * sys_var_id. GetParams supplies the @item_no, @item_clsno, @item_brand and @branchNo prefix
 * patterns that those templates reference.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.Cloth.Feature;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Cloth.Query
{
    /// <summary>
    /// Each override returns one piece of the report: query text, sum clause, sort column or
    /// parameters. The templates use only the four parameter names added in GetParams, so renaming
    /// one side means renaming the other.
    /// </summary>
    public class RptNewItemSaleQueryAppService : BaseReportAppService<RptNewItemSaleQueryDTO>
    {
        //新商品销售状况表
        private static string GetNewSaleItem(t_sys_system sysSetting, string strDay)
        {
            // A strDay that is not a whole number, such as "abc" or "", parses to 0 and gives a
            // zero-day window.
            int days;
            int.TryParse(strDay, out days);
            // Writing the parsed integer back means only digits are spliced into the SQL by
            // string.Format and by the concatenation in the third template.
            strDay = days.ToString();
            StringBuilder sb = new StringBuilder();
            // First rule: an item counts as new when its build_date is at most strDay days before
            // today. A NULL build_date is replaced by 1900-01-01 and so falls outside any ordinary
            // window. Rows are item/barcode pairs from joining t_bd_item_info with
            // t_bd_item_barcode, with barcode, colour and size set to '' when NULL. Class, colour
            // and size show their looked-up names when a row exists, otherwise their codes.
            if (sysSetting.sys_var_id == EFeature.NewProductFeatureFirst.ToString())
            {
                // pos_qty adds sale_qnty for sell_way 'A' and 'C' and subtracts it for 'B'; any
                // other way gives NULL, which SUM skips. pos_amt counts only 'A' minus 'B', so 'C'
                // rows add quantity but no money. wm_qty and wm_amt count approved ('1') SO sheets
                // as positive and RI sheets as negative. The amount is qty × valid_price × num1,
                // for example 3 × 10 × 2 = 60. Each sum is wrapped in isnull(...,0), so an item
                // with no matching rows shows 0.
                sb.Append(string.Format(@"select item_no,item_name,item_subno,item_brand,item_brandCode,item_clsno,item_barcode,color_code,size_code,pos_qty,pos_amt,wm_qty,wm_amt,stock_qty,item_picture from (
                                    SELECT info.item_no,   
	                                    info.item_name as item_name,info.item_picture,
	                                    info.item_subno, item_brand AS item_brandNo, item_clsno AS item_clsnoNO,
						                info.item_brand as item_brandCode,
	                                    (select item_brandname from t_bd_item_brand where t_bd_item_brand.item_brand =  info.item_brand) as item_brand,
	                                    isnull((select top 1 item_clsname from t_bd_item_cls where item_clsno = info.item_clsno) , info.item_clsno) as item_clsno,
	                                    info.item_barcode as item_barcode,
	                                    isnull( (select top 1 color_name from t_bd_color_code where  color_id = info.color_code ),info.color_code) as color_code,
	                                    isnull( (select top 1 size_name from t_bd_size_code WHERE size_id = info.size_code ) ,info.size_code ) as size_code,
	                                    isnull( ( select sum(case pos.sell_way when 'A' then pos.sale_qnty 
	                                    when 'C' then pos.sale_qnty 
	                                    when 'B' then  -pos.sale_qnty   end)
	                                    from t_rm_saleflow pos
	                                    where pos.item_no = info.item_no and
	                                    pos.item_barcode = info.item_barcode and
	                                    pos.branch_no like @branchNo
	                                    ),0) as pos_qty,
	                                    isnull( ( select sum( case pos.sell_way when 'A' then pos.sale_money 
	                                    when 'B' then  -pos.sale_money  else 0 end)
	                                    from t_rm_saleflow pos
	                                    where pos.item_no = info.item_no and
	                                    pos.item_barcode = info.item_barcode and
	                                    pos.branch_no like @branchNo
	                                    ),0) as pos_amt,
	                                    isnull(( select sum(case c.trans_no when 'SO' then e.qty 
	                                    when 'RI' then -1 * e.qty else 0 end )			
	                                    from t_wm_sheet_detail b,t_wm_sheet_master c ,t_im_sheet_barcode_qty e  
	                                    where ( b.sheet_no = c.sheet_no and b.item_no = e.item_no ) 
	                                    and ( b.sheet_no = e.sheet_no ) 
	                                    and c.approve_flag='1' 
	                                    and ( c.trans_no = 'SO' or c.trans_no = 'RI' )
	                                    and b.item_no = info.item_no and e.item_barcode = info.item_barcode
	                                    and c.branch_no like @branchNo
	                                    ) ,0) as wm_qty,
	                                    isnull(( select sum(case c.trans_no when 'SO' then e.qty * b.valid_price * b.num1 
	                                    when 'RI' then -1*e.qty * b.valid_price * b.num1 else 0 end )			
	                                    from t_wm_sheet_detail b,t_wm_sheet_master c ,t_im_sheet_barcode_qty e  
	                                    where ( b.sheet_no = c.sheet_no and b.item_no = e.item_no ) 
	                                    and ( b.sheet_no = e.sheet_no ) 
	                                    and c.approve_flag='1' 
	                                    and ( c.trans_no = 'SO' or c.trans_no = 'RI' )
	                                    and b.item_no = info.item_no and e.item_barcode = info.item_barcode
	                                    and c.branch_no like @branchNo
	                                    ) ,0) as wm_amt,
	                                    isnull( ( select sum( stock_qty ) from t_im_barcode_stock stock
	                                    where stock.item_no = info.item_no and stock.item_barcode = info.item_barcode
	                                    and stock.branch_no like @branchNo
	                                     ) ,0) as stock_qty
                                    FROM ( select a.item_no,a.item_brand,a.item_name,a.item_subno,a.item_subname,a.item_clsno,
	                                    a.main_supcust,a.build_date,a.item_picture,
			                            item_barcode = isnull(b.item_barcode,''),
			                            color_code= isnull(b.color_id,''),
			                            size_code  = isnull(b.size_id,'')
			                            from t_bd_item_info a  , t_bd_item_barcode b
			                            where a.item_no = b.item_no  
			                            and  DATEDIFF( day, IsNull(a.build_date,'1900-01-01'), GetDate() ) <= {0}
                                                    and  ( a.item_clsno like @item_clsno) 
                                                    and ( a.item_no like  @item_no) 
                                                    and ( a.item_brand like @item_brand)
			                             ) as info ) as itemInfo  
                                     WHERE 1=1 
                            ", strDay));
            }
            else if (sysSetting.sys_var_id == EFeature.NewProductFeatureSecond.ToString())
            {
                // Second rule: the new date is the work_date of the earliest approved 'PI' sheet
                // containing the item, found by top 1 ordered ascending. Items never on such a
                // sheet get NULL, become 1900-01-01 and drop out. The day test sits outside the
                // inner derived table because work_date only exists once that table is computed.
                sb.Append(string.Format(@"select item_no,item_name,item_subno,item_brand,item_brandCode,item_clsno,item_barcode,color_code,size_code,pos_qty,pos_amt,wm_qty,wm_amt,stock_qty,item_picture from (
                                SELECT info.item_no, item_brand AS item_brandNo, item_clsno AS item_clsnoNO,  
                                 info.item_name as item_name,
                                 info.item_subno,info.item_picture,
                                 info.item_brand as item_brandCode,
                                 (select item_brandname from t_bd_item_brand where t_bd_item_brand.item_brand =  info.item_brand) as item_brand,
                                 isnull((select top 1 item_clsname from t_bd_item_cls where item_clsno = info.item_clsno) , info.item_clsno) as item_clsno,
                                 info.item_barcode as item_barcode,
                                 isnull( (select top 1 color_name from t_bd_color_code where color_id = info.color_code ),info.color_code) as color_code,
	                             isnull( (select top 1 size_name from t_bd_size_code WHERE size_id = info.size_code ) ,info.size_code ) as size_code,
                                 isnull( ( select sum(case pos.sell_way when 'A' then pos.sale_qnty 
                                 when 'C' then pos.sale_qnty 
                                 when 'B' then  -pos.sale_qnty   end)
                                 from t_rm_saleflow pos
                                 where pos.item_no = info.item_no and
                                 pos.item_barcode = info.item_barcode and
                                 pos.branch_no like @branchNo
                                 ),0) as pos_qty,
                                 isnull( ( select sum(case pos.sell_way when 'A' then pos.sale_money 
                                 when 'B' then  -pos.sale_money  else 0 end)
                                 from t_rm_saleflow  pos
                                 where pos.item_no = info.item_no and
                                 pos.item_barcode = info.item_barcode and
                                 pos.branch_no like @branchNo
                                 ),0) as pos_amt,
                                 isnull(( select sum(case c.trans_no when 'SO' then e.qty 
                                 when 'RI' then -1 * e.qty else 0 end )			
                                 from t_wm_sheet_detail b,t_wm_sheet_master c ,t_im_sheet_barcode_qty e  
                                 where ( b.sheet_no = c.sheet_no and b.item_no = e.item_no ) 
                                 and ( b.sheet_no = e.sheet_no ) 
                                 and c.approve_flag='1' 
                                 and ( c.trans_no = 'SO' or c.trans_no = 'RI' )
                                 and b.item_no = info.item_no and e.item_barcode = info.item_barcode
                                 and c.branch_no like @branchNo
                                 ) ,0) as wm_qty,
                                 isnull(( select sum(case c.trans_no when 'SO' then e.qty * b.valid_price * b.num1 
                                 when 'RI' then -1*e.qty * b.valid_price * b.num1 else 0 end )			
                                 from t_wm_sheet_detail b,t_wm_sheet_master c ,t_im_sheet_barcode_qty e  
                                 where ( b.sheet_no = c.sheet_no and b.item_no = e.item_no ) 
                                 and ( b.sheet_no = e.sheet_no ) 
                                 and c.approve_flag='1' 
                                 and ( c.trans_no = 'SO' or c.trans_no = 'RI' )
                                 and b.item_no = info.item_no and e.item_barcode = info.item_barcode
                                 and c.branch_no like @branchNo
                                 ) ,0) as wm_amt,
                                 isnull( ( select sum( stock_qty ) from t_im_barcode_stock stock
                                 where stock.item_no = info.item_no and stock.item_barcode = info.item_barcode
                                 and stock.branch_no like @branchNo
                                 ) ,0) as stock_qty
                                FROM ( select a.item_no,a.item_brand,a.item_name,a.item_subno,a.item_subname,a.item_clsno,
                                a.main_supcust,a.build_date,a.item_picture,
                                item_barcode = isnull(b.item_barcode,''),
                                color_code = isnull(b.color_id,''),
                                size_code  = isnull(b.size_id,''),
                                (select top 1 m.work_date from t_pm_sheet_master m,t_pm_sheet_detail d where m.sheet_no = d.sheet_no and
                                m.trans_no = 'PI' and 
                                m.approve_flag = '1' and
                                a.item_no = d.item_no   order by m.work_date asc)  work_date
                                from t_bd_item_info a  , t_bd_item_barcode b
                                where a.item_no = b.item_no 
                                 and ( a.item_clsno like @item_clsno) and 
                                 ( a.item_no like @item_no) and
                                 ( a.item_brand like @item_brand) 						
                                 ) as info  where DATEDIFF( day, IsNull(info.work_date,'1900-01-01'), GetDate() ) <= {0}) as itemInfo  
                           WHERE 1=1 ", strDay));
            }
            else if (sysSetting.sys_var_id == EFeature.NewProductFeatureThird.ToString())
            {
                // Third rule: the new date is a.newprod_tiem. DISTINCT removes repeated rows, and
                // select * also returns the item_brandNo and item_clsnoNO code columns. Unlike the
                // first two templates, this one is built from plain literals, and the day count is
                // concatenated rather than formatted in.
                sb.Append("select * from ( SELECT distinct info.item_no,   \r\n                            info.item_name as item_name,info.item_picture,\r\n                            info.item_subno, item_brand AS item_brandNo, item_clsno AS item_clsnoNO,\r\n                            info.item_brand as item_brandCode,\r\n                             (select item_brandname from t_bd_item_brand where t_bd_item_brand.item_brand =  info.item_brand) as item_brand,\r\n\t\t\t                isnull((select top 1 item_clsname from t_bd_item_cls where item_clsno = info.item_clsno) , info.item_clsno) as item_clsno,\r\n                            info.item_barcode as item_barcode,\r\n\t\t\t                isnull( (select top 1 color_name from t_bd_color_code where  color_id = info.color_code ),info.color_code) as color_code,\r\n\t                        isnull( (select top 1 size_name from t_bd_size_code WHERE size_id = info.size_code ) ,info.size_code ) as size_code,\r\n\t\t\t                isnull( ( select sum(case pos.sell_way when 'A' then pos.sale_qnty \r\n\t\t\t\t\t        when 'C' then pos.sale_qnty \r\n\t\t\t\t\t        when 'B' then  -pos.sale_qnty   end)\r\n\t\t\t\t            from t_rm_saleflow pos\r\n\t\t\t\t            where pos.item_no = info.item_no and\r\n\t\t\t\t\t\t    pos.item_barcode = info.item_barcode and\r\n\t\t\t\t\t\t    pos.branch_no like @branchNo\r\n\t\t\t                ),0) as pos_qty,\r\n\t\t\t                isnull( ( select sum( case pos.sell_way when 'A' then pos.sale_money \r\n\t\t\t\t\t        when 'B' then  -pos.sale_money  else 0 end)\r\n\t\t\t\t            from t_rm_saleflow pos\r\n\t\t\t\t            where pos.item_no = info.item_no and\r\n\t\t\t\t\t\t    pos.item_barcode = info.item_barcode and\r\n\t\t\t\t\t\t    pos.branch_no like @branchNo\r\n\t\t\t                ),0) as pos_amt,\r\n\t\t\t                isnull(( select sum(case c.trans_no when 'SO' then e.qty \r\n\t\t\t\t\t\t    when 'RI' then -1 * e.qty else 0 end )\t\t\t\r\n\t\t\t\t            from t_wm_sheet_detail b,t_wm_sheet_master c ,t_im_sheet_barcode_qty e  \r\n\t\t\t\t            where ( b.sheet_no = c.sheet_no and b.item_no = e.item_no ) \r\n\t\t\t\t\t\t    and ( b.sheet_no = e.sheet_no ) \r\n\t\t\t\t\t\t    and c.approve_flag='1' \r\n\t\t\t\t\t\t    and ( c.trans_no = 'SO' or c.trans_no = 'RI' )\r\n\t\t\t\t\t\t    and b.item_no = info.item_no and e.item_barcode = info.item_barcode\r\n\t\t\t                ) ,0) as wm_qty,\r\n\t\t\t                isnull(( select sum(case c.trans_no when 'SO' then e.qty * b.valid_price * b.num1 \r\n\t\t\t\t\t\t\twhen 'RI' then -1*e.qty * b.valid_price * b.num1 else 0 end )\t\t\t\r\n\t\t\t\t            from t_wm_sheet_detail b,t_wm_sheet_master c ,t_im_sheet_barcode_qty e  \r\n\t\t\t\t            where ( b.sheet_no = c.sheet_no and b.item_no = e.item_no ) \r\n\t\t\t\t\t\t    and ( b.sheet_no = e.sheet_no ) \r\n\t\t\t\t\t\t    and c.approve_flag='1' \r\n\t\t\t\t\t\t    and ( c.trans_no = 'SO' or c.trans_no = 'RI' )\r\n\t\t\t\t\t\t    and b.item_no = info.item_no and e.item_barcode = info.item_barcode\r\n\t\t\t                ) ,0) as wm_amt,\r\n\t\t\t                isnull( ( select sum( stock_qty ) from t_im_barcode_stock stock\r\n\t\t\t\t\t\t    where stock.item_no = info.item_no and stock.item_barcode = info.item_barcode\r\n\t\t\t                and stock.branch_no like @branchNo\r\n\t\t\t\t\t\t     ) ,0) as stock_qty\r\n                            FROM ( select a.item_no,a.item_brand,a.newprod_tiem,a.item_name,a.item_subno,a.item_subname,a.item_clsno,\r\n\t\t\t\t\t\t    a.main_supcust,a.build_date,a.item_picture,\r\n\t\t\t\t\t\t    item_barcode = isnull(b.item_barcode,''),\r\n\t\t\t\t\t\t    color_code = isnull(b.color_id,''),\r\n\t\t\t\t\t\t    size_code  = isnull(b.size_id,'')\r\n                            from t_bd_item_info a  , t_bd_item_barcode b\r\n \t\t\t\t\t\t    where a.item_no = b.item_no  and ");
                // The lower bound is today minus the day count, so only items whose newprod_tiem
                // falls within that many days up to today pass this test.
                sb.Append(" convert(char(10), a.newprod_tiem,121) between convert(char(10), DATEADD(day,-" + strDay + ",getdate()),121) AND convert(char(10),DATEADD(day,0,getdate()),121)  ");
                // Both sides are converted with style 121 and cut to 10 characters (yyyy-mm-dd),
                // so string comparison follows date order and ignores time of day. For example,
                // with strDay 30, items dated from 30 days ago through today pass. Rows with a
                // NULL or empty newprod_tiem are excluded. Class and brand filters match the raw
                // codes item_clsnoNO and item_brandNo, not the looked-up names that replace
                // item_clsno and item_brand.
                sb.Append(") as info   WHERE ( info.item_no like @item_no) and  IsNull(info.newprod_tiem,'')<>'' and convert(char(10),info.newprod_tiem,121) <= convert(char(10),DATEADD(day,0,getdate()),121)) as iteminfo where  ( iteminfo.item_clsnoNo like @item_clsno	) and ( iteminfo.item_brandNo like @item_brand)  \r\n\t\t\t    ");
            }
            // A sys_var_id that matches none of the three features leaves the builder empty, so an
            // empty string is returned.
            return sb.ToString();
        }

        /// <summary>
        /// 按启用的新品规则(经营特性设置，值为“1/天数”)取 SQL
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // If no feature setting is found, the result is null and the method returns empty
            // query text instead of throwing.
            t_sys_system setting = new SysSystemAppService().GetFeatureNewSet();
            // sys_var_value holds a flag and a day count separated by '/', so "1/30" yields "30".
            // With no '/', IndexOf returns -1, the start index becomes 0 and the whole value is
            // used as the day count.
            return setting == null ? "" : GetNewSaleItem(setting, setting.sys_var_value.Substring(setting.sys_var_value.IndexOf('/') + 1));
        }

        protected override string GetSumSqlString()
        {
            // Only the four sales and sheet columns are totalled, keeping their own names as
            // aliases; stock_qty gets no total.
            return " SUM(pos_qty) AS pos_qty,SUM(pos_amt) AS pos_amt,SUM(wm_qty) AS wm_qty,SUM(wm_amt) AS wm_amt ";
        }

        protected override string GetDefaultSort()
        {
            // item_no is output by every template, so it is always a valid sort column here.
            return "item_no";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            // All four parameters are always added, so every placeholder in each template is bound
            // even when a filter is left blank.
            List<SqlParameter> parms = new List<SqlParameter>();
            // One local is reused for every filter and reset to "" before each, so a value from an
            // earlier filter cannot carry into the next. A missing key, a JSON null or a
            // whitespace-only value all count as absent.
            string item_no = "";
            // ToObject<string>() on a JSON null returns null, which is treated as an absent value.
            if (conditions.ContainsKey("item_no")
                  && !string.IsNullOrEmpty(conditions["item_no"]?.ToObject<string>()?.Trim()))
            {
                item_no = conditions["item_no"].ToObject<string>().Trim();
            }
            // Appending '%' makes a prefix match: " A01 " becomes "A01%", which matches A01 and
            // A012. A blank filter becomes "%", which matches any non-NULL code.
            parms.Add(new SqlParameter("@item_no", item_no + "%"));

            item_no = "";
            if (conditions.ContainsKey("item_clsno")
                  && !string.IsNullOrEmpty(conditions["item_clsno"]?.ToObject<string>()?.Trim()))
            {
                item_no = conditions["item_clsno"].ToObject<string>().Trim();
            }
            parms.Add(new SqlParameter("@item_clsno", item_no + "%"));

            item_no = "";
            if (conditions.ContainsKey("item_brand")
                  && !string.IsNullOrEmpty(conditions["item_brand"]?.ToObject<string>()?.Trim()))
            {
                item_no = conditions["item_brand"].ToObject<string>().Trim();
            }
            parms.Add(new SqlParameter("@item_brand", item_no + "%"));

            item_no = "";
            // A branch filter is applied only when QueryType trims to exactly "1" and branch_no is
            // non-blank. Any other QueryType leaves the pattern as "%", covering all branches even
            // if branch_no is supplied.
            if (conditions.ContainsKey("QueryType") && !string.IsNullOrEmpty(conditions["QueryType"]?.ToObject<string>()?.Trim()) && conditions["QueryType"].ToObject<string>().Trim() == "1")
            {
                if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"]?.ToObject<string>()?.Trim()))
                {
                    item_no = conditions["branch_no"].ToObject<string>().Trim();
                }
            }
            // The same @branchNo pattern is used by every branch_no LIKE test in the chosen
            // template, covering till sales, sheet figures and stock alike.
            parms.Add(new SqlParameter("@branchNo", item_no + "%"));

            // The list is always returned in the same order, item number, class, brand and branch,
            // but SqlParameter binds by name, so this order does not matter to the query.
            return parms;
        }

    }
}
