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
using EVMETOR.ESHOP5.Common.Util;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Pur.Implement;
using EVMETOR.ESHOP5.Domain.Pur.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Exception;
using EVMETOR.ESHOP5.ApplicationDTO.Common;
using EVMETOR.ESHOP5.ApplicationDTO.Pur;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Bas.Implement;
using EVMETOR.ESHOP5.Domain.Bas.Contract;

namespace EVMETOR.ESHOP5.Application.Stm
{
    public partial class YPAppService : BaseSheetAppService<YPMasterDTO, YPDetailDTO, YPOrderDTO, t_im_checkrecord_master, t_im_checkrecord_detail>
    {
        private EvmetorRepository _rep = new EvmetorRepository();

        private IYPSetting _ypSetSrv;
        private ISheetNoService _sheetNoSrv;
        private IOperGrantService _grantSrv;
        private ISysSettingService _sysSetSrv;
        private ISupplyService _supSrv;
        private IBranchService _branchSrv;
        private IPriceService _priceSrv;

        /// <summary>
        /// 获取校验服务实例。
        /// </summary>
        /// <value>IYPValidator类型的校验服务实例。</value>
        protected virtual IYPValidator Validator { get { return (IYPValidator)base.SheetValidator; } }

        /// <summary>
        /// 构建一个新的YPAppService实例。
        /// </summary>
        public YPAppService()
            : base(new YPValidator())
        {
            _ypSetSrv = new YPSetting();
            _sheetNoSrv = new SheetNoService();
            _grantSrv = new OperGrantService();
            _sysSetSrv = new SysSettingService();
            _supSrv = new SupplyService();
            _branchSrv = new BranchService();
            _priceSrv = new PriceService();

        }

        protected override t_im_checkrecord_master CreateNewMaster(YPMasterDTO dto, string operId, string branchNo)
        {
            if (dto == null)
                return null;

            var master = new t_im_checkrecord_master();
            master.branch_no = dto.branch_no;
            master.check_id = dto.check_id;
            master.memo = dto.memo;
            master.oper_date = DateTime.Now;
            master.oper_id = dto.oper_id;
            master.time_stamp = dto.time_stamp;

            // The sheet number is drawn from the numbering service with prefix "YP" for the
            // operating branch, which is branchNo and not the sheet's own branch_no.
            master.sheet_no = _sheetNoSrv.GetSheetNo("YP", branchNo);
            // branch_flag records the branch the sheet was created from, while branch_no comes
            // from the client.
            master.branch_flag = branchNo;
            master.approve_flag = ApproveFlag.NotApproved;
            master.trans_no = "YP";
            // num2 starts at zero on every new sheet.
            master.num2 = 0;



            return master;
        }

        /// <summary>
        /// The update master carries only the editable fields and the time stamp. It is reset to
        /// not approved, so any edit returns the sheet to unapproved.
        /// </summary>
        protected override t_im_checkrecord_master CreateUpdateMaster(YPMasterDTO dto, string operId, string branchNo)
        {
            var master = new t_im_checkrecord_master();
            master.sheet_no = dto.sheet_no;
            master.branch_no = dto.branch_no;
            master.memo = dto.memo;
            master.check_id = dto.check_id;

            // The client's time stamp is copied back unchanged, so the stored row is matched
            // against the version the client last read.
            master.time_stamp = dto.time_stamp;
            master.approve_flag = ApproveFlag.NotApproved;

            return master;
        }

        protected override void DealNewReturnMasterDTO(YPMasterDTO mstDTO, t_im_checkrecord_master master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.sheet_no = master.sheet_no;
            mstDTO.oper_id = operId;
            mstDTO.oper_name = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.print_num = master.print_num;
        }

        protected override void DealUpdateReturnMasterDTO(YPMasterDTO mstDTO, t_im_checkrecord_master master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.modify_name = operName;
            mstDTO.time_stamp = master.time_stamp;
        }

        protected override t_im_checkrecord_detail CreateDetail(string sheetNo, YPDetailDTO dto)
        {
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
        /// 根据传递过来的详细信息和类型生成主单。
        /// </summary>
        /// <param name="dto">当前已修改完成的详细参数。</param>
        /// <param name="operId">当前正在操作的操作员编号。</param>
        /// <param name="branchNo">当前正在操作的营业机构。</param>
        /// <returns>与参数匹配的主单。</returns>
        protected override t_im_checkrecord_master CreateApproveMaster(YPMasterDTO dto, string operId, string branchNo)
        {
            if (dto == null)
                return null;

            var master = new t_im_checkrecord_master();
            master.sheet_no = dto.sheet_no;
            master.branch_no = dto.branch_no;

            master.time_stamp = dto.time_stamp;

            return master;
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


        protected override List<Expression<Func<t_im_checkrecord_master, object>>> GetMasterApproveProperties()
        {
            var properties = new List<Expression<Func<t_im_checkrecord_master, object>>>();
            return properties;
        }

        /// <summary>
        /// Returns an empty DTO; no field of the master is copied.
        /// </summary>
        protected override YPMasterDTO GetMasterDTO(t_im_checkrecord_master master)
        {
            var dto = new YPMasterDTO();

            return dto;
        }

        /// <summary>
        /// dicParams is accepted but not used in building the parameters.
        /// </summary>
        protected List<SqlParameter> GetDetailsParams(Dictionary<string, object> dicParams, string sheetNo, string branchNo, int? pageIndex, int? pageSize)
        {
            if (string.IsNullOrEmpty(sheetNo))
                throw new ArgumentNullException("sheetNo");

            if (pageIndex < 0 && pageIndex != null)
                throw new ArgumentOutOfRangeException("pageIndex", string.Format(Message.ArgOutOfRange, ">=0"));

            if (pageSize <= 0 && pageSize != null)
                throw new ArgumentOutOfRangeException("pageSize", string.Format(Message.ArgOutOfRange, ">0"));


            var sqlParams = new List<SqlParameter>
            {
                new SqlParameter("@branchNo", SqlDbType.VarChar, 8){Value = branchNo},
                new SqlParameter("@sheetNo", SqlDbType.VarChar, 20){Value = sheetNo},
                new SqlParameter("@pageIndex",SqlDbType.Int){Value = pageIndex.Value},
                new SqlParameter("@pageSize",SqlDbType.Int){Value = pageSize.Value}
            };

            return sqlParams;
        }

        protected string CreateDetailDTOOrderBy(string order, bool asc)
        {
            string orderBy = string.Empty;
            string orderName = string.Empty;


            // An empty or null sort key becomes row_id, so the check below always succeeds and the
            // result is never an empty ORDER BY clause.
            order = string.IsNullOrEmpty(order) ? "row_id" : order;
            if (!string.IsNullOrEmpty(order))
            {
                switch (order)
                {
                    case "row_id":
                    // Sorting by size_group is sent to row_id, because no size-group column is
                    // selected by the details query.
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
                        // An unrecognised sort key is placed straight into the ORDER BY text, so
                        // it passes only if it is a plain identifier or one table-qualified
                        // identifier, such as "bd.item_name"; anything else falls back to
                        // detail.row_id.
                        orderName = Regex.IsMatch(order, @"^[A-Za-z_][A-Za-z0-9_]*(\.[A-Za-z_][A-Za-z0-9_]*)?$") ? order : "detail.row_id";
                        break;
                }
            }

            orderBy = string.Format("order by {0} {1}", orderName, asc ? "asc" : "desc");
            return orderBy;
        }

        public List<YPDetailDTO> GetDetails(Dictionary<string, object> dicParams, string sheetNo, string branchNo, int? pageIndex, int? pageSize, string sort, bool asc, out int total)
        {
            if (string.IsNullOrEmpty(sheetNo))
                throw new ArgumentNullException("sheetNo");

            if (pageIndex < 0 && pageIndex != null)
                throw new ArgumentOutOfRangeException("pageIndex", string.Format(Message.ArgOutOfRange, ">=0"));

            if (pageSize <= 0 && pageSize != null)
                throw new ArgumentOutOfRangeException("pageSize", string.Format(Message.ArgOutOfRange, ">0"));

            List<YPDetailDTO> results = new List<YPDetailDTO>();
            List<YPDetailDTO> list = new List<YPDetailDTO>();

            total = 0;

            // Defaults are applied only after validation: a missing page index becomes 1 and a
            // missing page size becomes 60. The query never uses them to page, so every row of the
            // sheet is returned.
            pageIndex = pageIndex != null ? pageIndex : 1;
            pageSize = pageSize != null ? pageSize : 60;


            var sqlParams = GetDetailsParams(dicParams, sheetNo, branchNo, pageIndex, pageSize);
            string orderBy = string.Empty;

            //处理排序
            orderBy = CreateDetailDTOOrderBy(sort, asc);

            string sql = string.Empty;
            try
            {
                sql = GetDetailsSqlString(dicParams, sheetNo, branchNo, orderBy);
            }
            catch (NotImplementedException)
            {

                // A NotImplementedException from the SQL builder hands the request to the base
                // class's generic detail query, with the same paging and sort arguments.
                return base.GetDetails(sheetNo, pageIndex, pageSize, sort, asc, out total);
            }


            var tempSqlParams = new List<SqlParameter>();
            sqlParams.ForEach(r => { var temp = (SqlParameter)r.Clone(); tempSqlParams.Add(temp); });
            // Each call runs on clones of the built parameters, because an ADO.NET SqlParameter
            // may belong to only one command at a time and reusing the originals would throw when
            // the list is sent again.
            list = base.Repository.QueryReadUncommitted<YPDetailDTO>(sql, tempSqlParams.ToArray());

            // A null result from the repository is passed on as null, not as an empty list, and
            // total stays 0.
            if (list == null)
            {
                return null;
            }
            else
            {
                // The total is the number of rows returned, which can exceed the number of detail
                // lines because each line is expanded into one row per barcode.
                total = list.Count;
                results = list;
            }

            return results;
        }

        /// <summary>
        /// The query returns one row per barcode quantity record of each detail line, joined by
        /// sheet and item number. A line without barcode quantities still appears once, with zero
        /// quantities and a null barcode, colour and size.
        /// </summary>
        public string GetDetailsSqlString(Dictionary<string, object> dicParams, string sheetNo, string branchNo, string orderBy)
        {
            var builder = new StringBuilder();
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

            // The order clause is appended after the FROM and JOIN text with no WHERE, because the
            // sheet filter sits in the master join condition.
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
            // Returns the current stock of one item at one branch, as given by the branch service.
            // The value is nullable and is passed through unchanged.
            return _branchSrv.GetBranchStock(itemNo, branchNo);
        }
        #endregion

        /// <summary>
        /// Builds the totals row for a detail list. It always returns exactly one row, with item_no
        /// set to "合计". With a null or empty list, the row's quantities are left unset rather than
        /// zero.
        /// </summary>
        public override List<YPDetailDTO> GetFooterDTO(List<YPDetailDTO> details)
        {
            var resultsDTO = new List<YPDetailDTO>();
            if (details != null && details.Count > 0)
            {
                decimal cqty = 0;
                decimal fqty = 0;
                decimal mqty = 0;
                foreach (var jhxzDTO in details)
                {
                    // A null quantity counts as zero. For lines with c_qty 5, null and 3, the
                    // total is 8.
                    cqty += jhxzDTO.c_qty ?? 0;
                    fqty += jhxzDTO.f_qty ?? 0;
                    mqty += jhxzDTO.m_qty ?? 0;
                }

                var footerDTO = new YPDetailDTO()
                {
                    c_qty = cqty,
                    f_qty = fqty,
                    m_qty = mqty,
                    item_no = "合计"
                };
                resultsDTO.Add(footerDTO);
            }

            if (resultsDTO.Count == 0)
            {
                var footerDTO = new YPDetailDTO();
                footerDTO.item_no = "合计";
                resultsDTO.Add(footerDTO);
            }
            return resultsDTO;
        }
    }
}
