using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Common;
using System.Linq.Expressions;

namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// 盘点单，主子表继承
    /// </summary>
    public partial class CRAppService : BaseSheetAppService<CRMasterDTO, CRDetailDTO, CROrderDTO, t_im_check_master, t_im_check_detail>
    {
        /// <summary>
        /// 调用存储过程，确保明细中不存在捆绑子码
        /// </summary>
        /// <param name="master"></param>
        /// <param name="details"></param>
        /// <param name="err"></param>
        /// <returns></returns>
        private bool CombineStaToComponent(t_im_check_master master, List<t_im_check_detail> details, ref string err)
        {
            // The item numbers become an IN list. An empty details list finds no items and the
            // method returns true without calling the procedure.
            List<string> itemNos = details.Select(e => e.item_no).ToList();
            // 明细商品
            var qry = from i in Repository.t_bd_item_info
                      where i.combine_sta == "1" && itemNos.Contains(i.item_no)
                      select i.item_no;
            var list = qry.ToList();
            if (list != null && list.Count > 0)
            {
                string codes = "";
                foreach (string code in list)
                {
                    codes += code + ",";
                }
                // err carries a notice, not a failure, because both paths return true. For
                // example, items A01 and A02 give "商品[A01,A02]…" once the trailing comma is
                // trimmed.
                if (!string.IsNullOrEmpty(codes))
                    err = string.Format("商品[{0}]是捆绑商品，将被转换成成分商品盘点!", codes.Trim(','));


                SqlParameter[] parameters = new SqlParameter[] {
                    new SqlParameter("@sheet_no", SqlDbType.VarChar, 20),
                    new SqlParameter("@tempsheet_no", SqlDbType.VarChar, 20),
                    new SqlParameter("@trans_no", SqlDbType.VarChar, 2),
                    new SqlParameter("@addsql",SqlDbType.VarChar)
                   };

                parameters[0].Value = master.sheet_no.Trim();
                parameters[1].Value = string.Empty;
                parameters[2].Value = "CR";
                parameters[3].Value = "";

                // The procedure receives only the trimmed sheet number, so it acts on the lines
                // stored under that number, not on the in-memory details list. tempsheet_no and
                // addsql go in empty, and trans_no is "CR".
                Repository.Database.ExecuteSqlCommand("exec dbo.pr_im_combitem @sheet_no,@tempsheet_no,@trans_no,@addsql", parameters);
                return true;
            }

            return true;
        }


        /// <summary>
        /// 调用存储过程，确保明细中不存在自动加工子码
        /// </summary>
        /// <param name="master"></param>
        /// <param name="details"></param>
        /// <param name="err"></param>
        /// <returns></returns>
        private bool AutoProcessToComponent(t_im_check_master master, List<t_im_check_detail> details, ref string err)
        {
            // Same steps as CombineStaToComponent, but for items whose combine_sta is "P".
            List<string> itemNos = details.Select(e => e.item_no).ToList();
            // 明细商品
            var qry = from i in Repository.t_bd_item_info
                      where i.combine_sta == "P" && itemNos.Contains(i.item_no)
                      select i.item_no;
            var list = qry.ToList();
            if (list != null && list.Count > 0)
            {
                string codes = "";
                foreach (string code in list)
                {
                    codes += code + ",";
                }
                if (!string.IsNullOrEmpty(codes))
                    err = string.Format("商品[{0}]是自动加工商品，将被转换成成分商品盘点!", codes.Trim(','));


                SqlParameter[] parameters = new SqlParameter[] {
                    new SqlParameter("@sheet_no", SqlDbType.VarChar, 20),
                    new SqlParameter("@tempsheet_no", SqlDbType.VarChar, 20),
                    new SqlParameter("@trans_no", SqlDbType.VarChar, 2),
                    new SqlParameter("@addsql",SqlDbType.VarChar)
                   };

                parameters[0].Value = master.sheet_no.Trim();
                parameters[1].Value = string.Empty;
                parameters[2].Value = "CR";
                parameters[3].Value = "";

                // Same call pattern as pr_im_combitem: only the sheet number identifies the rows
                // the procedure works on.
                Repository.Database.ExecuteSqlCommand("exec dbo.pr_im_autoprocess_combitem @sheet_no,@tempsheet_no,@trans_no,@addsql", parameters);
                return true;
            }

            return true;
        }


        #region 审核阶段覆盖方法

        protected override t_im_check_master CreateApproveMaster(CRMasterDTO dto, string operId, string branchNo)
        {
            if (dto == null)
            {
                return null;
            }

            var master = new t_im_check_master();
            master.sheet_no = dto.sheet_no;
            master.branch_no = dto.branch_no;
            master.time_stamp = dto.time_stamp;

            // Only the key, branch, time stamp and approval fields are set.
            // GetMasterApproveProperties names approve_flag, confirm_man and work_date as the
            // columns to write.
            master.confirm_man = operId;
            master.work_date = DateTime.Now;
            master.approve_flag = ApproveFlag.Approved;

            return master;
        }

        protected override void DealApproveReturnMasterDTO(CRMasterDTO mstDTO, t_im_check_master master, string operId, string operName, string branchNo, string branchName)
        {
            // work_date is taken from the master, so the returned DTO shows the same time that was
            // saved.
            mstDTO.work_date = master.work_date;
            mstDTO.confirm_man = operId;
            mstDTO.confirm_manName = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.isApproved = true;
        }

        protected override List<Expression<Func<t_im_check_master, object>>> GetMasterApproveProperties()
        {
            return new List<Expression<Func<t_im_check_master, object>>>() { 
                e => e.approve_flag,
                e => e.confirm_man,
                e => e.work_date
            };
        }

        /// <summary>
        /// 审核前操作
        /// </summary>
        /// <param name="master"></param>
        /// <param name="details"></param>
        /// <param name="operId"></param>
        /// <param name="branchNo"></param>
        /// <param name="err"></param>
        /// <returns></returns>
        protected override bool BeforeApprove(t_im_check_master master, List<t_im_check_detail> details, string operId, string branchNo, ref string err)
        {
            try
            {
                // real_qty is nullable. Only lines with an explicit 0 are dropped; lines with no
                // quantity are kept.
                var files = details.Where(x => x.real_qty == 0 && x.real_qty != null).ToList();
                if (files != null && files.Count > 0)
                {
                    foreach (var item in files)
                    {
                        details.Remove(item);
                    }

                    // A sheet whose lines were all zero cannot be approved.
                    if (details.Count <= 0)
                    {
                        err = "明细商品数量为0,请录入!";
                        return false;
                    }

                    // The dropped lines go to the validator and to SaveUpdate along with the
                    // remaining ones, so the stored sheet is rewritten before approval goes on.
                    if (!SheetValidator.ValidateBeforeUpdateSave(master, details, null, null, files, ref err))
                    {
                        return false;
                    }

                    if (!SaveUpdate(master, details, null, files, null, operId, branchNo, ref err))
                    {
                        return false;
                    }
                }

                // The base check always sees the trimmed list, whether or not anything was
                // dropped.
                return base.BeforeApprove(master, details, operId, branchNo, ref err);
            }
            catch (Exception e)
            {
                // Any exception becomes the error text and stops the approval.
                err = e.Message;
                return false;
            }
        }

        protected override bool AfterApprove(t_im_check_master master, List<t_im_check_detail> details, string operId, string branchNo, ref string err)
        {
            return base.AfterApprove(master, details, operId, branchNo, ref err);
        }
        #endregion

        #region 单据打印相关
        protected override CRMasterDTO GetMasterDTO(t_im_check_master master)
        {
            return new CRMasterDTO();
        }

        protected List<SqlParameter> GetDetailsParams(Dictionary<string, object> dicParams, string sheetNo, string branchNo,
            int? pageIndex, int? pageSize)
        {
            if (string.IsNullOrEmpty(sheetNo))
            {
                throw new ArgumentNullException("sheetNo");
            }

            if (pageIndex.HasValue && pageIndex.Value < 0)
            {
                throw new ArgumentOutOfRangeException("pageIndex", string.Format(Message.ArgOutOfRange, ">=0"));
            }

            if (pageSize.HasValue && pageSize.Value <= 0)
            {
                throw new ArgumentOutOfRangeException("pageSize", string.Format(Message.ArgOutOfRange, ">0"));
            }


            return new List<SqlParameter>() { 
                new SqlParameter("@branchNo",SqlDbType.VarChar,8){Value = branchNo},
                new SqlParameter("@sheetNo",SqlDbType.VarChar,20){Value = sheetNo},
                new SqlParameter("@pageIndex",SqlDbType.Int){Value = pageIndex.Value},
                new SqlParameter("@pageSize",SqlDbType.Int){Value = pageSize.Value}
            };
        }

        protected string CreateDetailDTOOrderBy(string order, bool asc)
        {
            string orderby = string.Empty;
            string column = string.Empty;

            order = string.IsNullOrEmpty(order) ? "row_id" : order;

            if (!string.IsNullOrEmpty(order))
            {
                switch (order)
                {
                    case "row_id":
                    // size_group has no column of its own and sorts like row_id.
                    case "size_group":
                        column = "detail.row_id";
                        break;
                    case "flow_id":
                        column = "detail.flow_id";
                        break;
                    case "sheet_no":
                        column = "detail.sheet_no";
                        break;
                    case "item_no":
                        column = "detail.item_no";
                        break;
                    case "item_barcode":
                        column = "barcode.item_barcode";
                        break;
                    case "item_clsname":
                        column = "cls.item_clsname";
                        break;
                    case "item_brandname":
                        column = "brand.item_brandname";
                        break;
                    case "color_id":
                        column = "barcode.color_id";
                        break;
                    case "size_id":
                        column = "barcode.size_id";
                        break;
                    default:
                        // A name not listed above passes through unchanged if it looks like a
                        // plain or dotted identifier, e.g. "bd.item_name". Anything else, such as
                        // "item_name desc", sorts by detail.row_id.
                        column = Regex.IsMatch(order, @"^[A-Za-z_][A-Za-z0-9_\.]*$") ? order : "detail.row_id";
                        break;
                }
            }

            // Example: ("item_barcode", false) gives "order by barcode.item_barcode desc". A null
            // or empty order gives "order by detail.row_id asc" or "desc".
            orderby = string.Format("order by {0} {1}", column, asc ? "asc" : "desc");

            return orderby;
        }

        public List<CRDetailDTO> GetDetails(Dictionary<string, object> dicParams, string sheetNo, string branchNo, int? pageIndex, int? pageSize,
            string sort, bool asc, out int total)
        {
            if (string.IsNullOrEmpty(sheetNo))
            {
                throw new ArgumentNullException("sheetNo");
            }

            if (pageIndex.HasValue && pageIndex.Value < 0)
            {
                throw new ArgumentOutOfRangeException("pageIndex", string.Format(Message.ArgOutOfRange, ">=0"));
            }

            if (pageSize.HasValue && pageSize.Value <= 0)
            {
                throw new ArgumentOutOfRangeException("pageSize", string.Format(Message.ArgOutOfRange, ">0"));
            }

            List<CRDetailDTO> list = new List<CRDetailDTO>();
            List<CRDetailDTO> listTemp = new List<CRDetailDTO>();
            total = 0;

            // The defaults must be set before GetDetailsParams, which reads .Value of both; .Value
            // on a null int? throws.
            pageIndex = pageIndex.HasValue ? pageIndex : 1;
            pageSize = pageSize.HasValue ? pageSize : 60;

            var sqlParamsObj = GetDetailsParams(dicParams, sheetNo, branchNo, pageIndex, pageSize);

            string orderBy = string.Empty;
            orderBy = CreateDetailDTOOrderBy(sort, asc);

            string detailsSql = string.Empty;
            try
            {
                detailsSql = GetDetailsSqlString(dicParams, sheetNo, branchNo, orderBy);
            }
            catch (NotImplementedException)
            {
                // If building the SQL throws NotImplementedException, the base GetDetails serves
                // the request with the same paging and sort.
                return base.GetDetails(sheetNo, pageIndex, pageSize, sort, asc, out total);
            }

            List<SqlParameter> sqlParams = new List<SqlParameter>();
            sqlParamsObj.ForEach(delegate(SqlParameter r)
            {
                // Each parameter is cloned because a SqlParameter can belong to only one parameter
                // collection at a time.
                SqlParameter p = (SqlParameter)(r as ICloneable).Clone();
                sqlParams.Add(p);
            });

            listTemp = Repository.QueryReadUncommitted<CRDetailDTO>(detailsSql, sqlParams.ToArray());

            // A null result returns null, with total left at 0.
            if (listTemp == null)
            {
                return null;
            }

            // total is the number of rows this query returned. There is one row per joined barcode
            // quantity, not one per detail line.
            total = listTemp.Count;
            list = listTemp;

            return list;
        }

        public string GetDetailsSqlString(Dictionary<string, object> dicParams, string sheetNo, string branchNo, string orderBy)
        {
            StringBuilder stb = new StringBuilder();
            // Each detail line joins to its barcode quantities, so a line with several barcodes
            // yields several rows. real_qty is that barcode's quantity, or 0 if there is none.
            // Stock comes from the sheet's own branch_no, not from the branchNo argument.
            // sale_total treats a null price or quantity as 0: for example, 12.50 × 3 = 37.50.
            stb.Append(@"
                SELECT detail.flow_id,
		                detail.row_id,
		                RTRIM(detail.item_no) AS item_no,
		                bd.item_name,
		                bd.item_size,
		                bd.item_subno,
		                bd.item_rem,
		                bd.item_supcust,
		                ISNULL(s1.code_name,'') AS pro_code1,ISNULL(s2.code_name,'') AS pro_code2,ISNULL(s3.code_name,'') AS pro_code3,ISNULL(s4.code_name,'') AS pro_code4,ISNULL(s5.code_name,'') AS pro_code5,ISNULL(s6.code_name,'') AS pro_code6,
		                bd.price AS item_price,
		                bd.purchase_spec AS spec,
		                bd.unit_no,
		                ISNULL(brand.item_brandname,'') AS item_brandname,
		                detail.sheet_no,
		                detail.memo,
		                ISNULL(barcodeQty.qty,0.00) AS real_qty,
		                detail.sale_price,
		                detail.produce_date,
		                detail.valid_date,
		                bd.stock_type,
		                bd.valid_days,
		                isnull(barcodeStock.stock_qty,0.00) as stock_qty,
		
		                barcode.item_barcode,
		                barcode.color_id,
                        color.color_name,
                        barcode.size_id,
                        size.size_name,
                        bd.lining_no,
                        isnull(lining.lining_name,'') as lining_name,
                        bd.fabric_no,
                        isnull(fabric.fabric_name,'') as fabric_name,
                        bd.item_picture,
		                (ISNULL(detail.sale_price,0.00) * ISNULL(barcodeQty.qty,0.00)) AS sale_total,
                        isnull(size.sort_no,0) as sort_no
                FROM t_im_check_detail detail
                inner JOIN t_im_check_MASTER master ON detail.sheet_no = master.sheet_no AND detail.sheet_no = @sheetNo
                LEFT JOIN t_im_sheet_barcode_qty barcodeQty ON detail.sheet_no = barcodeQty.sheet_no AND detail.item_no = barcodeQty.item_no
                LEFT JOIN t_bd_item_barcode barcode ON barcodeQty.item_barcode = barcode.item_barcode
                LEFT JOIN t_im_barcode_stock barcodeStock ON master.branch_no = barcodeStock.branch_no AND barcode.item_barcode = barcodeStock.item_barcode
                LEFT JOIN t_bd_color_code color ON barcode.color_id=color.color_id
                LEFT JOIN t_bd_size_code size ON barcode.size_id = size.size_id
                LEFT JOIN t_bd_item_info bd ON detail.item_no = bd.item_no
                LEFT JOIN t_bd_item_brand brand ON bd.item_brand = brand.item_brand
                LEFT JOIN t_bd_fabric_code fabric ON bd.fabric_no = fabric.fabric_id
                LEFT JOIN t_bd_lining_code lining ON bd.lining_no = lining.lining_id
                LEFT JOIN (SELECT * FROM t_bd_base_code WHERE type_no='S1') S1 ON BD.pro_code1 = S1.code_id
                LEFT JOIN (SELECT * FROM t_bd_base_code WHERE type_no='S2') S2 ON BD.pro_code2 = S2.code_id
                LEFT JOIN (SELECT * FROM t_bd_base_code WHERE type_no='S3') S3 ON BD.pro_code3 = S3.code_id
                LEFT JOIN (SELECT * FROM t_bd_base_code WHERE type_no='S4') S4 ON BD.pro_code4 = S4.code_id
                LEFT JOIN (SELECT * FROM t_bd_base_code WHERE type_no='S5') S5 ON BD.pro_code5 = S5.code_id
                LEFT JOIN (SELECT * FROM t_bd_base_code WHERE type_no='S6') S6 ON BD.pro_code6 = S6.code_id

			");

            // The SQL text ends in whitespace, so the clause is appended with no separator.
            if (!string.IsNullOrEmpty(orderBy))
            {
                stb.Append(orderBy);
            }
            else
            {
                stb.Append(" order by detail.row_id");
            }

            return stb.ToString();
        }

        public List<t_im_check_detail> GetDetailBySheetNo(string sheetNo)
        {
            // The match is exact, with no trimming of sheetNo.
            return Repository.t_im_check_detail.Where(p => p.sheet_no == sheetNo).ToList();
        }


        #endregion
    }

}
