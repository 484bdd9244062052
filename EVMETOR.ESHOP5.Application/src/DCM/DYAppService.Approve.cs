/*
 * Adjusts approval of a sheet with a master record and detail rows. BeforeApprove removes detail
 * rows whose received and sent quantities are both zero, then validates and saves the shortened
 * sheet. If the Open_Auto_Process setting is "1", it runs a stored procedure that converts
 * automatically processed items into their component items, and then it hands over to the base
 * approval. Other overrides name the master columns changed by approving or stopping, copy
 * approval results back into the returned DTO, and turn a detail sort key into an ORDER BY clause.
 */
using EVMETOR.ESHOP5.Application.Core;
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

            // Finds which detail items are marked combine_sta "1" in the item table, so only those
            // trigger the conversion.
            var itemNos = details.Select(e => e.item_no).ToList();
            var combineItemQuery = Repository.t_bd_item_info.Where(i => i.combine_sta == "1" && itemNos.Contains(i.item_no)).Select(i => i.item_no);
            var combineItems = combineItemQuery.ToList();
            if (combineItems != null && combineItems.Count > 0)
            {
                // Matches are joined with commas, for example "A01,B02", into the notice text
                // stored in err.
                var combine = string.Join(",", combineItems.ToArray());
                err = string.Format("商品【{0}】是捆绑商品，将被转换成成分商品做要货!", combine);
                var sqlParamermter = new SqlParameter[]
                {
                    new SqlParameter("@sheet_no",System.Data.SqlDbType.VarChar,20)
                };
                // The sheet number is trimmed to fit the declared VarChar(20) parameter and passed
                // to pr_pm_combitem, which runs for the whole sheet.
                sqlParamermter[0].Value = master.sheet_no.Trim();
                this.Repository.Database.ExecuteSqlCommand("exec dbo.pr_pm_combitem @sheet_no", sqlParamermter);
                return true;
            }
            #endregion

            // Both paths return true, so this step never blocks approval; err carries notice text
            // only when matches exist.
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

            var itemNos = details.Select(e => e.item_no).ToList();
            // Same lookup as the bundle case, but for items marked combine_sta "P".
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
                // Runs pr_pm_autoprocess_combitem once for the whole sheet, not once per matched
                // item.
                this.Repository.Database.ExecuteSqlCommand("exec dbo.pr_pm_autoprocess_combitem @sheet_no", sqlParamermter);
                return true;
            }
            #endregion

            return true;
        }

        protected override void DealApproveReturnMasterDTO(DYMasterDTO mstDTO, t_pm_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            // Copies the approval work date, the approving operator and the new time stamp into
            // the DTO and marks it approved.
            mstDTO.work_date = master.work_date;
            mstDTO.confirm_man = operId;
            mstDTO.confirm_manName = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.isApproved = true;
        }

        protected override List<System.Linq.Expressions.Expression<Func<t_pm_sheet_master, object>>> GetMasterApproveProperties()
        {
            // Gives the base class these three master columns as the properties used when
            // approving.
            return new List<System.Linq.Expressions.Expression<Func<t_pm_sheet_master, object>>>() 
            {
                e=>e.approve_flag,
                e=>e.confirm_man,
                e=>e.work_date,
            };
        }

        protected override bool BeforeApprove(t_pm_sheet_master master, List<t_pm_sheet_detail> details, string operId, string branchNo, ref string err)
        {
            try
            {
                #region #审核时某些明细是实收数量为0，则把这些明细去除

                // A row is dropped only when real_qty and send_qty are both non-null and zero.
                // Real 0 with send 5 is kept, and so is a row with a null real_qty.
                List<t_pm_sheet_detail> tmpDetails = details.Where(x => (x.real_qty == 0 && x.real_qty != null) && (x.send_qty == 0 && x.send_qty != null)).ToList();
                if (tmpDetails != null && tmpDetails.Count > 0)
                {
                    foreach (var item in tmpDetails)
                    {
                        details.Remove(item);
                    }
                    // If every row was dropped, approval fails because the sheet would have no
                    // lines left.
                    if (details.Count <= 0)
                    {
                        err = "明细商品数量为0,请录入!";
                        return false;
                    }

                    // The dropped rows are passed to validation and saving, so the stored sheet
                    // matches the trimmed list before approval goes on.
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
                // The setting defaults to "0" when it is absent, and only the exact value "1"
                // turns on the conversion.
                if (sysSetSrv.GetSystemValByVarId("Open_Auto_Process", "0") == "1")
                {
                    if (!AutoProcessToComponent(master, details, ref err))
                    {
                        return false;
                    }
                }

                // Base approval runs last and gets the trimmed detail list.
                return base.BeforeApprove(master, details, operId, branchNo, ref err);
            }
            catch (Exception ex)
            {
                // Any exception, including one from the stored procedure, becomes the error text
                // and a false result.
                err = ex.Message;
                return false;
            }
        }

        protected override bool AfterApprove(t_pm_sheet_master master, List<t_pm_sheet_detail> details, string operId, string branchNo, ref string err)
        {
 
            // No extra after-approval work beyond the base class.
            return base.AfterApprove(master, details, operId, branchNo, ref err);
        }

        protected override List<System.Linq.Expressions.Expression<Func<t_pm_sheet_master, object>>> GetMasterStopProperties()
        {
            // Stopping a sheet changes only order_status on the master.
            return new List<System.Linq.Expressions.Expression<Func<t_pm_sheet_master, object>>>() 
            {
                e=> e.order_status,
            };
        }

        protected override string CreateDetailDTOOrderBy(string order, bool asc)
        {
            String oderBy = String.Empty;
            String orderField = String.Empty;
            // A null or empty key becomes "row_id", so the check below is always true.
            order = string.IsNullOrEmpty(order) ? "row_id" : order;
            if (!string.IsNullOrEmpty(order))
            {
                switch (order)
                {
                    // "size_group" sorts by row order as well.
                    case "row_id":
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
                        // An unknown key passes through only if it is one identifier or two
                        // identifiers joined by a dot. "detail.qty" passes, while "qty desc" or
                        // "x;y" falls back to detail.row_id.
                        orderField = Regex.IsMatch(order, @"^[A-Za-z_][A-Za-z0-9_]*(\.[A-Za-z_][A-Za-z0-9_]*)?$") ? order : "detail.row_id";
                        break;
                }
            }
            // For example, order "item_no" with asc false gives "order by detail.item_no desc".
            oderBy = string.Format("order by {0} {1}", orderField, asc ? "asc" : "desc");
            return oderBy;
        }
    }
}
