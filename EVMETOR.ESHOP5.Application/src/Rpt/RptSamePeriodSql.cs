namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// 同期对比的行查询：与品牌、类别同期对比报表同为 t_da_jxc_daysum 的前台销售，分本月（@operdate 所在月）、
    /// 去年同月、上月求销售额、数量、毛利及同比、环比；keyColumns 为分组列（门店或商品），innerColumns 为取它们的列，where 以 AND 开头
    /// </summary>
    internal static class RptSamePeriodSql
    {
        private const string MonthStart = "dateAdd(day, -(DATEPART(day, @operdate) - 1), @operdate)";

        internal static string Build(string keyColumns, string innerColumns, string where)
        {
            string rows = string.Format(@"SELECT {0},
                    ISNULL(a.pos_amt,0) - ISNULL(a.pos_ret_amt,0) AS amt,
                    ISNULL(a.pos_qty,0) + ISNULL(a.pos_send_qty,0) - ISNULL(a.pos_ret_qty,0) AS qty,
                    ISNULL(a.pos_amt,0) - ISNULL(a.pos_ret_amt,0) - (ISNULL(a.pos_qty,0) - ISNULL(a.pos_ret_qty,0) + ISNULL(a.pos_send_qty,0)) * ISNULL(a.cost_price,0) AS profitamt,
                    CASE WHEN a.oper_date >= convert(char(10),{1},120) AND a.oper_date < convert(char(10),dateAdd(month,1,{1}),120) THEN 'this'
                         WHEN a.oper_date >= convert(char(10),dateAdd(Year,-1,{1}),120) AND a.oper_date < convert(char(10),dateAdd(Year,-1,dateAdd(month,1,{1})),120) THEN 'same'
                         WHEN a.oper_date >= convert(char(10),dateAdd(month,-1,{1}),120) AND a.oper_date < convert(char(10),{1},120) THEN 'prev' END AS period
                FROM t_da_jxc_daysum a
                left join t_bd_item_info b on a.item_no = b.item_no
                left join t_bd_branch_info d on a.branch_no = d.branch_no
                WHERE 1=1 {2}", innerColumns, MonthStart, where);
            string sums = string.Format(@"SELECT {0},
                    SUM(CASE period WHEN 'this' THEN amt ELSE 0 END) AS thisMonth_amt, SUM(CASE period WHEN 'this' THEN qty ELSE 0 END) AS thisMonth_qty,
                    SUM(CASE period WHEN 'this' THEN profitamt ELSE 0 END) AS thisMonth_profitamt,
                    SUM(CASE period WHEN 'same' THEN amt ELSE 0 END) AS sameMonth_amt, SUM(CASE period WHEN 'same' THEN qty ELSE 0 END) AS sameMonth_qty,
                    SUM(CASE period WHEN 'same' THEN profitamt ELSE 0 END) AS sameMonth_profitamt,
                    SUM(CASE period WHEN 'prev' THEN amt ELSE 0 END) AS prevMonth_amt, SUM(CASE period WHEN 'prev' THEN qty ELSE 0 END) AS prevMonth_qty,
                    SUM(CASE period WHEN 'prev' THEN profitamt ELSE 0 END) AS prevMonth_profitamt
                FROM ({1}) x WHERE period IS NOT NULL GROUP BY {0}", keyColumns, rows);
            return string.Format(@"SELECT t.*,
                    case t.sameMonth_amt when 0 then (case t.thisMonth_amt when 0 then 0 else 1 end) else (t.thisMonth_amt - t.sameMonth_amt) / t.sameMonth_amt end as samemonth_rat,
                    case t.prevMonth_amt when 0 then (case t.thisMonth_amt when 0 then 0 else 1 end) else (t.thisMonth_amt - t.prevMonth_amt) / t.prevMonth_amt end as thismonth_rat,
                    case t.sameMonth_profitamt when 0 then (case t.thisMonth_profitamt when 0 then 0 else 1 end) else (t.thisMonth_profitamt - t.sameMonth_profitamt) / t.sameMonth_profitamt end as samemonth_parat,
                    case t.prevMonth_profitamt when 0 then (case t.thisMonth_profitamt when 0 then 0 else 1 end) else (t.thisMonth_profitamt - t.prevMonth_profitamt) / t.prevMonth_profitamt end as thismonth_parat
                FROM ({0}) t
                WHERE t.thisMonth_qty <> 0 OR t.prevMonth_qty <> 0 OR t.sameMonth_amt <> 0", sums);
        }
    }
}
