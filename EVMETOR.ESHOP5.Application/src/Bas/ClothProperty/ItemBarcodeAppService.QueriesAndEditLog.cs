/*
 * Maps barcode rows to the list and detail DTOs used by the shared base service, and adds queries
 * and a batch log insert. The detail projection joins the color and size tables, so
 * LoadItemBarcodes returns only barcodes whose color and size codes exist, sorted by color and
 * then size. GetUsedBarcodes reads distinct barcodes from the flow table. IsEnableEditBarcode
 * reads a database setting, and SaveEditBarcodeLog writes every log entry in one SQL command.
 */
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
    public partial class ItemBarcodeAppService : BaseInfoAppService<ItemBarcodeDTO,ItemBarcodeDetailDTO,t_bd_item_barcode>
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
            // Inner joins drop any barcode whose color_id or size_id has no matching code row.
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

        /// <summary>
        /// Only item_barcode is copied from the DTO, and the other entity fields keep their
        /// defaults.
        /// </summary>
        protected override t_bd_item_barcode CreateEntityForDelete(ItemBarcodeDTO dto)
        {
            var entity = new t_bd_item_barcode()
            {
                item_barcode = dto.item_barcode
            };
            return entity;
        }

        /// <summary>
        /// 款号的全部子码(含颜色、尺码名称)，按颜色、尺码排序；isApp 为移动端调用，取同一列表
        /// </summary>
        public List<ItemBarcodeDetailDTO> LoadItemBarcodes(string itemNo, bool isApp)
        {
            // The item-number filter is applied before the joins, and the ordering is part of the
            // query that runs before ToList.
            return CreateBaseDetailEntityDTO(Repository.t_bd_item_barcode.Where(e => e.item_no == itemNo))
                .OrderBy(e => e.color_id).ThenBy(e => e.size_id).ToList();
        }

        /// <summary>
        /// 获取已使用的子码
        /// </summary>
        public IList<string> GetUsedBarcodes(string itemNo)
        {
            var q = from e in this.Repository.t_im_flow
                    where e.item_no == itemNo
                    select e.item_barcode;
            // Distinct gives one entry per barcode even when that barcode appears in several flow
            // rows.
            var q1 = q.Distinct().ToList();
            return q1;
        }

        /// <summary>
        /// 是否启用编辑子码功能
        /// </summary>
        public bool IsEnableEditBarcode()
        {
            var  isAvialableEdit= ConfigManager.GetDBConfig<string>("is_enable_edit_barcode", null);

            // Only the exact string "1" enables editing, so a missing setting (default null) gives
            // false.
            return isAvialableEdit == "1";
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
                // The INSERT lists no columns, so this array must follow the table's column order.
                object[] values = new object[] { entity.oper_date, entity.oper_id, entity.computer_name, entity.trans_no, entity.branch_no, entity.description, entity.memo, entity.modify_type, entity.modify_values, entity.table_name };
                // Parameter names carry the entry index so they stay unique across the batch. For
                // example, the third entry (index 2) uses @p2_0 to @p2_9.
                string sql = string.Format("insert into t_sys_operator_log values (@p{0}_0,@p{0}_1,@p{0}_2,@p{0}_3,@p{0}_4,@p{0}_5,@p{0}_6,@p{0}_7,@p{0}_8,@p{0}_9) ", index);
                for (int k = 0; k < values.Length; k++)
                {
                    // Null fields are sent as empty strings.
                    parameters.Add(new SqlParameter("@p" + index + "_" + k, values[k] ?? ""));
                }
                index++;

                // Each statement ends with a space, so the appended statements stay separated in
                // the combined text.
                sb.AppendFormat(sql);
            }
            var allsql = sb.ToString();

            // All the inserts are sent to the database as a single command together with the
            // collected parameters.
            Repository.Database.ExecuteSqlCommand(allsql, parameters.ToArray());
        }
    }
}
