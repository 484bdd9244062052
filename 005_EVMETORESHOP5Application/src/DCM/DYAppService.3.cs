using EVMETOR.Common.Extensions;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common.ExtensionMethods;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace EVMETOR.ESHOP5.Application.DCM
{
    public partial class DYAppService : BaseFSBusinessAppService<DYMasterDTO,
        DYDetailDTO,
        DYOrderDTO,
        DYItemDTO,
        BaseBarcodeQtyDTO,
        t_pm_sheet_master,
        t_pm_sheet_detail>
    {
        /// <summary>
        /// 把捆绑商品转为成分商品做要货
        /// </summary>
        /// <param name="master"></param>
        /// <param name="details"></param>
        private bool CombineStaToComponent(t_pm_sheet_master master, List<t_pm_sheet_detail> details, ref string err)
        {
            #region #当是捆绑商品时且有子商品也要被锁定时给出提示

            var itemNos = details.Select(e => e.item_no).ToList();
            // Items whose combine_sta is "1" are the bundled goods; finding none leaves the sheet
            // and err untouched.
            var combineItemQuery = Repository.t_bd_item_info.Where(i => i.combine_sta == "1" && itemNos.Contains(i.item_no)).Select(i => i.item_no);
            var combineItems = combineItemQuery.ToList();
            if (combineItems != null && combineItems.Count > 0)
            {
                var combine = string.Join(",", combineItems.ToArray());
                // err is set even though the method returns true, so callers get a notice and not
                // an error.
                err = string.Format("商品【{0}】是捆绑商品，将被转换成成分商品做要货!", combine);
                var sqlParamermter = new SqlParameter[]
                {
                    new SqlParameter("@sheet_no",System.Data.SqlDbType.VarChar,20)
                };
                sqlParamermter[0].Value = master.sheet_no.Trim();
                // The sheet number is trimmed and sent as VarChar(20) to the stored procedure,
                // which does the split into components.
                this.Repository.Database.ExecuteSqlCommand("exec dbo.pr_pm_combitem @sheet_no", sqlParamermter);
                return true;
            }
            #endregion

            return true;
        }


        /// <summary>
        /// 把自动加工商品转为成分商品做要货
        /// </summary>
        /// <param name="master"></param>
        /// <param name="details"></param>
        private bool AutoProcessToComponent(t_pm_sheet_master master, List<t_pm_sheet_detail> details, ref string err)
        {
            #region #当是自动加工商品时且有子商品也要被锁定时给出提示

            // Items whose combine_sta is "P" are the auto-processed goods; finding none leaves the
            // sheet and err untouched.
            var itemNos = details.Select(e => e.item_no).ToList();
            var combineItemQuery = Repository.t_bd_item_info.Where(i => i.combine_sta == "P" && itemNos.Contains(i.item_no)).Select(i => i.item_no);
            var combineItems = combineItemQuery.ToList();
            if (combineItems != null && combineItems.Count > 0)
            {
                var combine = string.Join(",", combineItems.ToArray());
                err = string.Format("商品【{0}】是自动加工商品，将被转换成成分商品做要货!", combine);
                var sqlParamermter = new SqlParameter[]
                {
                    new SqlParameter("@sheet_no",System.Data.SqlDbType.VarChar,20)
                };
                sqlParamermter[0].Value = master.sheet_no.Trim();
                // The stored procedure rewrites the sheet held in the database by sheet number,
                // not the details list in memory, so the list may no longer match the stored lines
                // afterwards.
                this.Repository.Database.ExecuteSqlCommand("exec dbo.pr_pm_autoprocess_combitem @sheet_no", sqlParamermter);
                return true;
            }
            #endregion

            return true;
        }

        protected override t_pm_sheet_master CreateApproveMaster(DYMasterDTO dto, string operId, string branchNo)
        {
            if (dto == null)
            {
                return null;
            }

            // The fields set here must stay in step with GetMasterApproveProperties, which names
            // approve_flag, confirm_man and work_date as the ones approval writes.
            t_pm_sheet_master returnEntity = new t_pm_sheet_master
            {
                sheet_no = dto.sheet_no,
                branch_no = dto.branch_no,
                d_branch_no = dto.d_branch_no,
                supcust_no = dto.sup_no,
                valid_date = dto.valid_date,
                order_man = dto.order_man,
                time_stamp = dto.time_stamp,
                confirm_man = operId,
                work_date = DateTime.Now,
                approve_flag = ApproveFlag.Approved,//单据审核通过
            };
            return returnEntity;
        }

        protected override void DealApproveReturnMasterDTO(DYMasterDTO mstDTO, t_pm_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            // work_date is copied from the master so the returned DTO shows the same time that was
            // stored, not a second DateTime.Now.
            mstDTO.work_date = master.work_date;
            mstDTO.confirm_man = operId;
            mstDTO.confirm_manName = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.isApproved = true;
        }

        protected override List<System.Linq.Expressions.Expression<Func<t_pm_sheet_master, object>>> GetMasterApproveProperties()
        {
            return new List<System.Linq.Expressions.Expression<Func<t_pm_sheet_master, object>>>() 
            {
                e=>e.approve_flag,
                e=>e.confirm_man,
                e=>e.work_date,
            };
        }

        protected override bool BeforeApprove(t_pm_sheet_master master, List<t_pm_sheet_detail> details, string operId, string branchNo, ref string err)
        {
            // Any exception in the zero-line clean-up, the save or the stored procedure is caught
            // and returned through err as its message, so approval fails with a false result
            // instead of throwing.
            try
            {
                #region #审核时某些明细是实收数量为0，则把这些明细去除

                // A line is dropped only when both real_qty and send_qty are exactly 0; a null in
                // either keeps the line, and so does a zero in only one of them.
                List<t_pm_sheet_detail> tmpDetails = details.Where(x => (x.real_qty == 0 && x.real_qty != null) && (x.send_qty == 0 && x.send_qty != null)).ToList();
                if (tmpDetails != null && tmpDetails.Count > 0)
                {
                    foreach (var item in tmpDetails)
                    {
                        details.Remove(item);
                    }
                    // If every line was zero, approving an empty sheet is refused here, before
                    // anything is saved.
                    if (details.Count <= 0)
                    {
                        err = "明细商品数量为0,请录入!";
                        return false;
                    }

                    // The dropped lines go in as the deleted set, so validation and save delete
                    // them from the stored sheet. This runs before the component conversion so the
                    // stored procedure sees the sheet without them.
                    if (!SheetValidator.ValidateBeforeUpdateSave(master, details, null, null, tmpDetails, ref err))
                    {
                        return false;
                    }

                    if (!SaveUpdate(master, details, null, tmpDetails, null, operId, branchNo, ref err))
                    {
                        return false;
                    }
                }
                #endregion
                // Conversion runs only when the system value Open_Auto_Process is "1"; an unset
                // value reads as "0" and skips it.
                if (sysSetSrv.GetSystemValByVarId("Open_Auto_Process", "0") == "1")
                {
                    // This always returns true, and err may then carry a notice listing the
                    // converted goods rather than a failure.
                    if (!AutoProcessToComponent(master, details, ref err))
                    {
                        return false;
                    }
                }

                return base.BeforeApprove(master, details, operId, branchNo, ref err);
            }
            catch (Exception ex)
            {
                err = ex.Message;
                return false;
            }
        }

        protected override bool AfterApprove(t_pm_sheet_master master, List<t_pm_sheet_detail> details, string operId, string branchNo, ref string err)
        {
 
            return base.AfterApprove(master, details, operId, branchNo, ref err);
        }

        protected override t_pm_sheet_master CreateStopMaster(DYMasterDTO dto, string operId, string branchNo)
        {
            if (dto == null)
            {
                return null;
            }
            // The fields set here must stay in step with GetMasterStopProperties, under which
            // stopping writes order_status alone.
            t_pm_sheet_master mst = new t_pm_sheet_master
            {
                sheet_no = dto.sheet_no,
                branch_no = dto.branch_no,
                supcust_no = dto.sup_no,
                order_man = dto.order_man,
                time_stamp = dto.time_stamp,
                order_status = OrderStatus.Stop,//单据状态-停止
            };
            return mst;
        }

        protected override List<System.Linq.Expressions.Expression<Func<t_pm_sheet_master, object>>> GetMasterStopProperties()
        {
            return new List<System.Linq.Expressions.Expression<Func<t_pm_sheet_master, object>>>() 
            {
                e=> e.order_status,
            };
        }

        protected override void DealStopReturnMasterDTO(DYMasterDTO mstDTO, t_pm_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.isStop = true;
            mstDTO.modify_id = operId;
            mstDTO.modify_name = operName;
            mstDTO.time_stamp = master.time_stamp;
        }

        protected override DYMasterDTO GetMasterDTO(t_pm_sheet_master master)
        {
            return new DYMasterDTO();
        }

        /// <summary>
        /// 获取要货单明细、商品款色型码、库存等信息
        /// </summary>
        /// <param name="dicParams"></param>
        /// <param name="sheetNo"></param>
        /// <param name="branchNo"></param>
        /// <param name="orderBy"></param>
        /// <returns></returns>
        protected override string GetDetailsSqlString(Dictionary<string, object> dicParams, string sheetNo, string branchNo, string orderBy)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(@"
                SELECT detail.flow_id,
		                master.branch_no,
		                master.d_branch_no,
		                detail.item_no,
		                bd.item_name,
		                bd.item_size,
		                bd.item_subno,
		                bd.item_rem,
		                bd.item_supcust,
		                ISNULL(s1.code_name,'') AS pro_code1,ISNULL(s2.code_name,'') AS pro_code2,ISNULL(s3.code_name,'') AS pro_code3,ISNULL(s4.code_name,'') AS pro_code4,ISNULL(s5.code_name,'') AS pro_code5,ISNULL(s6.code_name,'') AS pro_code6,
		                bd.package_ratio,
		                bd.price AS item_price,
		                bd.purchase_spec AS spec,
		                bd.unit_no,
		                isnull(barcodeQty.qty,0.00) AS real_qty,
		                detail.row_id,
		                detail.sheet_no,
		                detail.memo,
		                detail.sale_price,
		                (ISNULL(detail.valid_price,0.00) * ISNULL(barcodeQty.qty,0.00)) AS sub_amt,
		                detail.tax,
		                detail.valid_price AS price,
		                detail.real_qty AS po_real_qty,
		                detail.valid_price AS po_price,
		                (SELECT isnull(SUM(isnull(stock_qty,0)),0) FROM t_im_barcode_stock stock WHERE stock.branch_no LIKE master.branch_no + '%' AND stock.item_barcode = barcode.item_barcode) AS my_stock,
		                (SELECT isnull(SUM(isnull(stock_qty,0)),0) FROM t_im_barcode_stock stock WHERE stock.branch_no LIKE master.d_branch_no + '%' AND stock.item_barcode = barcode.item_barcode) AS other_stock,
		                (SELECT isnull(SUM(isnull(stock_qty,0)),0) FROM t_im_barcode_stock stock WHERE stock.branch_no LIKE master.d_branch_no + '%' AND stock.item_barcode = barcode.item_barcode) AS dyqty,
		                bd.product_area,
		                brand.item_brandname,
		                bd.item_clsno,
		                cls.item_clsname,
		                bd.main_supcust,
		                ISNULL(sup.sup_name,'') AS main_supcustname,
		                barcode.item_barcode,
		                color.color_id,
		                color.color_name,
		                size.size_id,
		                size.size_name,
		                bd.lining_no,
		                isnull(lining.lining_name,'') lining_name,
		                bd.fabric_no,
		                isnull(fabric.fabric_name,'') fabric_name,
		                bd.item_picture,
		                round(detail.sale_price * ISNULL(barcodeQty.qty,0.00),4) AS sale_total,
		                round(ISNULL(detail.valid_price,0.00) * ISNULL(barcodeQty.qty,0.00) * detail.tax / (1+ detail.tax),4) AS tax_amt,
		                round((detail.sale_price * ISNULL(barcodeQty.qty,0.00) - ISNULL(detail.valid_price,0.00) * ISNULL(barcodeQty.qty,0.00)) / (CASE WHEN ISNULL(detail.sale_price * ISNULL(barcodeQty.qty,0.00),0.00) = 0.00 THEN 1 ELSE ISNULL(detail.sale_price * ISNULL(barcodeQty.qty,0.00),0.00) end ),4) AS avg_rate,
                        isnull(size.sort_no,0) as sort_no
                FROM t_pm_sheet_detail detail
                INNER JOIN dbo.t_pm_sheet_master master ON master.sheet_no=detail.sheet_no AND detail.sheet_no=@sheetNo
                LEFT JOIN t_im_sheet_barcode_qty barcodeQty ON detail.sheet_no = barcodeQty.sheet_no AND detail.item_no = barcodeQty.item_no
                LEFT JOIN t_bd_item_barcode barcode ON barcodeQty.item_barcode = barcode.item_barcode
                LEFT JOIN t_bd_color_code color ON barcode.color_id=color.color_id
                LEFT JOIN t_bd_size_code size ON barcode.size_id = size.size_id
                LEFT JOIN t_bd_item_info bd ON detail.item_no = bd.item_no
                LEFT JOIN t_bd_fabric_code fabric ON bd.fabric_no = fabric.fabric_id
                LEFT JOIN t_bd_lining_code lining ON bd.lining_no = lining.lining_id
                LEFT JOIN t_bd_item_cls cls ON bd.item_clsno = cls.item_clsno
                LEFT JOIN t_bd_item_brand brand ON bd.item_brand = brand.item_brand
                LEFT JOIN (SELECT * FROM t_bd_base_code WHERE type_no='S1') S1 ON BD.pro_code1 = S1.code_id
                LEFT JOIN (SELECT * FROM t_bd_base_code WHERE type_no='S2') S2 ON BD.pro_code2 = S2.code_id
                LEFT JOIN (SELECT * FROM t_bd_base_code WHERE type_no='S3') S3 ON BD.pro_code3 = S3.code_id
                LEFT JOIN (SELECT * FROM t_bd_base_code WHERE type_no='S4') S4 ON BD.pro_code4 = S4.code_id
                LEFT JOIN (SELECT * FROM t_bd_base_code WHERE type_no='S5') S5 ON BD.pro_code5 = S5.code_id
                LEFT JOIN (SELECT * FROM t_bd_base_code WHERE type_no='S6') S6 ON BD.pro_code6 = S6.code_id
                LEFT JOIN (SELECT * FROM t_bd_supcust_info WHERE supcust_flag ='S') sup ON bd.main_supcust = sup.supcust_no
                LEFT JOIN (SELECT ISNULL(d_branch_no,'') AS d_branch_no, item_no,sum(pDetail.real_qty - ISNULL(pDetail.order_qty,0.00)) AS dyqty 
			                FROM t_pm_sheet_detail pDetail 
			                LEFT JOIN t_pm_sheet_master pMaster ON pDetail.sheet_no = pMaster.sheet_no
			                WHERE pMaster.approve_flag = '1' AND pMaster.valid_date >= GETDATE() AND pDetail.real_qty > ISNULL(pDetail.order_qty,0.00)
			                AND ISNULL((SELECT sys_var_value FROM dbo.t_sys_system WHERE sys_var_id='DYqty'),'')='1' 
			                GROUP BY ISNULL(d_branch_no,''),pDetail.item_no
			                ) QueryDY ON master.d_branch_no = QueryDY.d_branch_no AND detail.item_no = QueryDY.item_no

			");
            // orderBy is appended as raw SQL, so it has to be text built by
            // CreateDetailDTOOrderBy.
            if (!string.IsNullOrEmpty(orderBy))
            {
                sb.Append(orderBy);
            }
            return sb.ToString();
        }

        protected override string CreateDetailDTOOrderBy(string order, bool asc)
        {
            String oderBy = String.Empty;
            String orderField = String.Empty;
            // An empty sort name falls back to row_id. The later IsNullOrEmpty check therefore
            // always passes.
            order = string.IsNullOrEmpty(order) ? "row_id" : order;
            if (!string.IsNullOrEmpty(order))
            {
                switch (order)
                {
                    case "row_id":
                    // size_group has no column of its own and sorts by detail.row_id.
                    case "size_group":
                        orderField = "detail.row_id";
                        break;
                    case "flow_id":
                        orderField = "detail.flow_id";
                        break;
                    case "sheet_no":
                        orderField = "detail.sheet_no";
                        break;
                    case "item_no":
                        orderField = "detail.item_no";
                        break;
                    case "item_barcode":
                        orderField = "barcode.item_barcode";
                        break;
                    case "item_clsname":
                        orderField = "cls.item_clsname";
                        break;
                    case "item_brandname":
                        orderField = "brand.item_brandname";
                        break;
                    case "color_id":
                        orderField = "barcode.color_id";
                        break;
                    case "size_id":
                        orderField = "barcode.size_id";
                        break;
                    default:
                        // Any other name is used only if it is a bare identifier or alias.column.
                        // For example, "bd.item_name" passes, while "item_name desc" or anything
                        // with spaces or quotes becomes detail.row_id, so only a column name is
                        // spliced into the SQL.
                        orderField = Regex.IsMatch(order, @"^[A-Za-z_][A-Za-z0-9_]*(\.[A-Za-z_][A-Za-z0-9_]*)?$") ? order : "detail.row_id";
                        break;
                }
            }
            oderBy = string.Format("order by {0} {1}", orderField, asc ? "asc" : "desc");
            return oderBy;
        }
    }
}
