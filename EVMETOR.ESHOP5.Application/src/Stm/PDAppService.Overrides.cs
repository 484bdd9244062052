/*
 * Supplies the stock-count sheet logic on top of BaseSheetAppService, with t_im_check_init as the
 * sheet header and t_im_check_sum as its rows. Overrides of the base hooks do several jobs: they
 * build new and approved headers and rows, list which columns an update or an approval writes, and
 * turn sort keys into expressions. Another hook removes rows counted as zero and saves the sheet
 * before approval goes on. Other methods read rows by sheet number, build a total row for grid
 * footers, map item query results to item or row DTOs and recompute quantity and amount fields
 * after a scan or file import. DealExportItemNoData writes one sheet's barcodes and stock
 * quantities to an .xls file under ExportFiles and returns its relative path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Web;
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.Stm.Contract;
using EVMETOR.ESHOP5.Domain.Stm.Implement;
using EVMETOR.ESHOP5.PublicComponent;
using EVMETOR.ESHOP5.Entity;
using System.Data.Entity;
using System.Data.SqlClient;
using System.IO;
using System.Data;
using System.Security.AccessControl;

namespace EVMETOR.ESHOP5.Application.Stm
{
    public partial class PDAppService : BaseSheetAppService<PDMasterDTO, PDDetailDTO, PDOrderDTO, t_im_check_init, t_im_check_sum>
    {

        /// <summary>
        /// Returns false with a message in error when the trimmed sheet number is empty or the
        /// sheet has no rows. Otherwise it writes the file, sets filePath and returns true; for
        /// sheet PD01 the path looks like ExportFiles/差异处理单PD01_ItemNo_yyyy-MM-dd_HHmmss.xls. The
        /// row query runs before the empty-number check, and the exported real_qty column carries
        /// each row's stock_qty.
        /// </summary>
        public bool DealExportItemNoData(string sheetNo, ref string filePath, ref string error)
        {
            // Starts with no columns; the Merge below takes both its schema and its rows from the
            // DTO table.
            var excelTb = new DataTable();
            //差异商品的条码与盘点数量
            var dt = Repository.t_im_check_sum.Where(x => x.sheet_no == sheetNo)
                        .Select(x => new { item_barcode = x.item_barcode, stockQty = x.stock_qty }).ToList();
            //导出单据编号
            if (string.IsNullOrEmpty(sheetNo.Trim()))
            {
                error = "导出单据编号获取失败！";
                return false;
            }
            if (dt.Count == 0)
            {
                error = "没有查询到任何数据！";
                return false;
            }

            // Each row becomes an ExportItemBarcodeDTO with the barcode and the stock quantity as
            // real_qty, and ToDataTable turns that list into the table merged here.
            excelTb.Merge(dt.Select(x => new ExportItemBarcodeDTO
            {
                item_barcode = x.item_barcode,
                real_qty = x.stockQty
            }).ToDataTable());


            string fileName = "差异处理单";
            if (!string.IsNullOrEmpty(sheetNo.Trim()))
            {
                fileName += sheetNo.Trim() + "_";
            }
            // The timestamp to the second keeps repeated exports of the same sheet from sharing a
            // file name unless two run within the same second.
            fileName += "ItemNo_" + DateTime.Now.ToString("yyyy-MM-dd_HHmmss") + ".xls";

            //构造导出路径
            var root = HttpContext.Current.Server.MapPath("~/ExportFiles");
            // The folder is created only on first use. The added rule gives IIS_IUSRS Modify
            // rights, and with ContainerInherit plus InheritOnly it applies to subfolders rather
            // than to the folder itself.
            if (!Directory.Exists(root))
            {
                DirectoryInfo dinfo = Directory.CreateDirectory(root);
                DirectorySecurity dsecurity = new DirectorySecurity();
                dsecurity.AddAccessRule(new FileSystemAccessRule("IIS_IUSRS", FileSystemRights.Modify, InheritanceFlags.ContainerInherit, PropagationFlags.InheritOnly, AccessControlType.Allow));
                dinfo.SetAccessControl(dsecurity);
            }
            var strExplortTempPath = root;
            // strFilePath is the physical path used for writing, while filePath is the
            // web-relative path handed back to the caller; both end in the same file name.
            var strFilePath = strExplortTempPath + "\\" + fileName;
            filePath = "ExportFiles/" + fileName;

            //获取自定义单据编号中的列名
            ResetTableColName(excelTb);

            // Exceptions from writing the file reach the caller; only the two checks above report
            // through error.
            ExcelHelper.GenerateExcel(excelTb, strFilePath);
            return true;
        }

        #region Abstract function

        /// <summary>
        /// Returns null for a null dto. Otherwise the new header gets the current time and operator
        /// and starts unapproved. Its sheet number comes from _sheetNoSrv with the PD prefix and
        /// the caller's branch. branch_no comes from the DTO, while branch_flag records branchNo.
        /// </summary>
        protected override t_im_check_init CreateNewMaster(PDMasterDTO dto, string operId, string branchNo)
        {
            if (dto == null)
            {
                return null;
            }
            var master = new t_im_check_init();
            //仓位
            master.branch_no = dto.branch_no;
            //备注
            master.memo = dto.memo;
            //操作日期
            master.oper_date = DateTime.Now;
            //操作员
            master.oper_id = operId;
            master.time_stamp = dto.time_stamp;
            master.sheet_no = _sheetNoSrv.GetSheetNo("PD", branchNo);
            master.branch_flag = branchNo;
            master.approve_flag = ApproveFlag.NotApproved;
            master.trans_no = "PD";
            return master;
        }

        /// <summary>
        /// Copies only identity, memo and status fields onto the new row and ties it to sheetNo; no
        /// quantity or amount fields of the DTO are copied here.
        /// </summary>
        protected override t_im_check_sum CreateDetail(string sheetNo, PDDetailDTO dto)
        {
            var detail = new t_im_check_sum();
            //商品编号           

            detail.item_no = dto.item_no;
            detail.flow_id = dto.flow_id;
            detail.row_id = dto.row_id;
            detail.memo = dto.memo;
            detail.sheet_no = sheetNo;
            detail.process_status = dto.process_status;
            detail.memo1 = dto.memo1;
            return detail;
        }

        /// <summary>
        /// Lists memo, process_status and memo1 as the columns written when existing rows are
        /// updated; quantities are not among them.
        /// </summary>
        protected override System.Collections.Generic.List<System.Linq.Expressions.Expression<Func<t_im_check_sum, object>>> GetDetailUpdateProperties()
        {
            return new List<System.Linq.Expressions.Expression<Func<t_im_check_sum, object>>>()
            {
               e=>e.memo,
                e=>e.process_status,
                e=>e.memo1
            };
        }

        /// <summary>
        /// Passes straight through to the base implementation with the same arguments.
        /// </summary>
        protected bool AfterNewSave(t_im_check_init master,
            System.Collections.Generic.List<t_im_check_sum> details,
            string operId, string branchNo, ref string err)
        {
            return base.AfterNewSave(master, details, operId, branchNo, ref err);
        }

        /// <summary>
        /// Also delegates unchanged to the base class, forwarding the added, deleted and updated
        /// row lists as given.
        /// </summary>
        protected bool AfterUpdateSave(t_im_check_init master, List<t_im_check_sum> details,
            List<t_im_check_sum> addedDetails, List<t_im_check_sum> deletedDetails, List<t_im_check_sum> updatedDetails,
            string operId, string branchNo, ref string err)
        {
            return base.AfterUpdateSave(master, details, addedDetails, deletedDetails, updatedDetails, operId, branchNo, ref err);
        }

        /// <summary>
        /// Looks up which of the sheet's items have combine_sta "1" and, if any do, runs
        /// pr_pm_combitem for the sheet inside a transaction. With items A and B marked, err
        /// becomes 商品[A,B]是捆绑商品… and the method still returns true when the procedure succeeds, so
        /// true can come with a non-empty err. With no marked items it returns true and leaves err
        /// as it was.
        /// </summary>
        bool CombineStaToComponent(t_im_check_init master, List<t_im_check_sum> details, ref string err)
        {
            // Contains over this in-memory list becomes an IN filter in the query against
            // t_bd_item_info.
            List<string> itemNos = details.Select(e => e.item_no).ToList();
            //捆绑商品
            IQueryable<string> query = from i in this.Repository.t_bd_item_info
                                       where i.combine_sta == "1" && itemNos.Contains(i.item_no)
                                       select i.item_no;
            List<string> data = query.ToList();
            if (data != null && data.Count > 0)
            {
                string itemNo = "";
                foreach (var item in data)
                {
                    itemNo += item + ",";
                }
                if (!string.IsNullOrEmpty(itemNo))
                {
                    // The loop leaves a trailing comma ("A,B,"), which Trim(',') removes before
                    // formatting.
                    err = string.Format("商品[{0}]是捆绑商品，将被转换成成分商品!", itemNo.Trim(',')); ;
                }

                //存储过程操作
                using (var transaction = this.Repository.Database.BeginTransaction())
                {
                    try
                    {
                        SqlParameter[] parameters = new SqlParameter[] {
                            new SqlParameter("@sheet_no",System.Data.SqlDbType.VarChar,20)
                        };
                        // master.sheet_no must be set here, since it is trimmed before being bound
                        // to the VarChar(20) parameter.
                        parameters[0].Value = master.sheet_no.Trim();
                        this.Repository.Database.ExecuteSqlCommand(@"exec dbo.pr_pm_combitem @sheet_no", parameters);

                        // The commit is reached only when the procedure call returns without an
                        // exception.
                        transaction.Commit();
                        return true;
                    }
                    catch (SqlException sqlEx)
                    {
                        // A SqlException raised inside pr_pm_combitem with State 1 gets a prompt
                        // appended asking the user to set things up and save again. Every other
                        // failure passes its message through as is. Each path rolls back before
                        // returning false.
                        if (sqlEx.Procedure.Equals("pr_pm_combitem"))
                        {
                            if (sqlEx.State == 1)
                            {
                                err = sqlEx.Message + "请设置后重新保存!";
                                transaction.Rollback();
                                return false;
                            }
                        }
                        err = sqlEx.Message;
                        transaction.Rollback();
                        return false;
                    }
                    catch (Exception ex)
                    {
                        err = ex.Message;
                        transaction.Rollback();
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Returns null for a null dto. Otherwise it builds a header carrying only the key, branch,
        /// time_stamp and the approval fields, and marks it approved by the operator at the current
        /// time.
        /// </summary>
        protected override t_im_check_init CreateApproveMaster(PDMasterDTO dto, string operId, string branchNo)
        {
            if (dto == null)
            {
                return null;
            }

            var master = new t_im_check_init();
            master.sheet_no = dto.sheet_no;
            master.branch_no = dto.branch_no;//仓位
            master.time_stamp = dto.time_stamp;
            master.confirm_man = operId;//审核人
            master.work_date = System.DateTime.Now;
            master.approve_flag = ApproveFlag.Approved;
            return master;
        }

        /// <summary>
        /// Lists approve_flag, confirm_man and work_date as the only header columns written on
        /// approval, matching what CreateApproveMaster fills.
        /// </summary>
        protected override System.Collections.Generic.List<System.Linq.Expressions.Expression<Func<t_im_check_init, object>>> GetMasterApproveProperties()
        {
            return new List<System.Linq.Expressions.Expression<Func<t_im_check_init, object>>>()
            {
                e=>e.approve_flag,
                e=>e.confirm_man,
                e=>e.work_date
            };
        }

        /// <summary>
        /// Rows whose check_qty is exactly 0 are taken out of details and saved away through
        /// SaveUpdate before the base approval check runs on the rest. For example, rows counted 5,
        /// 0 and null leave the 5 and null rows. If every row was 0, approval stops with a message.
        /// Any exception is turned into err with false.
        /// </summary>
        protected override bool BeforeApprove(t_im_check_init master,
            System.Collections.Generic.List<t_im_check_sum> details,
            string operId, string branchNo, ref string err)
        {
            try
            {
                // The comparison with 0 already excludes null counts, so uncounted rows are kept.
                List<t_im_check_sum> listEmpty = details.Where((x) => (x.check_qty == 0 && x.check_qty != null))?.ToList();
                if (listEmpty != null && listEmpty.Count > 0)
                {
                    foreach (var test in listEmpty)
                    {
                        // Removal works on details itself, so the same shortened list goes on to
                        // validation, the save and the base check.
                        details.Remove(test);
                    }
                    // Stops when removing the zero rows leaves nothing to approve.
                    if (details.Count <= 0)
                    {
                        err = "明细商品数量为0,请录入!";
                        return false;
                    }
                    // The removed rows go to both validation and the save, and the save runs only
                    // after validation passes.
                    if (!this.SheetValidator.ValidateBeforeUpdateSave(master, details, null, null, listEmpty, ref err, null))
                    {
                        return false;
                    }
                    if (!this.SaveUpdate(master, details, null, listEmpty, null, operId, branchNo, ref err))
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

        protected bool AfterApprove(t_im_check_init master,
            System.Collections.Generic.List<t_im_check_sum> details,
            string operId, string branchNo, ref string err)
        {
            return base.AfterApprove(master, details, operId, branchNo, ref err);
        }

        /// <summary>
        /// 重载加载动作涉及的附加表单对象
        /// </summary>
        /// <param name="master"></param>
        /// <returns></returns>
        protected override PDMasterDTO GetMasterDTO(t_im_check_init master)
        {
            // Ignores the header and returns an empty DTO, so no extra header fields are loaded.
            PDMasterDTO dto = new PDMasterDTO();
            return dto;
        }

        /// <summary>
        /// 把详单排序表达式转义为盘点明细泛型的Expression
        /// </summary>
        /// <param name="order"></param>
        /// <returns></returns>
        protected override System.Linq.Expressions.Expression<Func<t_im_check_sum, object>> CreateDetailOrderByExpression(string order)
        {
            // Keeps the base expression for empty or unrecognised keys. Each of the four known
            // keys is replaced by a one-property anonymous object, so "check_qty" orders rows by
            // check_qty.
            Expression<Func<t_im_check_sum, object>> coreExpr = base.CreateDetailOrderByExpression(order);
            if (!string.IsNullOrEmpty(order))
            {
                switch (order)
                {
                    case "item_no":
                        coreExpr = e => new { e.item_no };
                        break;

                    case "balance_qty":
                        coreExpr = e => new { e.balance_qty };
                        break;
                    case "stock_qty":
                        coreExpr = e => new { e.stock_qty };
                        break;
                    case "check_qty":
                        coreExpr = e => new { e.check_qty };
                        break;
                }
            }
            return coreExpr;
        }

        /// <summary>
        /// 根据单据编号获取明细数据集合
        /// </summary>
        /// <param name="sheetNo">主表Key,单据编号</param>
        /// <returns></returns>
        public List<t_im_check_sum> GetDetailBySheetNo(string sheetNo)
        {
            // Runs the query at once and returns the sheet's entity rows; an unknown sheet number
            // gives an empty list.
            List<t_im_check_sum> list = this.Repository.t_im_check_sum.Where(p => p.sheet_no == sheetNo).ToList();
            return list;
        }

        public List<PDDetailDTO> GetExcelDetailsBySheetNo(string sheet_no)
        {
            IQueryable<t_im_check_sum> detailsOrg =
                    from x in this.Repository.t_im_check_sum
                    where x.sheet_no == sheet_no
                    select x;
            // Hands the query, not yet executed, to GetDetailDTO, which produces the PDDetailDTO
            // list.
            return GetDetailDTO(detailsOrg);
        }

        #endregion

        /// <summary>
        /// Sums each numeric column into one row labelled 合计 for a grid footer, reading nulls as 0.
        /// For rows with check_qty 3 and null, the footer shows 3.
        /// </summary>
        public override List<PDDetailDTO> GetFooterDTO(List<PDDetailDTO> details)
        {
            List<PDDetailDTO> list = new List<PDDetailDTO>();
            if (details != null && details.Count > 0)
            {
                decimal stock_qty = 0; //库存数量 
                decimal check_qty = 0; // 盘点数量 
                decimal balance_qty = 0; // 差异数量 
                decimal in_price = 0; //进价 
                decimal check_amt = 0; //盘点总额 
                decimal in_amount = 0; //进价总额
                decimal sale_amount = 0; //销售金额 
                decimal stock_amt = 0; //库存总金额 
                decimal stock_sale_amt = 0; //库存总额（按零售）
                decimal check_sale_amt = 0; //盘点总额（按零售）

                foreach (var detail in details)
                {
                    stock_qty += detail.stock_qty.GetValueOrDefault(0);
                    check_qty += detail.check_qty.GetValueOrDefault(0);
                    balance_qty += detail.balance_qty.GetValueOrDefault(0);
                    in_price += detail.in_price.GetValueOrDefault(0);
                    check_amt += detail.check_amt.GetValueOrDefault(0);
                    in_amount += detail.in_amount.GetValueOrDefault(0);
                    sale_amount += detail.sale_amount.GetValueOrDefault(0);
                    stock_amt += detail.stock_amt.GetValueOrDefault(0);
                    stock_sale_amt += detail.stock_sale_amt.GetValueOrDefault(0);
                    check_sale_amt += detail.check_sale_amt.GetValueOrDefault(0);
                }

                list.Add(new PDDetailDTO()
                {
                    item_no = "合计",
                    stock_qty = stock_qty,
                    check_qty = check_qty,
                    balance_qty = balance_qty,
                    in_price = in_price,
                    check_amt = check_amt,
                    in_amount = in_amount,
                    sale_amount = sale_amount,
                    stock_amt = stock_amt,
                    stock_sale_amt = stock_sale_amt,
                    check_sale_amt = check_sale_amt
                });
            }

            // True only when details was null or empty; that footer carries just the label with
            // all values unset, so the caller receives exactly one row either way.
            if (list.Count == 0)
            {
                PDDetailDTO foot = new PDDetailDTO();
                foot.item_no = "合计";
                list.Add(foot);
            }
            return list;
        }

        #region 通用覆盖方法

        /// <summary>
        /// Ignores dicQueryParams and returns an empty list, so no base filters are added.
        /// </summary>
        private List<Expression<Func<InnerItemInfo, bool>>> CreateBaseWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            List<Expression<Func<InnerItemInfo, bool>>> exprs = new List<Expression<Func<InnerItemInfo, bool>>>();
            return exprs;
        }

        /// <summary>
        /// Keeps stock-managed items (item_stock "1") whose sale_flag is not "2". The filters are
        /// only composed onto the query; nothing runs until it is enumerated.
        /// </summary>
        protected IQueryable<InnerItemInfo> GetValidQueryableItems(IQueryable<InnerItemInfo> items)
        {
            items = items.Where(e => e.item_stock == "1");
            items = items.Where(e => e.sale_flag != "2");
            return items;
        }

        /// <summary>
        /// Finds items outside that rule and writes their numbers into msg as HTML lines, returning
        /// true whether or not any are found. With item A not stock-managed and not combined, and
        /// item B with sale_flag "2", msg is &lt;br&gt;不管理库存并且非捆绑商品：A。&lt;br&gt;已淘汰：B。
        /// </summary>
        protected bool GetInValidQueryableItems(IQueryable<InnerItemInfo> items, ref string msg)
        {
            // Combined items (combine_sta "1") are exempt from the stock-management condition but
            // not from the sale_flag one.
            var queryData = items.Where(e => (e.item_stock != "1" && e.combine_sta != "1") || e.sale_flag == "2");
            List<InnerItemInfo> inItems = queryData.ToList();
            if (inItems.Count <= 0)
            {
                msg = "";
                return true;
            }
            string itemStock1 = "";
            string itemStock = "";
            string comStock1 = "";
            string saleFlag = "";//商品已淘汰
            msg = "";
            foreach (var i in inItems)
            {
                //且不管理库存
                if (i.item_stock != "1" && i.combine_sta != "1")
                {
                    if (string.IsNullOrWhiteSpace(itemStock))
                    {
                        itemStock = "<br>不管理库存并且非捆绑商品：";
                    }
                    itemStock += string.Format("{0},", i.item_no);

                }
                else if (i.sale_flag == "2")
                {
                    if (string.IsNullOrWhiteSpace(saleFlag))
                    {
                        saleFlag = "<br>已淘汰：";
                    }
                    saleFlag += string.Format("{0},", i.item_no);
                }
            }

            if (!string.IsNullOrWhiteSpace(itemStock1))
            {
                itemStock1 = itemStock1.Substring(0, itemStock1.Length - 1);
                msg += string.Format("{0}。", itemStock1);//商品已停用
            }

            if (!string.IsNullOrWhiteSpace(itemStock))
            {
                // Drops the trailing comma left by the loop before the full stop is added.
                itemStock = itemStock.Substring(0, itemStock.Length - 1);
                msg += string.Format("{0}。", itemStock);//不管理库存并且非捆绑商品
            }

            if (!string.IsNullOrWhiteSpace(comStock1))
            {
                comStock1 = comStock1.Substring(0, comStock1.Length - 1);
                msg += string.Format("{0}。", comStock1);//商品已被捆绑
            }

            if (!string.IsNullOrWhiteSpace(saleFlag))
            {
                saleFlag = saleFlag.Substring(0, saleFlag.Length - 1);
                msg += string.Format("{0}。", saleFlag);//商品已淘汰
            }
            return true;
        }

        /// <summary>
        /// The projection runs through the query provider when ToList executes. avg_cost maps to
        /// cost_price, and the purchase fields map to spec and tax. Unlike the single-item
        /// overload, it sets no item_price, price, sale_price or product_area.
        /// </summary>
        protected List<PDItemDTO> Convert2ItemDTO(IQueryable<DistinctInnerItemInfo> items)
        {
            List<PDItemDTO> itemDTOs =
                (from e in items
                 select new PDItemDTO
                 {
                     item_no = e.item_no,
                     item_name = e.item_name,
                     item_rem = e.item_rem,
                     item_supcust = e.item_supcust,
                     item_subno = e.item_subno,
                     item_size = e.item_size,
                     spec = e.purchase_spec,
                     tax = e.purchase_tax,
                     unit_no = e.unit_no,
                     pro_code1 = e.pro_code1,
                     pro_code2 = e.pro_code2,
                     pro_code3 = e.pro_code3,
                     pro_code4 = e.pro_code4,
                     pro_code5 = e.pro_code5,
                     pro_code6 = e.pro_code6,
                     stock_type = e.stock_type,
                     cost_price = e.avg_cost,
                     stock_qty = e.stock_qty

                 }).ToList();

            return itemDTOs;
        }

        /// <summary>
        /// Maps one already loaded item in memory, including the price fields and product_area.
        /// </summary>
        protected PDItemDTO Convert2ItemDTO(DistinctInnerItemInfo item)
        {
            PDItemDTO itemDTO = new PDItemDTO()
            {
                item_no = item.item_no,
                item_name = item.item_name,
                item_rem = item.item_rem,
                item_supcust = item.item_supcust,
                item_subno = item.item_subno,
                item_size = item.item_size,
                item_price = item.item_price,
                spec = item.purchase_spec,
                tax = item.purchase_tax,
                unit_no = item.unit_no,
                pro_code1 = item.pro_code1,
                pro_code2 = item.pro_code2,
                pro_code3 = item.pro_code3,
                pro_code4 = item.pro_code4,
                pro_code5 = item.pro_code5,
                pro_code6 = item.pro_code6,
                stock_type = item.stock_type,
                price = item.price,
                cost_price = item.avg_cost,
                sale_price = item.sale_price,
                product_area = item.product_area,
                stock_qty = item.stock_qty
            };

            return itemDTO;
        }

        /// <summary>
        /// Builds new sheet rows for the given items with quantities, amounts and tax_amt at 0 and
        /// an empty memo. The Refresh methods below recompute these derived fields.
        /// </summary>
        protected List<PDDetailDTO> Convert2TDetailDTO(IQueryable<DistinctInnerItemInfo> items)
        {
            var tdetails = (from e in items
                            select new PDDetailDTO()
                            {
                                item_no = e.item_no,
                                item_name = e.item_name,
                                item_subno = e.item_subno,
                                item_supcust = e.item_supcust,
                                item_rem = e.item_rem,
                                item_size = e.item_size,
                                spec = e.purchase_spec,
                                tax = e.purchase_tax,
                                unit_no = e.unit_no,
                                item_price = e.item_price,
                                pro_code1 = e.pro_code1,
                                pro_code2 = e.pro_code2,
                                pro_code3 = e.pro_code3,
                                pro_code4 = e.pro_code4,
                                pro_code5 = e.pro_code5,
                                pro_code6 = e.pro_code6,
                                large_qty = 0,
                                real_qty = 0,
                                price = e.price,
                                cost_price = e.avg_cost,
                                sub_amt = 0,
                                tax_amt = 0,
                                memo = ""
                            }).ToList();
            return tdetails;
        }

        /// <summary>
        /// Same row mapping as the queryable overload, applied in memory to one loaded item.
        /// </summary>
        protected PDDetailDTO Convert2TDetailDTO(DistinctInnerItemInfo item)
        {
            return new PDDetailDTO()
            {
                item_no = item.item_no,
                item_name = item.item_name,
                item_subno = item.item_subno,
                item_supcust = item.item_supcust,
                item_rem = item.item_rem,
                item_size = item.item_size,
                spec = item.purchase_spec,
                tax = item.purchase_tax,
                unit_no = item.unit_no,
                item_price = item.item_price,
                pro_code1 = item.pro_code1,
                pro_code2 = item.pro_code2,
                pro_code3 = item.pro_code3,
                pro_code4 = item.pro_code4,
                pro_code5 = item.pro_code5,
                pro_code6 = item.pro_code6,
                large_qty = 0,
                real_qty = 0,
                price = item.price,
                cost_price = item.avg_cost,
                sub_amt = 0,
                tax_amt = 0,
                memo = ""
            };
        }

        /// <summary>
        /// Recomputes derived fields, reading null real_qty, price and tax as 0 and a null spec as
        /// 1. large_qty is real_qty divided by spec, sub_amt is price times real_qty, and tax_amt
        /// is the share of tax already inside sub_amt. Example: real_qty 24, spec 12, price 11.3
        /// and tax 0.13 give large_qty 2, sub_amt 271.2 and tax_amt 271.2*0.13/1.13 = 31.2.
        /// </summary>
        protected void RefreshScanDetailDTO(PDDetailDTO d)
        {
            d.large_qty = d.real_qty.GetValueOrDefault(0) / d.spec.GetValueOrDefault(1);
            d.sub_amt = d.price.GetValueOrDefault(0) * d.real_qty.GetValueOrDefault(0);
            d.tax_amt = d.sub_amt.GetValueOrDefault(0) * d.tax.GetValueOrDefault(0) / (1 + d.tax.GetValueOrDefault(0));
        }

        /// <summary>
        /// Same calculation as RefreshScanDetailDTO, used for rows that came from an import.
        /// </summary>
        protected void RefreshImportDetailDTO(PDDetailDTO d)
        {
            d.large_qty = d.real_qty.GetValueOrDefault(0) / d.spec.GetValueOrDefault(1);
            d.sub_amt = d.price.GetValueOrDefault(0) * d.real_qty.GetValueOrDefault(0);
            d.tax_amt = d.sub_amt.GetValueOrDefault(0) * d.tax.GetValueOrDefault(0) / (1 + d.tax.GetValueOrDefault(0));
        }

        /// <summary>
        /// Copies mapped cells from one imported DataRow into the DTO, then recomputes the derived
        /// fields. Only maps whose dest is real_qty, price or valid_date are used, each reading the
        /// cell named by source. Other maps are skipped, and a later map with the same dest
        /// overwrites an earlier one.
        /// </summary>
        protected void RefreshImportDetailDTO(PDDetailDTO d, List<ImportColumnMap> columnMaps, DataRow importData)
        {
            columnMaps.ForEach(a =>
            {
                switch (a.dest)
                {
                    case "real_qty":
                        d.real_qty = SIConverter.TryDec(importData[a.source]);
                        break;
                    case "price":
                        d.price = SIConverter.TryDec(importData[a.source]);
                        break;
                    case "valid_date":
                        d.valid_date = SIConverter.TryDateTime(importData[a.source]);
                        break;
                }
            });
            // Runs after the loop so that large_qty, sub_amt and tax_amt reflect the imported
            // quantity and price.
            d.large_qty = d.real_qty.GetValueOrDefault(0) / d.spec.GetValueOrDefault(1);
            d.sub_amt = d.price.GetValueOrDefault(0) * d.real_qty.GetValueOrDefault(0);
            d.tax_amt = d.sub_amt.GetValueOrDefault(0) * d.tax.GetValueOrDefault(0) / (1 + d.tax.GetValueOrDefault(0));
        }

        #endregion
    }
}
