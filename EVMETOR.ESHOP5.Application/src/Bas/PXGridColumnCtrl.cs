/*
 * Builds the price-update grid's columns by appending them to the caller's list, choosing groups
 * by the operator's price rights and sizing the member and wholesale levels from two system
 * settings. Settings are read first, then rights, then each group is tested in turn against All or
 * its own right. The output order is therefore fixed: purchase, retail, member, wholesale, minimum
 * retail, distribution. Every group pairs an original-value column with an editable current-value
 * column, and the purchase, retail, member and wholesale groups also carry a difference column.
 * Nothing is removed, so columns already in cols stay ahead of the new ones.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;

namespace EVMETOR.ESHOP5.Application.Bas
{
    /// <summary>
    /// The override does not call the base implementation, so whatever that does is skipped for
    /// this grid.
    /// </summary>
    public class PXGridColumnCtrl : BaseGridColumnCtrl
    {
        /// <summary>
        /// cols is only appended to, so calling this twice on one list duplicates every column; a
        /// null cols fails at the first Add that is reached.
        /// </summary>
        public override void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            SysSettingService sysSetServ = new SysSettingService();
            // vip_price_num decides how many numbered member-price columns follow, with "5" given
            // as the second argument to the settings lookup; a value that is not an integer makes
            // Convert.ToInt32 throw.
            int vip_price_num = Convert.ToInt32(sysSetServ.GetSystemValByVarId("vip_price_num", "5"));
            // ws_price_num drives the numbered wholesale columns in the same way, with "8" as the
            // second argument. Both settings are read on every call, before any right is checked.
            int ws_price_num = Convert.ToInt32(sysSetServ.GetSystemValByVarId("ws_price_num", "8"));

            OperGrantService operGrantServ = new OperGrantService();
            // Rights are read once, and there is no early return on All, so each group below tests
            // All itself.
            List<PriceGrantType> priceRights = operGrantServ.GetPriceRights(operId);
            //毛利率
            if (priceRights.Contains(PriceGrantType.All) || priceRights.Contains(PriceGrantType.Purchase))
            {
                // avg_rate opens the purchase group and is read-only. It is the only column here
                // with sortable "0", and it needs All or Purchase, so margin never appears without
                // purchase-price rights.
                cols.Add(new t_sys_grid_column_setting { flag = "PXGrid", field = "avg_rate", title = "毛利率", width = 120, align = "right", halign = "center", formatter = "rate", editor = "", sortable = "0", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 2, operId = "" });
                cols.Add(new t_sys_grid_column_setting { flag = "PXGrid", field = "old_price", title = "原进价", width = 120, align = "right", halign = "center", formatter = "price", editor = "", sortable = "1", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 2, operId = "" });
                // price is the editable current purchase price, with editable "1" and the
                // editorAmount editor, while old_price and price_dif have an empty editor and set
                // no editable value.
                cols.Add(new t_sys_grid_column_setting { flag = "PXGrid", field = "price", title = "现进价", editable = "1", width = 120, align = "right", halign = "center", formatter = "price", editor = "editorAmount", sortable = "1", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 2, operId = "" });
                // Each difference column follows its current column. With All and settings of 5
                // and 8, this method appends 41 columns: 4 purchase, 3 retail, 11 member, 19
                // wholesale, 2 minimum retail and 2 distribution.
                cols.Add(new t_sys_grid_column_setting { flag = "PXGrid", field = "price_dif", title = "进价差额", width = 120, align = "right", halign = "center", formatter = "price", editor = "", sortable = "1", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 2, operId = "" });
            }
            //售价类列集合
            if (priceRights.Contains(PriceGrantType.All) || priceRights.Contains(PriceGrantType.Retail))
            {
                // The retail group needs All or Retail. The same test is repeated further down for
                // the minimum retail columns, so those land after the wholesale group instead of
                // here.
                cols.Add(new t_sys_grid_column_setting { flag = "PXGrid", field = "old_sale_price", title = "原售价", width = 120, align = "right", halign = "center", formatter = "price", editor = "", sortable = "1", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 2, operId = "" });
                // sale_price is the only editable column of this group; sale_price_dif sits beside
                // it read-only.
                cols.Add(new t_sys_grid_column_setting { flag = "PXGrid", field = "sale_price", title = "现售价", editable = "1", width = 120, align = "right", halign = "center", formatter = "price", editor = "editorAmount", sortable = "1", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 2, operId = "" });
                cols.Add(new t_sys_grid_column_setting { flag = "PXGrid", field = "sale_price_dif", title = "售价差额", width = 120, align = "right", halign = "center", formatter = "price", editor = "", sortable = "1", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 2, operId = "" });
            }
            //会员价
            if (priceRights.Contains(PriceGrantType.All) || priceRights.Contains(PriceGrantType.VIP))
            {
                // The unnumbered member columns are added whenever All or VIP is held, regardless
                // of vip_price_num.
                cols.Add(new t_sys_grid_column_setting { flag = "PXGrid", field = "old_vip_price", title = "原会员价", width = 120, align = "right", halign = "center", formatter = "price", editor = "", sortable = "1", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 2, operId = "" });
                cols.Add(new t_sys_grid_column_setting { flag = "PXGrid", field = "vip_price", title = "现会员价", editable = "1", width = 120, align = "right", halign = "center", formatter = "price", editor = "editorAmount", sortable = "1", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 2, operId = "" });
                cols.Add(new t_sys_grid_column_setting { flag = "PXGrid", field = "vip_price_dif", title = "会员价差额", width = 120, align = "right", halign = "center", formatter = "price", editor = "", sortable = "1", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 2, operId = "" });
                // Levels 2 to 5 are added cumulatively by >= tests. For example, vip_price_num = 3
                // adds levels 2 and 3, which is four columns with an original and a current column
                // each. A value of 1 or less adds none, and anything above 5 stops at level 5.
                if (vip_price_num >= 2)
                {
                    // Numbered levels get an original column and an editable current column, but
                    // no difference column.
                    cols.Add(new t_sys_grid_column_setting { flag = "PXGrid", field = "old_vip_price2", title = "原会员价2", width = 120, align = "right", halign = "center", formatter = "price", editor = "", sortable = "1", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 2, operId = "" });
                    cols.Add(new t_sys_grid_column_setting { flag = "PXGrid", field = "vip_price2", title = "现会员价2", editable = "1", width = 120, align = "right", halign = "center", formatter = "price", editor = "editorAmount", sortable = "1", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 2, operId = "" });
                }
                // Each level test is nested inside the VIP check, so numbered member columns never
                // appear without member rights, however large vip_price_num is.
                if (vip_price_num >= 3)
                {
                    cols.Add(new t_sys_grid_column_setting { flag = "PXGrid", field = "old_vip_price3", title = "原会员价3", width = 120, align = "right", halign = "center", formatter = "price", editor = "", sortable = "1", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 2, operId = "" });
                    cols.Add(new t_sys_grid_column_setting { flag = "PXGrid", field = "vip_price3", title = "现会员价3", editable = "1", width = 120, align = "right", halign = "center", formatter = "price", editor = "editorAmount", sortable = "1", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 2, operId = "" });
                }
                if (vip_price_num >= 4)
                {
                    cols.Add(new t_sys_grid_column_setting { flag = "PXGrid", field = "old_vip_price4", title = "原会员价4", width = 120, align = "right", halign = "center", formatter = "price", editor = "", sortable = "1", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 2, operId = "" });
                    cols.Add(new t_sys_grid_column_setting { flag = "PXGrid", field = "vip_price4", title = "现会员价4", editable = "1", width = 120, align = "right", halign = "center", formatter = "price", editor = "editorAmount", sortable = "1", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 2, operId = "" });
                }
                // Level 5 is the last member level checked, so a setting of 5 yields all eight
                // numbered member columns.
                if (vip_price_num >= 5)
                {
                    cols.Add(new t_sys_grid_column_setting { flag = "PXGrid", field = "old_vip_price5", title = "原会员价5", width = 120, align = "right", halign = "center", formatter = "price", editor = "", sortable = "1", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 2, operId = "" });
                    cols.Add(new t_sys_grid_column_setting { flag = "PXGrid", field = "vip_price5", title = "现会员价5", editable = "1", width = 120, align = "right", halign = "center", formatter = "price", editor = "editorAmount", sortable = "1", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 2, operId = "" });
                } 
            }
            //批发价
            if (priceRights.Contains(PriceGrantType.All)||priceRights.Contains(PriceGrantType.Base))
            {
                // The wholesale group needs All or Base, and its unnumbered columns appear
                // regardless of ws_price_num.
                cols.Add(new t_sys_grid_column_setting { flag = "PXGrid", field = "old_base_price", title = "原批发价", width = 120, align = "right", halign = "center", formatter = "price", editor = "", sortable = "1", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 2, operId = "" });
                // base_price is the editable current wholesale price, and base_price_dif follows
                // it read-only.
                cols.Add(new t_sys_grid_column_setting { flag = "PXGrid", field = "base_price", title = "现批发价", editable = "1", width = 120, align = "right", halign = "center", formatter = "price", editor = "editorAmount", sortable = "1", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 2, operId = "" });
                cols.Add(new t_sys_grid_column_setting { flag = "PXGrid", field = "base_price_dif", title = "批发价差额", width = 120, align = "right", halign = "center", formatter = "price", editor = "", sortable = "1", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 2, operId = "" });
                // Wholesale levels start at 1 rather than 2, so base_price1 sits beside the
                // unnumbered base_price. For example, ws_price_num = 3 adds levels 1 to 3, which
                // is six columns, while 0 or less adds none.
                if (ws_price_num >= 1)
                {
                    cols.Add(new t_sys_grid_column_setting { flag = "PXGrid", field = "old_base_price1", title = "原批发价1", width = 120, align = "right", halign = "center", formatter = "price", editor = "", sortable = "1", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 2, operId = "" });
                    cols.Add(new t_sys_grid_column_setting { flag = "PXGrid", field = "base_price1", title = "现批发价1", editable = "1", width = 120, align = "right", halign = "center", formatter = "price", editor = "editorAmount", sortable = "1", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 2, operId = "" });
                }
                if (ws_price_num >= 2)
                {
                    cols.Add(new t_sys_grid_column_setting { flag = "PXGrid", field = "old_base_price2", title = "原批发价2", width = 120, align = "right", halign = "center", formatter = "price", editor = "", sortable = "1", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 2, operId = "" });
                    cols.Add(new t_sys_grid_column_setting { flag = "PXGrid", field = "base_price2", title = "现批发价2", editable = "1", width = 120, align = "right", halign = "center", formatter = "price", editor = "editorAmount", sortable = "1", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 2, operId = "" });
                }
                if (ws_price_num >= 3)
                {
                    cols.Add(new t_sys_grid_column_setting { flag = "PXGrid", field = "old_base_price3", title = "原批发价3", width = 120, align = "right", halign = "center", formatter = "price", editor = "", sortable = "1", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 2, operId = "" });
                    cols.Add(new t_sys_grid_column_setting { flag = "PXGrid", field = "base_price3", title = "现批发价3", editable = "1", width = 120, align = "right", halign = "center", formatter = "price", editor = "editorAmount", sortable = "1", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 2, operId = "" });
                }
                if (ws_price_num >= 4)
                {
                    cols.Add(new t_sys_grid_column_setting { flag = "PXGrid", field = "old_base_price4", title = "原批发价4", width = 120, align = "right", halign = "center", formatter = "price", editor = "", sortable = "1", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 2, operId = "" });
                    cols.Add(new t_sys_grid_column_setting { flag = "PXGrid", field = "base_price4", title = "现批发价4", editable = "1", width = 120, align = "right", halign = "center", formatter = "price", editor = "editorAmount", sortable = "1", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 2, operId = "" });
                }
                // With ws_price_num = 5 the chain stops here, giving ten numbered wholesale
                // columns.
                if (ws_price_num >= 5)
                {
                    cols.Add(new t_sys_grid_column_setting { flag = "PXGrid", field = "old_base_price5", title = "原批发价5", width = 120, align = "right", halign = "center", formatter = "price", editor = "", sortable = "1", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 2, operId = "" });
                    cols.Add(new t_sys_grid_column_setting { flag = "PXGrid", field = "base_price5", title = "现批发价5", editable = "1", width = 120, align = "right", halign = "center", formatter = "price", editor = "editorAmount", sortable = "1", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 2, operId = "" });
                }
                if (ws_price_num >= 6)
                {
                    cols.Add(new t_sys_grid_column_setting { flag = "PXGrid", field = "old_base_price6", title = "原批发价6", width = 120, align = "right", halign = "center", formatter = "price", editor = "", sortable = "1", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 2, operId = "" });
                    cols.Add(new t_sys_grid_column_setting { flag = "PXGrid", field = "base_price6", title = "现批发价6", editable = "1", width = 120, align = "right", halign = "center", formatter = "price", editor = "editorAmount", sortable = "1", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 2, operId = "" });
                }
                if (ws_price_num >= 7)
                {
                    cols.Add(new t_sys_grid_column_setting { flag = "PXGrid", field = "old_base_price7", title = "原批发价7", width = 120, align = "right", halign = "center", formatter = "price", editor = "", sortable = "1", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 2, operId = "" });
                    cols.Add(new t_sys_grid_column_setting { flag = "PXGrid", field = "base_price7", title = "现批发价7", editable = "1", width = 120, align = "right", halign = "center", formatter = "price", editor = "editorAmount", sortable = "1", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 2, operId = "" });
                }
                // Level 8 is the highest checked, so ws_price_num above 8 adds nothing beyond what
                // 8 does.
                if (ws_price_num >= 8)
                {
                    cols.Add(new t_sys_grid_column_setting { flag = "PXGrid", field = "old_base_price8", title = "原批发价8", width = 120, align = "right", halign = "center", formatter = "price", editor = "", sortable = "1", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 2, operId = "" });
                    cols.Add(new t_sys_grid_column_setting { flag = "PXGrid", field = "base_price8", title = "现批发价8", editable = "1", width = 120, align = "right", halign = "center", formatter = "price", editor = "editorAmount", sortable = "1", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 2, operId = "" });
                }
            }
            //最低售价
            if (priceRights.Contains(PriceGrantType.All) || priceRights.Contains(PriceGrantType.Retail))
            {
                // The minimum retail columns differ from the rest: isPrint is "0" and orderIndex
                // is 3 rather than 2.
                cols.Add(new t_sys_grid_column_setting { flag = "PXGrid", field = "old_sale_min_price", title = "原最低售价", width = 120, align = "right", halign = "center", formatter = "price", editor = "", sortable = "1", hidden = "0", checkbox = "", isPrint = "0", styler = "", orderIndex = 3, operId = "" });
                // Like the other current-value columns, sale_min_price is editable through
                // editorAmount, and it has no difference column.
                cols.Add(new t_sys_grid_column_setting { flag = "PXGrid", field = "sale_min_price", title = "现最低售价", editable = "1", width = 120, align = "right", halign = "center", formatter = "price", editor = "editorAmount", sortable = "1", hidden = "0", checkbox = "", isPrint = "0", styler = "", orderIndex = 3, operId = "" });
            }
            //配送价
            if (priceRights.Contains(PriceGrantType.All) || priceRights.Contains(PriceGrantType.Scheme))
            {
                // The distribution price columns need All or Scheme and come last, as a plain
                // original/current pair.
                cols.Add(new t_sys_grid_column_setting { flag = "PXGrid", field = "old_scheme_price", title = "原配送价", width = 120, align = "right", halign = "center", formatter = "price", editor = "", sortable = "1", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 2, operId = "" });
                // scheme_price is the last column appended, editable through editorAmount like the
                // other current prices.
                cols.Add(new t_sys_grid_column_setting { flag = "PXGrid", field = "scheme_price", title = "现配送价", editable = "1", width = 120, align = "right", halign = "center", formatter = "price", editor = "editorAmount", sortable = "1", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 2, operId = "" });
            }
        }
    }
}
