/*
 * Handles stock check sheets with the "CR" prefix by filling in the hooks of BaseSheetAppService
 * for the t_im_check_master and t_im_check_detail entities. Incoming DTOs become master and detail
 * entities for new, updated and approved sheets, and server-set values are copied back onto the
 * returned master DTO. Before a save, the master's sheet_amt is recomputed from the detail lines.
 * Detail queries get their SQL parameters and order-by clause here, and the number of detail rows
 * for a sheet can be counted.
 */
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Domain.Stm.Contract;
using EVMETOR.ESHOP5.Domain.Stm.Implement;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Domain.Core;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Bas.Contract;
using EVMETOR.ESHOP5.Domain.Bas.Implement;
using System.Data;
using EVMETOR.ESHOP5.Infrastructure;
using EVMETOR.ESHOP5.Domain;

namespace EVMETOR.ESHOP5.Application.Stm
{
    public partial class CRAppService : BaseSheetAppService<CRMasterDTO, CRDetailDTO, CROrderDTO, t_im_check_master, t_im_check_detail>
    {
        /// <summary>
        /// The constructor gives these fields concrete service instances, so nothing is injected
        /// from outside.
        /// </summary>
        private ICRSetting _crSetSrv;
        private ISheetNoService _sheetNoSrv;
        private IPriceService _priceSrv;
        private IOperGrantService _grantSrv;
        private IBranchService _branchSrv;
        private ISysSettingService _sysSetSrv;

        /// <summary>
        /// The validator passed to the base is the object that the Validator property later casts
        /// back to ICRValidator.
        /// </summary>
        public CRAppService()
            : base(new CRValidator())
        {
            _crSetSrv = new CRSetting();
            _sheetNoSrv = new SheetNoService();

            _priceSrv = new PriceService();
            _grantSrv = new OperGrantService();
            _branchSrv = new BranchService();
            _sysSetSrv = new SysSettingService();
        }

        /// <summary>
        /// The cast throws InvalidCastException if SheetValidator does not implement ICRValidator,
        /// so it depends on what the constructor passes to the base.
        /// </summary>
        protected virtual ICRValidator Validator
        {
            get { return (ICRValidator)SheetValidator; }
        }

        #region 数据保存、删除、审核

        /// <summary>
        /// sheet_amt is the sum of real_qty times sale_price over every detail line, with a null
        /// quantity or price counted as zero. For example, lines (qty 3, price 2.50) and (qty null,
        /// price 9) give 7.50. A value from the DTO is never used.
        /// </summary>
        protected override void BeforeNewSave(t_im_check_master master, List<t_im_check_detail> details, string operId, string branchNo)
        {
            base.BeforeNewSave(master, details, operId, branchNo);

            // 计算零售金额
            decimal? saleAmt = 0.0m;
            foreach (t_im_check_detail item in details)
            {
                saleAmt += ((item.real_qty ?? 0.0m) * (item.sale_price ?? 0.0m));
            }
            master.sheet_amt = saleAmt;
        }

        /// <summary>
        /// The total is taken over the full details list rather than only the added or updated
        /// lines, so sheet_amt stays the retail value of the whole sheet after an edit.
        /// </summary>
        protected override void BeforeUpdateSave(t_im_check_master master, List<t_im_check_detail> details, List<t_im_check_detail> addedDetails, List<t_im_check_detail> deletedDetails, List<t_im_check_detail> updatedDetails, string operId, string branchNo)
        {
            base.BeforeUpdateSave(master, details, addedDetails, deletedDetails, updatedDetails, operId, branchNo);

            // 计算零售金额
            decimal? saleAmt = 0.0m;
            foreach (t_im_check_detail item in details)
            {
                saleAmt += ((item.real_qty ?? 0.0m) * (item.sale_price ?? 0.0m));
            }
            master.sheet_amt = saleAmt;
        }

        /// <summary>
        /// A null dto yields a null master. The sheet number comes from the sheet number service
        /// with prefix "CR" for the operator's branchNo. branch_flag is the first four characters
        /// of branchNo, so "00010203" gives "0001", and a branchNo shorter than four characters
        /// makes Substring throw ArgumentOutOfRangeException.
        /// </summary>
        protected override t_im_check_master CreateNewMaster(CRMasterDTO dto, string operId, string branchNo)
        {
            if (dto == null)
            {
                return null;
            }

            t_im_check_master master = new t_im_check_master();
            master.branch_no = dto.branch_no;
            master.memo = dto.memo;
            master.check_no = dto.check_no;
            master.voucher_no = dto.voucher_no;
            master.oper_range = dto.oper_range;
            master.check_cls = dto.check_cls;
            master.oper_date = DateTime.Now;
            master.oper_id = operId;
            master.time_stamp = dto.time_stamp;
            master.sheet_no = _sheetNoSrv.GetSheetNo("CR", branchNo);
            master.branch_flag = branchNo.Substring(0, 4);

            master.approve_flag = ApproveFlag.NotApproved;

            master.trans_no = "CR";
            master.voucher_no = dto.voucher_no;

            return master;
        }

        /// <summary>
        /// The sheet number and time_stamp come from the dto to identify the existing row. Saving
        /// an edit sets approve_flag back to NotApproved. dto must not be null here because its
        /// members are read directly. branchNo must have at least four characters, as it does for
        /// new sheets.
        /// </summary>
        protected override t_im_check_master CreateUpdateMaster(CRMasterDTO dto, string operId, string branchNo)
        {
            t_im_check_master master = new t_im_check_master();
            master.sheet_no = dto.sheet_no;
            master.branch_no = dto.branch_no;
            master.check_no = dto.check_no;
            master.voucher_no = dto.voucher_no;
            master.oper_range = dto.oper_range;
            master.check_cls = dto.check_cls;
            master.branch_flag = branchNo.Substring(0, 4);
            master.memo = dto.memo;
            master.time_stamp = dto.time_stamp;

            master.approve_flag = ApproveFlag.NotApproved;
            return master;
        }

        /// <summary>
        /// The values copied here are generated or set on the server (sheet number, operator, time
        /// stamp, computed amount, print count), so the caller sees what was stored.
        /// </summary>
        protected override void DealNewReturnMasterDTO(CRMasterDTO mstDTO, t_im_check_master master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.sheet_no = master.sheet_no;
            mstDTO.oper_id = operId;
            mstDTO.oper_name = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.sheet_amt = master.sheet_amt;
            mstDTO.print_num = master.print_num;
        }

        protected override void DealUpdateReturnMasterDTO(CRMasterDTO mstDTO, t_im_check_master master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.modify_name = operName;
            mstDTO.time_stamp = master.time_stamp;
        }

        /// <summary>
        /// The DTO's cost_price is stored as the entity's in_price. Every other copied field keeps
        /// its name.
        /// </summary>
        protected override t_im_check_detail CreateDetail(string sheetNo, CRDetailDTO dto)
        {
            t_im_check_detail detail = new t_im_check_detail();
            detail.flow_id = dto.flow_id;
            detail.row_id = dto.row_id;
            detail.item_no = dto.item_no;
            detail.memo = dto.memo;
            detail.sale_price = dto.sale_price;
            detail.real_qty = dto.real_qty;
            detail.sheet_no = sheetNo;
            detail.produce_date = dto.produce_date;
            detail.valid_date = dto.valid_date;
            detail.in_price = dto.cost_price;
            detail.stock_qty = dto.stock_qty;
            return detail;
        }

        /// <summary>
        /// The approval master carries only the key, time_stamp and approval fields: the approving
        /// operator, the current local time and the Approved flag.
        /// </summary>
        protected override t_im_check_master CreateApproveMaster(CRMasterDTO dto, string operId, string branchNo)
        {
            if (dto == null)
            {
                return null;
            }

            t_im_check_master master = new t_im_check_master();
            master.sheet_no = dto.sheet_no;
            master.branch_no = dto.branch_no;
            master.time_stamp = dto.time_stamp;
            master.confirm_man = operId;
            master.work_date = DateTime.Now;
            master.approve_flag = ApproveFlag.Approved;
            return master;
        }

        /// <summary>
        /// These are the three properties that CreateApproveMaster fills with approval data.
        /// </summary>
        protected override List<Expression<Func<t_im_check_master, object>>> GetMasterApproveProperties()
        {
            return new List<Expression<Func<t_im_check_master, object>>>()
            {
                e => e.approve_flag,
                e => e.confirm_man,
                e => e.work_date
            };
        }

        protected override CRMasterDTO GetMasterDTO(t_im_check_master master)
        {
            return new CRMasterDTO();
        }

        #endregion

        #region 详细数据的获取

        #region 修改调拨单GetDetail方法



        /// <summary>
        /// sheetNo is required. When pageIndex has a value it must be zero or more, and when
        /// pageSize has a value it must be above zero. Both are then read through .Value, so each
        /// must have a value once the checks pass. branchNo and sheetNo are sent as VarChar of size
        /// 8 and 20.
        /// </summary>
        protected List<SqlParameter> GetDetailsParams(Dictionary<string, object> dicParams, string sheetNo, string branchNo, int? pageIndex, int? pageSize)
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

            List<SqlParameter> parameters = new List<SqlParameter>()
            {
                new SqlParameter("@branchNo",SqlDbType.VarChar,8) { Value=branchNo},
                new SqlParameter("@sheetNo",SqlDbType.VarChar,20) { Value=sheetNo},
                new SqlParameter("@pageIndex",SqlDbType.Int) { Value=pageIndex.Value},
                new SqlParameter("@pageSize",SqlDbType.Int) { Value=pageSize.Value},
            };
            return parameters;
        }

        /// <summary>
        /// Sort keys from the client are turned into table-qualified columns. An empty key means
        /// row_id. For example, ("item_barcode", false) gives "order by barcode.item_barcode desc".
        /// </summary>
        protected string CreateDetailDTOOrderBy(string order, bool asc)
        {
            string ret = string.Empty;
            string strOrder = string.Empty;
            order = string.IsNullOrEmpty(order) ? "row_id" : order;
            if (!string.IsNullOrEmpty(order))
            {
                switch (order)
                {
                    // "size_group" also sorts by detail.row_id.
                    case "row_id":
                    case "size_group":
                        strOrder = "detail.row_id";
                        break;
                    case "flow_id":
                        strOrder = "detail.flow_id";
                        break;
                    case "sheet_no":
                        strOrder = "detail.sheet_no";
                        break;
                    case "item_no":
                        strOrder = "detail.item_no";
                        break;
                    case "item_barcode":
                        strOrder = "barcode.item_barcode";
                        break;
                    case "item_clsname":
                        strOrder = "cls.item_clsname";
                        break;
                    case "item_brandname":
                        strOrder = "brand.item_brandname";
                        break;
                    case "color_id":
                        strOrder = "barcode.color_id";
                        break;
                    case "size_id":
                        strOrder = "barcode.size_id";
                        break;
                    default:
                        // An unknown key is used unchanged only if it is a single identifier or
                        // alias.identifier made of letters, digits and underscores that does not
                        // start with a digit. Otherwise it falls back to detail.row_id. For
                        // example, "detail.memo" is kept, while "memo desc" becomes detail.row_id.
                        strOrder = Regex.IsMatch(order, @"^[A-Za-z_][A-Za-z0-9_]*(\.[A-Za-z_][A-Za-z0-9_]*)?$") ? order : "detail.row_id";
                        break;
                }
            }

            // The direction is always written out explicitly, "asc" or "desc", after the chosen
            // column.
            ret = string.Format("order by {0} {1}", strOrder, asc ? "asc" : "desc");

            return ret;
        }
        #endregion

        /// <summary>
        /// 盘点单的明细行数
        /// </summary>
        public int QueryCrDetailCount(string sheetNo)
        {
            // The count runs through the repository's t_im_check_detail set and matches rows on
            // sheet_no alone, so the branch plays no part.
            return Repository.t_im_check_detail.Count(d => d.sheet_no == sheetNo);
        }

        #endregion
    }
}
