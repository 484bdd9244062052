/*
 * Maps check-record sheets of type "YP" between DTOs and the t_im_checkrecord_master/detail
 * entities for the generic sheet base service, and builds the SQL text that lists one sheet's
 * detail rows. New masters get a fresh sheet number and an unapproved state, while updates reuse
 * the DTO's sheet number and reset approval. CreateDetailDTOOrderBy turns a UI column key into an
 * ORDER BY clause that uses the table aliases of the query from GetDetailsSqlString, which appends
 * it. The query text carries a @sheetNo parameter that the caller must bind. Branch stock lookups
 * are passed through to the branch service.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Stm.Contract;
using EVMETOR.ESHOP5.Domain.Stm.Implement;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Common;
using System.Linq.Expressions;
using System.Data.SqlClient;
using System.Data;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Pur.Implement;
using EVMETOR.ESHOP5.Domain.Pur.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Bas.Implement;
using EVMETOR.ESHOP5.Domain.Bas.Contract;

namespace EVMETOR.ESHOP5.Application.Stm
{
    public partial class YPAppService : BaseSheetAppService<YPMasterDTO, YPDetailDTO, YPOrderDTO, t_im_checkrecord_master, t_im_checkrecord_detail>
    {
        private EvmetorRepository _rep = new EvmetorRepository();

        /// <summary>
        /// 获取校验服务实例。
        /// </summary>
        /// <value>IYPValidator类型的校验服务实例。</value>
        protected virtual IYPValidator Validator { get { return (IYPValidator)base.SheetValidator; } }

        protected override t_im_checkrecord_master CreateNewMaster(YPMasterDTO dto, string operId, string branchNo)
        {
            // A null DTO yields a null master instead of an exception, so the caller receives
            // null.
            if (dto == null)
                return null;

            var master = new t_im_checkrecord_master();
            master.branch_no = dto.branch_no;
            master.check_id = dto.check_id;
            master.memo = dto.memo;
            // The operation date is the local server time at the moment the master is built, not a
            // value taken from the DTO.
            master.oper_date = DateTime.Now;
            master.oper_id = operId;
            master.time_stamp = dto.time_stamp;

            // The sheet number is drawn for the "YP" prefix and the operating branch passed in,
            // not dto.branch_no, and branch_flag records that same operating branch.
            master.sheet_no = _sheetNoSrv.GetSheetNo("YP", branchNo);
            master.branch_flag = branchNo;
            // A new sheet starts unapproved with num2 set to zero.
            master.approve_flag = ApproveFlag.NotApproved;
            master.trans_no = "YP";
            master.num2 = 0;



            return master;
        }

        protected override t_im_checkrecord_master CreateUpdateMaster(YPMasterDTO dto, string operId, string branchNo)
        {
            // Only the DTO fields and the approval flag are set here, so oper_id, oper_date,
            // branch_flag and trans_no are not assigned. The sheet_no is taken from the DTO so the
            // existing sheet is identified.
            var master = new t_im_checkrecord_master();
            master.sheet_no = dto.sheet_no;
            master.branch_no = dto.branch_no;
            master.memo = dto.memo;
            master.check_id = dto.check_id;

            master.time_stamp = dto.time_stamp;
            // Saving an edit puts the sheet back to the unapproved state.
            master.approve_flag = ApproveFlag.NotApproved;

            return master;
        }

        protected override t_im_checkrecord_detail CreateDetail(string sheetNo, YPDetailDTO dto)
        {
            // The sheetNo argument, not any value in the DTO, ties the row to the master being
            // saved. Quantities c_qty, f_qty and m_qty and the row and flow ids are copied as
            // given.
            var jhxzDetail = new t_im_checkrecord_detail();
            jhxzDetail.item_no = dto.item_no;
            jhxzDetail.c_qty = dto.c_qty;
            jhxzDetail.f_qty = dto.f_qty;
            jhxzDetail.m_qty = dto.m_qty;

            jhxzDetail.row_id = dto.row_id;
            jhxzDetail.flow_id = dto.flow_id;
            jhxzDetail.sheet_no = sheetNo;


            return jhxzDetail;
        }


        /// <summary>
        /// 处理提交到用户界面之前的主单信息。
        /// </summary>
        /// <param name="mstDTO">原有的主单。</param>
        /// <param name="master">完成处理的主单。</param>
        /// <param name="operId">当前正在操作的操作员编号。</param>
        /// <param name="operName">当前正在操作的操作员名称</param>
        /// <param name="branchNo">当前正在操作的营业机构。</param>
        protected override void DealApproveReturnMasterDTO(YPMasterDTO mstDTO, t_im_checkrecord_master master, string operId, string operName, string branchNo, string branchName)
        {
        }


        protected override YPMasterDTO GetMasterDTO(t_im_checkrecord_master master)
        {
            var dto = new YPMasterDTO();

            return dto;
        }

        /// <summary>
        /// Maps a column key to a column qualified with the aliases used in GetDetailsSqlString.
        /// For example, "item_barcode" with asc false gives "order by barcode.item_barcode desc",
        /// and a null or empty key with asc true gives "order by detail.row_id asc". The key
        /// "size_group" sorts by row_id.
        /// </summary>
        protected string CreateDetailDTOOrderBy(string order, bool asc)
        {
            string orderBy = string.Empty;
            string orderName = string.Empty;


            // From here on the key is never empty, so the check below always passes.
            order = string.IsNullOrEmpty(order) ? "row_id" : order;
            if (!string.IsNullOrEmpty(order))
            {
                switch (order)
                {
                    case "row_id":
                    case "size_group":
                        orderName = "detail.row_id";
                        break;
                    case "flow_id":
                        orderName = "detail.flow_id";
                        break;
                    case "sheet_no":
                        orderName = "detail.sheet_no";
                        break;
                    case "item_no":
                        orderName = "detail.item_no";
                        break;
                    case "item_barcode":
                        orderName = "barcode.item_barcode";
                        break;
                    case "item_clsname":
                        orderName = "cls.item_clsname";
                        break;
                    case "item_brandname":
                        orderName = "brand.item_brandname";
                        break;
                    case "color_id":
                        orderName = "barcode.color_id";
                        break;
                    case "size_id":
                        orderName = "barcode.size_id";
                        break;
                    default:
                        // An unlisted key is kept only if it is one identifier or alias.column,
                        // such as "bd.item_name". Anything else, such as "item name" with a space,
                        // falls back to detail.row_id, so arbitrary text is not placed in the
                        // clause.
                        orderName = Regex.IsMatch(order, @"^[A-Za-z_][A-Za-z0-9_]*(\.[A-Za-z_][A-Za-z0-9_]*)?$") ? order : "detail.row_id";
                        break;
                }
            }

            orderBy = string.Format("order by {0} {1}", orderName, asc ? "asc" : "desc");
            return orderBy;
        }

        public string GetDetailsSqlString(Dictionary<string, object> dicParams, string sheetNo, string branchNo, string orderBy)
        {
            var builder = new StringBuilder();
            // c_qty, f_qty and m_qty come from the barcode quantity rows, with 0 when none exist.
            // cf_diversity is qty minus qty2 and m_diversity is qty2 minus qty3; with 10, 8 and 7
            // they are 2 and 1. The six base-code joins filtered by S1 to S6 turn pro_code1 to
            // pro_code6 into names, giving an empty string when no code matches.
            builder.Append(@"
                SELECT detail.flow_id,
		                detail.row_id,
		                RTRIM(detail.item_no) AS item_no,
		                bd.item_name,
		                bd.item_size,
		                bd.item_subno,
		                bd.item_rem,
		                ISNULL(s1.code_name,'') AS pro_code1,ISNULL(s2.code_name,'') AS pro_code2,ISNULL(s3.code_name,'') AS pro_code3,ISNULL(s4.code_name,'') AS pro_code4,ISNULL(s5.code_name,'') AS pro_code5,ISNULL(s6.code_name,'') AS pro_code6,
		                bd.unit_no,
		                detail.sheet_no,
		                ISNULL(barcodeQty.qty,0.00) AS c_qty,
		                ISNULL(barcodeQty.qty2,0.00) AS f_qty,
		                ISNULL(barcodeQty.qty3,0.00) AS m_qty,
		                bd.stock_type,
		
		                barcodeQty.item_barcode,
		                barcode.color_id,
                        color.color_name,
                        barcode.size_id,
                        size.size_name,
                        bd.lining_no,
                        lining.lining_name,
                        bd.fabric_no,
                        fabric.fabric_name,
                        bd.item_picture,
                        (ISNULL(barcodeQty.qty,0.00) - ISNULL(barcodeQty.qty2,0.00)) AS cf_diversity,
                        (ISNULL(barcodeQty.qty2,0.00) - ISNULL(barcodeQty.qty3,0.00)) AS m_diversity
                FROM t_im_checkrecord_detail detail
                inner JOIN t_im_checkrecord_master master ON detail.sheet_no = master.sheet_no AND detail.sheet_no = @sheetNo
                LEFT JOIN t_im_sheet_barcode_qty barcodeQty ON detail.sheet_no = barcodeQty.sheet_no AND detail.item_no = barcodeQty.item_no
                LEFT JOIN t_bd_item_barcode barcode ON barcodeQty.item_barcode = barcode.item_barcode
                LEFT JOIN t_bd_color_code color ON barcode.color_id=color.color_id
                LEFT JOIN t_bd_size_code size ON barcode.size_id = size.size_id
                LEFT JOIN t_bd_item_info bd ON detail.item_no = bd.item_no
                LEFT JOIN t_bd_fabric_code fabric ON bd.fabric_no = fabric.fabric_id
                LEFT JOIN t_bd_lining_code lining ON bd.lining_no = lining.lining_id
                LEFT JOIN (SELECT * FROM t_bd_base_code WHERE type_no='S1') S1 ON BD.pro_code1 = S1.code_id
                LEFT JOIN (SELECT * FROM t_bd_base_code WHERE type_no='S2') S2 ON BD.pro_code2 = S2.code_id
                LEFT JOIN (SELECT * FROM t_bd_base_code WHERE type_no='S3') S3 ON BD.pro_code3 = S3.code_id
                LEFT JOIN (SELECT * FROM t_bd_base_code WHERE type_no='S4') S4 ON BD.pro_code4 = S4.code_id
                LEFT JOIN (SELECT * FROM t_bd_base_code WHERE type_no='S5') S5 ON BD.pro_code5 = S5.code_id
                LEFT JOIN (SELECT * FROM t_bd_base_code WHERE type_no='S6') S6 ON BD.pro_code6 = S6.code_id

			");

            // The clause is added right after the joins. An empty orderBy leaves the row order up
            // to the database.
            if (!string.IsNullOrEmpty(orderBy))
            {
                builder.Append(orderBy);
            }

            return builder.ToString();
        }

        #region 获取可用的库存数

        /// <summary>
        /// 获得指定商品的指定营业机构的当前库存
        /// </summary>
        /// <param name="itemNo"></param>
        /// <param name="branchNo"></param>
        /// <returns></returns>
        public decimal? getBranchStockQty(string itemNo, string branchNo)
        {
            // The nullable result from the branch service is returned unchanged.
            return _branchSrv.GetBranchStock(itemNo, branchNo);
        }
        #endregion

    }
}
