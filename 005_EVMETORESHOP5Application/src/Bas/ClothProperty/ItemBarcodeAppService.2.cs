using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Bas.ClothProperty
{
    /// <summary>
    /// 条码表
    /// </summary>
    public class ItemBarcodeAppService : BaseInfoAppService<ItemBarcodeDTO,ItemBarcodeDetailDTO,t_bd_item_barcode>
    {
        public ItemBarcodeAppService()
        {

        }

        protected override IQueryable<ItemBarcodeDTO> CreateBaseEntityDTO(IQueryable<t_bd_item_barcode> entities)
        {
            return from e in entities
                       select new ItemBarcodeDTO
                       {
                           item_barcode = e.item_barcode,
                           item_no = e.item_no,
                           color_id = e.color_id,
                           size_id = e.size_id,
                           modify_date = e.modify_date
                       };
        }

        protected override IQueryable<ItemBarcodeDetailDTO> CreateBaseDetailEntityDTO(IQueryable<t_bd_item_barcode> entities)
        {
            // Inner joins: a barcode whose color_id or size_id has no row in t_bd_color_code or
            // t_bd_size_code is left out of the detail results.
            return from e in entities
                   join c in Repository.t_bd_color_code on e.color_id equals c.color_id
                   join s in Repository.t_bd_size_code on e.size_id equals s.size_id
                   select new ItemBarcodeDetailDTO
                   {
                       color_id = e.color_id,
                       color_name = c.color_name,
                       size_id = e.size_id,
                       size_name = s.size_name,
                       item_no = e.item_no,
                       item_barcode = e.item_barcode,
                       modify_date = e.modify_date,
                    };

        }

        protected override System.Linq.Expressions.Expression<Func<ItemBarcodeDTO, object>> CreateDefaultOrderByExpression()
        {
            return t => t.item_barcode;
        }

        protected override t_bd_item_barcode CreateEntity(ItemBarcodeDetailDTO dto, string operId)
        {
            return new t_bd_item_barcode()
            {
                color_id = dto.color_id,
                item_barcode = dto.item_barcode,
                item_no = dto.item_no,
                size_id = dto.size_id
            };
        }

        protected override t_bd_item_barcode CreateEntityForDelete(ItemBarcodeDTO dto)
        {
            // Only the key is set, because deletion identifies the row by item_barcode alone.
            var entity = new t_bd_item_barcode()
            {
                item_barcode = dto.item_barcode
            };
            return entity;
        }

        /// <summary>
        /// 获取已使用的子码
        /// </summary>
        public IList<string> GetUsedBarcodes(string itemNo)
        {
            var q = from e in this.Repository.t_im_flow
                    where e.item_no == itemNo
                    select e.item_barcode;
            // Each barcode is returned once even if it has many flow rows.
            var q1 = q.Distinct().ToList();
            return q1;
        }

        /// <summary>
        /// 是否启用编辑子码功能
        /// </summary>
        public bool IsEnableEditBarcode()
        {
            var  isAvialableEdit= ConfigManager.GetDBConfig<string>("is_enable_edit_barcode", null);

            // Any other value, including the null default when the setting is missing, disables
            // editing.
            return isAvialableEdit == "1";
        }
        /// <summary>
        /// 子码编辑前验证:如果拟改的子码已经存在，则不允许修改
        /// </summary>
        public bool CheckEditBarcode(List<string> newBarcode, out string msg)
        {
            var result = true;
            msg = "";
            try
            {


                // Contains becomes a SQL IN over the candidate codes. An empty list matches
                // nothing and passes the check.
                var allsql = from e in Repository.t_bd_item_barcode
                             where newBarcode.Contains(e.item_barcode)
                             select e.item_barcode;

                var allBarcodeList = allsql.ToList();
                if (allBarcodeList != null && allBarcodeList.Count > 0)
                {
                    msg = "子码:";
                    foreach (var item in allBarcodeList)
                    {
                        // Each code is followed by a comma. For example, two codes give
                        // "子码:A1,B2,已经存在！".
                        msg += item + ",";
                    }
                    msg += "已经存在！";
                    result = false;
                }
                else
                {
                    result = true;
                }
            }
            catch (Exception ex)
            {
                // A failed query also returns false, with the exception text as the message.
                msg = ex.Message;
                result = false;
            }


            return result;

        }

        /// <summary>
        /// 子码编辑前验证:如果原子码已经发生业务，则不允许修改
        /// </summary>
        public bool CheckBusinessForBarCode(List<string> barcodeList, out string msg)
        {
            string barcodeListStr = "";
            var parameters = new List<SqlParameter>();
            var result = true;
            msg = "";
            StringBuilder strSql = new StringBuilder();
            try
            {
                // Each barcode gets its own parameter, and the same name list is reused in all
                // five IN clauses. For example, two barcodes give "@barcode0,@barcode1".
                for (int i = 0; i < barcodeList.Count; i++)
                {
                    string paramName = "@barcode" + i;
                    if (i == 0)
                    {
                        barcodeListStr += paramName;
                    }
                    else
                    {
                        barcodeListStr += "," + paramName;
                    }
                    parameters.Add(new SqlParameter(paramName, (object)barcodeList[i] ?? ""));
                }
                // An empty list would otherwise produce "in ()", which is invalid SQL. A single
                // empty-string parameter keeps the query valid.
                if (parameters.Count == 0)
                {
                    barcodeListStr = "@barcode0";
                    parameters.Add(new SqlParameter("@barcode0", ""));
                }
                strSql.Append(" SELECT a.item_barcode FROM ");
                strSql.Append(" ( SELECT item_barcode FROM t_im_flow WHERE item_barcode in (" + barcodeListStr + ")");
                strSql.Append(" union all");
                strSql.Append(" SELECT item_barcode FROM t_rm_saleflow WHERE item_barcode  in (" + barcodeListStr + ")");
                strSql.Append(" union all");
                strSql.Append(" SELECT item_barcode FROM t_im_check_sum WHERE item_barcode  in (" + barcodeListStr + ")");
                strSql.Append(" union all");
                // Purchase (PO) and SS sheets count as business only once approve_flag is '1'.
                // Unapproved sheets never block an edit.
                strSql.Append(" select c.item_barcode FROM t_pm_sheet_master a left join t_pm_sheet_detail b on a.sheet_no=b.sheet_no left join t_im_sheet_barcode_qty c  on b.sheet_no=c.sheet_no and b.item_no=c.item_no where c.item_barcode in (" + barcodeListStr + ") and a.trans_no='PO' and a.approve_flag='1'");
                strSql.Append(" union all");
                strSql.Append(" select c.item_barcode FROM t_wm_sheet_master a left join t_wm_sheet_detail b on a.sheet_no=b.sheet_no left join t_im_sheet_barcode_qty c  on b.sheet_no=c.sheet_no and b.item_no=c.item_no where c.item_barcode in (" + barcodeListStr + ") and a.trans_no='SS' and a.approve_flag='1'");
                strSql.Append(" ) as a");
                // The parts are joined with UNION ALL, so a barcode used in several tables or rows
                // is listed several times in msg.
                var result_sql = Repository.Database.SqlQuery<string>(strSql.ToString(),
                     parameters.ToArray());

                var resultList = result_sql.ToList();

                if (resultList != null && resultList.Count > 0)
                {
                    result = false;
                    msg = "子码";
                    foreach (var item in resultList)
                    {
                        msg = msg + item + ",";
                    }
                    msg += "已经发生业务，不允许修改";



                }
                else
                {
                    result = true;
                }
            }
            catch (Exception ex)
            {
                result = false;
                msg = ex.Message;
            }

            return result;
        }


        /// <summary>
        /// 保存编辑子码
        /// </summary>
        /// <param name="item_no">货号</param>
        /// <param name="oldList">原子码</param>
        /// <param name="newList">新子码</param>
        public void SaveEditBarcode(string item_no, List<string> oldList, List<string> newList)
        {
            StringBuilder strSql = new StringBuilder();
            var parameters = new List<SqlParameter>();
            parameters.Add(new SqlParameter("@item_no", (object)item_no ?? ""));
            for (int i = 0; i < oldList.Count; i++)
            {
                
                // Each pair is matched by index, so newList must hold at least oldList.Count
                // entries. Rows are limited to item_no, so the same barcode under another item is
                // not changed.
                string barcodeSql = string.Format("update t_bd_item_barcode set item_barcode=@new{0}  where item_barcode=@old{0} and item_no=@item_no ", i);
                parameters.Add(new SqlParameter("@new" + i, (object)newList[i] ?? ""));
                parameters.Add(new SqlParameter("@old" + i, (object)oldList[i] ?? ""));

                strSql.AppendFormat(barcodeSql);
            }

            var allsql = strSql.ToString();

            // All updates are sent as one batched command.
            Repository.Database.ExecuteSqlCommand(allsql, parameters.ToArray());
        }

        /// <summary>
        /// 编辑保存日志
        /// </summary>
        public void SaveEditBarcodeLog(List<t_sys_operator_log> logList)
        {
            StringBuilder sb = new StringBuilder();
            var parameters = new List<SqlParameter>();
            int index = 0;
            foreach (t_sys_operator_log entity in logList)
            {
                // The insert has no column list, so this order must match the column order of
                // t_sys_operator_log. Null values are sent as empty strings.
                object[] values = new object[] { entity.oper_date, entity.oper_id, entity.computer_name, entity.trans_no, entity.branch_no, entity.description, entity.memo, entity.modify_type, entity.modify_values, entity.table_name };
                string sql = string.Format("insert into t_sys_operator_log values (@p{0}_0,@p{0}_1,@p{0}_2,@p{0}_3,@p{0}_4,@p{0}_5,@p{0}_6,@p{0}_7,@p{0}_8,@p{0}_9) ", index);
                for (int k = 0; k < values.Length; k++)
                {
                    // Names carry the entry index and the value position. For example, the sixth
                    // value of the third entry is @p2_5.
                    parameters.Add(new SqlParameter("@p" + index + "_" + k, values[k] ?? ""));
                }
                index++;

                sb.AppendFormat(sql);
            }
            var allsql = sb.ToString();

            // All inserts go to the database in a single command.
            Repository.Database.ExecuteSqlCommand(allsql, parameters.ToArray());
        }
    }
}
