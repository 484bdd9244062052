namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// 商品库存周转的行查询：与类别周转报表同为 t_da_jxc_month 的月销售、库存与成本，按商品（byBranch 时按门店、商品）汇总。
    /// 月份 @month 与门店 @branch_no 只在 where 给出时用到；周转天数按该月天数计
    /// </summary>
    internal static class RptStockRateSql
    {
        internal static string Build(bool byBranch, string where)
        {
            string key = byBranch ? "a.branch_no," : string.Empty;
            return string.Format(@"select {0}
                t.item_no, t.item_name, t.item_clsno,
                (select top 1 item_clsname from t_bd_item_cls where item_clsno=t.item_clsno) as item_clsname,
                t.pro_code1, t.pro_code2, t.pro_code3, t.pro_code4, t.pro_code5, t.pro_code6,
                t.sale_qty, t.sale_amt, t.in_qty, t.cost_amt,
                c_avg_amt=case when t.init_amt+t.remain_amt=0 then 0 else (t.init_amt+t.remain_amt)/2 end,
                c_sale_avgamt=case when t.sale_amt=0 or t.sale_qty=0 then 0 else t.sale_amt/t.sale_qty end,
                c_zj=case when t.init_amt+t.remain_amt=0 or t.sale_qty=0 or t.cost_amt=0 then 0 else t.cost_amt/((t.init_amt+t.remain_amt)/2) end,
                c_velocity=case when t.init_amt+t.remain_amt<=0 or t.cost_amt=0 then 0 else t.cost_amt/((t.init_amt+t.remain_amt)/2) end,
                c_zj_stock=case when t.init_amt+t.remain_amt<=0 or t.cost_amt=0 then 0 else convert(decimal(16,4),round(t.days/(t.cost_amt/((t.init_amt+t.remain_amt)/2)),1)) end
                from (select {1} a.item_no, b.item_name, b.item_clsno, b.pro_code1, b.pro_code2, b.pro_code3, b.pro_code4, b.pro_code5, b.pro_code6,
                    sum(a.so_qty + a.pos_qty) as sale_qty, sum(a.so_amt + a.pos_amt) as sale_amt, sum(isnull(a.init_amt,0)) as init_amt,
                    sum(a.settle_amt) as remain_amt, sum(a.settle_qty) as in_qty, sum(a.avg_cost_amt) as cost_amt,
                    days=day(dateadd(day,-1,dateadd(month,1,convert(datetime,max(convert(varchar(6),a.oper_date))+'01'))))
                    from t_da_jxc_month a, t_bd_item_info b
                    where b.item_stock='1' and a.item_no = b.item_no {2}
                    group by {1} a.item_no, b.item_name, b.item_clsno, b.pro_code1, b.pro_code2, b.pro_code3, b.pro_code4, b.pro_code5, b.pro_code6) as t",
                byBranch ? "t.branch_no, (select top 1 branch_name from t_bd_branch_info where branch_no=t.branch_no) as branch_name," : string.Empty,
                key, where);
        }
    }
}
