/*
 * Handles item sub-codes on top of BaseInfoAppService: the base mapping plus three steps used when
 * renaming sub-codes. CheckEditBarcode rejects codes already present in t_bd_item_barcode.
 * CheckBusinessForBarCode rejects codes already used in flow, sale-flow, check-sum or approved
 * sheet tables. SaveEditBarcode rewrites the codes with raw SQL. The two checks report through a
 * bool plus a message and turn exceptions into that message, while the save does no checking of
 * its own and lets exceptions propagate.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Linq.Expressions;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Bas.ClothProperty
{
    /// <summary>
    /// Cloth Property
    /// 货品子码**应用服务类
    /// </summary>
    public partial class ItemBarcodeAppService : BaseInfoAppService<ItemBarcodeDTO, ItemBarcodeDetailDTO, t_bd_item_barcode>
    {
        #region implemnet methods
        protected override Expression<Func<ItemBarcodeDTO, object>> CreateDefaultOrderByExpression()
        {
            // Sub-code lists sort by item_barcode by default.
            Expression<Func<ItemBarcodeDTO, object>> expr = t => t.item_barcode;
            return expr;
        }

        protected override t_bd_item_barcode CreateEntity(ItemBarcodeDetailDTO dto, string operId)
        {
            // Maps the four key fields only; modify_date and the name fields are not copied.
            t_bd_item_barcode entity = new t_bd_item_barcode
            {
                color_id = dto.color_id,
                item_barcode = dto.item_barcode,
                item_no = dto.item_no,
                size_id = dto.size_id
            };

            return entity;
        }

        #endregion

        /// <summary>
        /// 修改子码可重复验证
        /// </summary>
        /// <returns></returns>
        public bool CheckEditBarcode(List<string> newBarcode, out string msg)
        {
            bool bResult = true;
            msg = "";

            try
            {
                // Matches codes across all items, not just the item being edited; an empty list
                // matches nothing and passes.
                var qry = this.Repository.t_bd_item_barcode.Where(e => newBarcode.Contains(e.item_barcode)).Select(e => e.item_barcode);

                var oldCodeList = qry.ToList();

                if (oldCodeList != null && oldCodeList.Count > 0)
                {
                    // Example: existing codes X1 and X2 give the message 子码:X1,X2,已经存在！, with a
                    // comma left before the suffix.
                    msg = "子码:";
                    foreach (string barcode in oldCodeList)
                    {
                        msg += barcode + ",";
                    }
                    msg += "已经存在！";

                    bResult = false;
                }
                else
                {
                    bResult = true;
                }
            }
            catch (Exception ex)
            {
                // A query error counts as a failure, and the exception text becomes the message.
                msg = ex.Message;
                bResult = false;
            }
            return bResult;
        }

        /// <summary>
        /// 修改子码业务验证
        /// </summary>
        /// <param name="barcodeList"></param>
        /// <returns></returns>
        public bool CheckBusinessForBarCode(List<string> barcodeList, out string msg)
        {
            string barcodeInSql = "";
            bool bresult = true;
            msg = "";
            StringBuilder sbSql = new StringBuilder();
            try
            {
                List<SqlParameter> parameters = new List<SqlParameter>();
                // Each code gets its own parameter, so two codes yield the list
                // '@barcode0,@barcode1'; null codes are sent as empty strings.
                for (int i = 0; i < barcodeList.Count; i++)
                {
                    string paramName = "@barcode" + i;
                    if (i == 0)
                    {
                        barcodeInSql += paramName;
                    }
                    else
                    {
                        barcodeInSql += "," + paramName;
                    }
                    parameters.Add(new SqlParameter(paramName, barcodeList[i] ?? string.Empty));
                }
                // An empty list still needs one value because IN () is not valid SQL, so a single
                // empty-string parameter keeps the query well formed.
                if (parameters.Count == 0)
                {
                    barcodeInSql = "@barcode0";
                    parameters.Add(new SqlParameter("@barcode0", string.Empty));
                }
                sbSql.Append(" SELECT a.item_barcode FROM ");
                // All five branches reuse the same parameters through the @barcodeList
                // placeholder.
                sbSql.Append(" ( SELECT item_barcode FROM t_im_flow WHERE item_barcode in (@barcodeList)");
                sbSql.Append(" union all");
                sbSql.Append(" SELECT item_barcode FROM t_rm_saleflow WHERE item_barcode  in (@barcodeList)");
                sbSql.Append(" union all");
                sbSql.Append(" SELECT item_barcode FROM t_im_check_sum WHERE item_barcode  in (@barcodeList)");
                sbSql.Append(" union all");
                // Rows from the t_pm sheet tables count only when trans_no is 'PO' and
                // approve_flag is '1'.
                sbSql.Append(" select c.item_barcode FROM t_pm_sheet_master a left join t_pm_sheet_detail b on a.sheet_no=b.sheet_no left join t_im_sheet_barcode_qty c  on b.sheet_no=c.sheet_no and b.item_no=c.item_no where c.item_barcode in (@barcodeList) and a.trans_no='PO' and a.approve_flag='1'");
                sbSql.Append(" union all");
                // The same rule applies to the t_wm sheet tables, with trans_no 'SS'.
                sbSql.Append(" select c.item_barcode FROM t_wm_sheet_master a left join t_wm_sheet_detail b on a.sheet_no=b.sheet_no left join t_im_sheet_barcode_qty c  on b.sheet_no=c.sheet_no and b.item_no=c.item_no where c.item_barcode in (@barcodeList) and a.trans_no='SS' and a.approve_flag='1'");
                sbSql.Append(" ) as a");

                // The placeholder is replaced only by parameter names, and the code values
                // themselves travel as SqlParameter values.
                string sqlText = sbSql.ToString().Replace("@barcodeList", barcodeInSql);
                var qry = this.Repository.Database.SqlQuery<string>(sqlText, parameters.ToArray());
                List<string> barcodeExistsList = qry.ToList();

                // UNION ALL keeps duplicates, so a code used in several places appears once per
                // use in the message.
                if (barcodeExistsList != null && barcodeExistsList.Count > 0)
                {
                    bresult = false;
                    msg = "子码";
                    foreach (string barcode in barcodeExistsList)
                    {
                        msg += barcode + ",";
                    }
                    msg += "已经发生业务，不允许修改";
                }
                else
                {
                    bresult = true;
                }
            }
            catch (Exception ex)
            {
                bresult = false;
                msg = ex.Message;
            }
            return bresult;
        }

        /// <summary>
        /// 保存编辑子码
        /// </summary>
        /// <param name="item_no"></param>
        /// <param name="oldList"></param>
        /// <param name="newList"></param>
        public void SaveEditBarcode(string item_no, List<string> oldList, List<string> newList)
        {
            // oldList and newList are paired by index, so newList needs at least as many entries
            // as oldList or the indexer throws.
            StringBuilder sb = new StringBuilder();
            List<object> parameters = new List<object>();
            for (int i = 0; i < oldList.Count; i++)
            {
                // Every update is limited to item_no, so the same code on another item is left
                // untouched.
                string sql = string.Format("update t_bd_item_barcode set item_barcode=@new{0}  where item_barcode=@old{0} and item_no=@itemNo ", i);
                sb.Append(sql);
                parameters.Add(new SqlParameter("@new" + i, newList[i] ?? string.Empty));
                parameters.Add(new SqlParameter("@old" + i, oldList[i] ?? string.Empty));
            }
            parameters.Add(new SqlParameter("@itemNo", item_no ?? string.Empty));

            string sqlStr = sb.ToString();
            // All updates go out as one command and run in list order. For example, with old
            // ['A','B'] and new ['B','C'], A becomes B, and the next statement then turns both B
            // rows into C.
            this.Repository.Database.ExecuteSqlCommand(sqlStr, parameters.ToArray());
        }

    }
}
