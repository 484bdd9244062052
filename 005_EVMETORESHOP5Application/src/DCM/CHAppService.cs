using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.Data;
using EVMETOR.ESHOP5.Domain.DCM.Contract;
using EVMETOR.ESHOP5.Domain.DCM.Implement;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Data.Entity;
using System.Data.Entity.Core;
using System.Data.SqlClient;
using System.Data;

namespace EVMETOR.ESHOP5.Application.DCM
{
    public class CHAppService:
        BaseFSBusinessAppService<CHMasterDTO, CHDetailDTO,CHOrderDTO, CHItemDTO, BaseBarcodeQtyDTO,
            t_im_sheet_master, t_im_sheet_detail>
    {
        #region 构造函数

        private ISheetNoService _sheetNoSrv;

        public CHAppService()
            : base(new CHValidator())
        {
            // Sheet numbers for new sheets come from this service, using prefix CH.
            _sheetNoSrv = new SheetNoService();
        }

        #endregion

        /// <summary>
        /// The constructor passes a CHValidator to the base class, so this cast relies on
        /// SheetValidator remaining that type.
        /// </summary>
        protected virtual ICHValidator Validator
        {
            get { return (ICHValidator) this.SheetValidator; }
        }

        #region 重写父类方法

        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateOnItemEnterWhereExpr(
            Dictionary<string, object> dicQueryParams)
        {
            return CreateBaseWhereExpr(dicQueryParams);
        }

        protected override void CompletePriceInfo(DistinctInnerItemInfo item, string stockNo,
            Dictionary<string, object> queryParams, string curOperId, string curBranchNo)
        {
                 // The store comes from "dBranchNo" and the scheme from "branchNo". A missing key
                 // passes "" on to the price lookups.
                 var storeNo = queryParams.ContainsKey("dBranchNo") ? Convert.ToString(queryParams["dBranchNo"]) : "";
                 var schemeNo = queryParams.ContainsKey("branchNo") ? Convert.ToString(queryParams["branchNo"])  : "";
                 var schemePriceList = GetSchemePrice(new List<string>() { item.item_no }, schemeNo, storeNo, curBranchNo);

                // Price type "2" fills sale_price. When a lookup returns nothing, the item keeps
                // its existing price or sale_price. When several prices come back, only the first
                // is used.
                var storePriceList = this.getItemPriceBase(new List<string>() {item.item_no}, stockNo, "2");
            if (schemePriceList.Any())
                item.price = schemePriceList.First().price;
            
            if (storePriceList.Any())
                item.sale_price = storePriceList.First().price;
}

        /// <summary>
        ///   创建基础条件,该条件保存了一些固定的查询条件
        /// </summary>
        /// <param name="dicQueryParams">额外的查询条件</param>
        /// <returns></returns>
        private List<Expression<Func<InnerItemInfo, bool>>> CreateBaseWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            // No fixed filters are added and the query parameters are ignored, so item entry,
            // selection, scanning and import all run unfiltered.
            var lstFilter = new List<Expression<Func<InnerItemInfo, bool>>>();
            return lstFilter;
        }


        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateSelectItemWhereExpr(
            Dictionary<string, object> dicQueryParams)
        {
            return CreateBaseWhereExpr(dicQueryParams);
        }

        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateScanWhereExpr(
            Dictionary<string, object> dicQueryParams)
        {
            return CreateBaseWhereExpr(dicQueryParams);
        }

        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateImportDataWhereExpr(
            Dictionary<string, object> dicQueryParams)
        {
            return CreateBaseWhereExpr(dicQueryParams);
        }

        public override List<CHMasterDTO> GetMasterDTOBySheetNo(string sheetNo)
        {
            // An empty sheetNo throws. When no master is found, an empty list is returned rather
            // than null.
            if (string.IsNullOrEmpty(sheetNo))
            {
                throw new ArgumentNullException("sheetNo");
            }

            var mst = new List<CHMasterDTO>();
            //2.获取DTO
            var dto = GetMaster(sheetNo);

            if (dto != null)
            {
                mst.Add(dto);
            }
            return mst;
        }

        protected override CHItemDTO Convert2ItemDTO(DistinctInnerItemInfo item)
        {
            var itemDTO = new CHItemDTO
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
                valid_days = item.valid_days,
                stock_qty = item.stock_qty,
                place_no = item.place_no,
                place_name = item.place_name
            };
            
            return itemDTO;
        }
        protected override CHDetailDTO Convert2TDetailDTO(DistinctInnerItemInfo item)
        {
            return new CHDetailDTO
            {
                item_no = item.item_no,
                item_name = item.item_name,
                item_subno = item.item_subno,
                item_supcust = item.item_supcust,
                item_rem = item.item_rem,
                item_size = item.item_size,
                valid_days = item.valid_days,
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
                stock_type = item.stock_type,
                product_area = item.product_area,
                large_qty = 0,
                real_qty = 0,
                sale_price = item.sale_price,
                price = item.price,
                cost_price = item.avg_cost,
                sub_amt = 0,
                sale_total = 0,
                tax_amt = 0,
                memo = "",
                place_no = item.place_no,
                place_name = item.place_name
            };
        }
        protected override CHMasterDTO GetMasterDTO(t_im_sheet_master master)
        {
            // Returns an empty DTO; no field is mapped from the entity.
            return new CHMasterDTO();
        }

        /// <summary>
        /// Always returns exactly one footer row labelled 合计, even for null or empty input; in that
        /// case the amounts are left unset. Null row values count as 0. For example, real_qty 3 and
        /// null gives 3.
        /// </summary>
        public override List<CHDetailDTO> GetFooterDTO(List<CHDetailDTO> details)
        {
            var footers = new List<CHDetailDTO>();
            if (details != null && details.Count > 0)
            {
                decimal Large = 0;
                decimal Qty = 0;
                decimal SubAmt = 0;
                decimal SaleTotal = 0;
                decimal Tax = 0;
                foreach (var d in details)
                {
                    Large += d.large_qty ?? 0;
                    Qty += d.real_qty ?? 0;
                    SubAmt += d.sub_amt ?? 0;
                    SaleTotal += d.sale_total ?? 0;
                    Tax += d.tax_amt ?? 0;
                }
                footers.Add(new CHDetailDTO
                {
                    item_no = "合计",
                    large_qty = Large,
                    real_qty = Qty,
                    sub_amt = SubAmt,
                    sale_total = SaleTotal,
                    tax_amt = Tax
                });
            }
            if (footers.Count == 0)
            {
                    footers.Add(new CHDetailDTO{item_no = "合计"});
            }
            return footers;
        }

        /// <summary>
        /// Null input gives null. A new sheet number with prefix CH is requested for the login
        /// branch each time this runs. New sheets always start unapproved with order status Not.
        /// </summary>
        protected override t_im_sheet_master CreateNewMaster(CHMasterDTO dto, string operId, string branchNo)
        {
            if (dto == null)
            {
                return null;
            }
            var m = new t_im_sheet_master
            {
                branch_no = dto.branch_no,
                order_man = dto.order_man,
                memo = dto.memo,
                supcust_no = dto.sup_no,
                d_branch_no = dto.d_branch_no,
                oper_date = DateTime.Now,
                oper_id = dto.oper_id,
                time_stamp = dto.time_stamp,
                voucher_no = dto.voucher_no,
                sheet_no = _sheetNoSrv.GetSheetNo("CH", branchNo),
                branch_flag = branchNo,
                approve_flag = ApproveFlag.NotApproved,
                order_status = OrderStatus.Not,
                db_no = "A",
                trans_no = "CH"
            };
            return m;
        }

        protected override void DealNewReturnMasterDTO(CHMasterDTO mstDTO, t_im_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.sheet_no = master.sheet_no;
            mstDTO.oper_id = operId;
            mstDTO.oper_name = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.sheet_amt = master.sheet_amt;
            mstDTO.print_num = master.print_num;
        }

        protected override void DealUpdateReturnMasterDTO(CHMasterDTO mstDTO, t_im_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.modify_name = operName;
            mstDTO.time_stamp = master.time_stamp;
        }

        /// <summary>
        /// An edit always resets the sheet to unapproved. oper_id comes from the caller, not from
        /// the DTO, and sheet_no from the DTO identifies the record.
        /// </summary>
        protected override t_im_sheet_master CreateUpdateMaster(CHMasterDTO dto, string operId, string branchNo)
        {
            var m = new t_im_sheet_master
            {
                sheet_no = dto.sheet_no,
                branch_no = dto.branch_no,
                d_branch_no = dto.d_branch_no,
                voucher_no = dto.voucher_no,
                memo = dto.memo,
                supcust_no = dto.sup_no,
                order_man = dto.order_man,
                time_stamp = dto.time_stamp,
                approve_flag = ApproveFlag.NotApproved,
                order_status = OrderStatus.Not,
                oper_id = operId,
                db_no = "A",
                trans_no = "CH"
            };
            return m;
        }

        protected override t_im_sheet_detail CreateDetail(string sheetNo, CHDetailDTO dto)
        {
            var d = new t_im_sheet_detail
            {
                flow_id = dto.flow_id,
                row_id = dto.row_id,
                item_no = dto.item_no,
                large_qty = dto.large_qty,
                sale_price = dto.sale_price,
                memo = dto.memo,
                real_qty = dto.real_qty,
                sheet_no = sheetNo,
                produce_date = dto.produce_date,
                sub_amt = dto.sub_amt,
                tax = dto.tax,
                valid_date = dto.valid_date,
                valid_price = dto.price//有效进价存valid_price
            };
            return d;
        }

        #region 审核

        /// <summary>
        /// Only the fields set here are carried for approval. confirm_man is the approving operator
        /// and work_date is the approval time.
        /// </summary>
        protected override t_im_sheet_master CreateApproveMaster(CHMasterDTO dto, string operId, string branchNo)
        {
            if (dto == null)
            {
                return null;
            }
            var m = new t_im_sheet_master
            {
                sheet_no = dto.sheet_no,
                branch_no = dto.branch_no,
                d_branch_no = dto.d_branch_no,
                voucher_no = dto.voucher_no,
                order_man = dto.order_man,
                time_stamp = dto.time_stamp,
                confirm_man = operId,
                work_date = DateTime.Now,
                approve_flag = ApproveFlag.Approved
            };
            return m;
        }

        protected override bool BeforeApprove(t_im_sheet_master master, List<t_im_sheet_detail> details, string operId, string branchNo, ref string err)
        {
            var param = new SqlParameter[]
            {
                new SqlParameter("@sheet_id", SqlDbType.VarChar, 2),
                new SqlParameter("@sheet_no", SqlDbType.VarChar, 20)
            };
            // Substring throws when sheet_no is shorter than 2 characters. The parameters are
            // built here, and the method always returns true.
            param[0].Value = master.sheet_no.Substring(0,2);
            param[1].Value = master.sheet_no;
            return true;
        }

        protected override void DealApproveReturnMasterDTO(CHMasterDTO mstDTO, t_im_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.work_date = master.work_date;
            mstDTO.confirm_man = operId;
            mstDTO.confirm_manName = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.isApproved = true;
        }

        #endregion 

        /// <summary>
        /// The arguments are checked in order, and the first empty one throws ArgumentNullException
        /// before any query runs.
        /// </summary>
        public CHContrastResponseDTO ContrastSheet(string sheetNo, string voucherNo, string operId, string operName, string branchNo, string branchName, ref string err, FocusHelper focus = null)
        {
            var resp = new CHContrastResponseDTO();
            if (string.IsNullOrEmpty(sheetNo))
            {
                throw new ArgumentNullException("sheetNo");
            }
            if (string.IsNullOrEmpty(voucherNo))
            {
                throw new ArgumentNullException("voucherNo");
            }
            if (string.IsNullOrEmpty(operId))
            {
                throw new ArgumentNullException("operId");
            }
            if (string.IsNullOrEmpty(branchNo))
            {
                throw new ArgumentNullException("branchNo");
            }
            try
            {
                var param = new List<SqlParameter>();
                param.Add(new SqlParameter("@voucher_no", voucherNo));
                param.Add(new SqlParameter("@sheet_no", sheetNo));
                // Builds the comparison between this sheet and the sheet named in its voucher_no.
                // #item holds every item and barcode pair found on either sheet. UNION removes
                // duplicate pairs, and a missing barcode becomes '' so the later equality joins
                // still match it.
                var sql = @"
select branch_no,item_no,isnull(item_barcode,'') as item_barcode into #item 
from 
(
	select mt_do.branch_no, dt_do.item_no,bq_do.item_barcode 
	from t_im_sheet_master as mt_do  
	inner join t_im_sheet_detail as dt_do on dt_do.sheet_no = mt_do.sheet_no
    join t_im_sheet_barcode_qty as bq_do on dt_do.sheet_no=bq_do.sheet_no and dt_do.item_no= bq_do.item_no
	where mt_do.sheet_no = @sheet_no
	union 
	select mt_ch.branch_no, dt_do.item_no,bq_do.item_barcode 
	from t_im_sheet_master as mt_ch 
	inner join t_im_sheet_master as mt_do on mt_do.sheet_no = mt_ch.voucher_no 
	inner join t_im_sheet_detail as dt_do on dt_do.sheet_no = mt_do.sheet_no
	join t_im_sheet_barcode_qty as bq_do on dt_do.sheet_no=bq_do.sheet_no and dt_do.item_no= bq_do.item_no
	where mt_ch.sheet_no = @sheet_no
) as a;
select mt_do.sheet_no,dt_do.item_no,bq_do.item_barcode,bq_do.qty as real_qty into #mt_do 
from t_im_sheet_master as mt_do  
inner join t_im_sheet_detail as dt_do on dt_do.sheet_no = mt_do.sheet_no
join t_im_sheet_barcode_qty as bq_do on dt_do.sheet_no=bq_do.sheet_no and dt_do.item_no= bq_do.item_no
where exists(select 1 from t_im_sheet_master as mt_ch where mt_ch.voucher_no =  mt_do.sheet_no and mt_ch.sheet_no = @sheet_no);
select mt_ch.sheet_no,dt_ch.item_no,bq_do.item_barcode,bq_do.qty as real_qty into #mt_ch 
		from t_im_sheet_master as mt_ch  
		inner join t_im_sheet_detail as dt_ch on dt_ch.sheet_no = mt_ch.sheet_no
        join t_im_sheet_barcode_qty as bq_do on dt_ch.sheet_no=bq_do.sheet_no and dt_ch.item_no= bq_do.item_no
		where mt_ch.sheet_no = @sheet_no;
select a.place_no,b.place_name,a.branch_no,a.item_no into #stock 
from t_im_stock_target as a 
inner join t_bd_item_place as b on b.place_no = a.place_no and b.branch_no = a.branch_no
where exists(select 1 from #item as item where item.item_no = a.item_no) and (b.status = '0' and a.display_flag ='1') 
;with base as (
	select item.item_no,bditem.item_subno,bditem.item_name,item.item_barcode,bdsc.size_name,bdcc.color_name,orgi_qty=isnull(sum(mt_do.real_qty),0),isnull(sum(mt_ch.real_qty),0)real_qty, bditem.unit_no, bditem.item_size,stock.place_no,stock.place_name 
	from #item as item 
	left join #mt_do as mt_do on mt_do.item_no = item.item_no and mt_do.item_barcode = item.item_barcode 
	left join #mt_ch as mt_ch on mt_ch.item_no = item.item_no and mt_ch.item_barcode = item.item_barcode 
	left join #stock as stock on stock.branch_no = item.branch_no and stock.item_no = item.item_no 
	left join t_bd_item_info as bditem on item.item_no = bditem.item_no 
	left join t_bd_item_barcode as bdItemBarcode on item.item_barcode=bdItemBarcode.item_barcode
	left join t_bd_size_code as bdsc on bdItemBarcode.size_id=bdsc.size_id
	left join t_bd_color_code as bdcc on bdItemBarcode.color_id=bdcc.color_id
	group by item.item_no, bditem.item_subno, bditem.item_name, item.item_barcode,bdsc.size_name,bdcc.color_name, bditem.unit_no, bditem.item_size,stock.place_no,stock.place_name
)
select item_no,item_subno,item_name,item_barcode,size_name,color_name,orgi_qty,real_qty,qty_err=(case when orgi_qty != real_qty then 1 else 0 end),unit_no,item_size,place_no,place_name 
from base;  
                        ";
                var rows = new List<CHContrastDetailDTO>();
                //启动事务
                using (var tran = this.Repository.Database.BeginTransaction(IsolationLevel.ReadUncommitted))
                {
                    try
                    {
                        var query = this.Repository.Database.SqlQuery<CHContrastDetailDTO>(sql, param.ToArray());
                        rows = query.ToList();
                        //提交事务
                        tran.Commit();
                    }
                    catch (Exception e)
                    {
                        //回滚事务
                        tran.Rollback();
                        // Rethrows after rollback so the outer handlers turn the failure into err
                        // and a null response.
                        throw e;
                    }
                }
                resp.rows = rows;
                // The master is read after the transaction has ended, so it is not part of the
                // same read.
                resp.master = GetMaster(sheetNo);
                return resp;
            }
            catch (OptimisticConcurrencyException)
            {
                //并发异常，单据被其它用户修改
                err = "此单据已被其它用户修改，请重新打开！";
                return null;
            }
            catch (Exception ex)
            {
                err = ex.Message;
                return null;
            }

        }

        public bool ContrastSheet(string sheet_no, ref string err)
        {
            if (string.IsNullOrEmpty(sheet_no))
            {
                throw new ArgumentNullException("sheetNo");
            }
            try
            {
                var param = new List<SqlParameter>();
                param.Add(new SqlParameter("@sheet_no", sheet_no));
                // This variant compares detail rows (t_im_sheet_detail) rather than the barcode
                // quantity table. It also groups by the source row's produce_date and valid_date,
                // so one item and barcode can give several rows when the source has different
                // dates.
                var sql = @"
select branch_no,item_no,isnull(item_barcode,'') as item_barcode into #item 
from 
(
	select mt_do.branch_no, item_no,isnull(item_barcode,'') as item_barcode 
	from t_im_sheet_master as mt_do  
	inner join t_im_sheet_detail as dt_do on dt_do.sheet_no = mt_do.sheet_no
	where mt_do.sheet_no = @sheet_no
	union 
	select mt_ch.branch_no, item_no,isnull(item_barcode,'') as item_barcode 
	from t_im_sheet_master as mt_ch 
	inner join t_im_sheet_master as mt_do on mt_do.sheet_no = mt_ch.voucher_no 
	inner join t_im_sheet_detail as dt_do on dt_do.sheet_no = mt_do.sheet_no
	where mt_ch.sheet_no = @sheet_no
) as a;
select mt_do.sheet_no,item_no,isnull(item_barcode,'')item_barcode,real_qty,produce_date,valid_date into #mt_do 
from t_im_sheet_master as mt_do  
inner join t_im_sheet_detail as dt_do on dt_do.sheet_no = mt_do.sheet_no
where exists(select 1 from t_im_sheet_master as mt_ch where mt_ch.voucher_no =  mt_do.sheet_no and mt_ch.sheet_no = @sheet_no);
select mt_ch.sheet_no,item_no,isnull(item_barcode,'')item_barcode,real_qty,produce_date,valid_date into #mt_ch 
		from t_im_sheet_master as mt_ch  
		inner join t_im_sheet_detail as dt_ch on dt_ch.sheet_no = mt_ch.sheet_no
		where mt_ch.sheet_no = @sheet_no;
select a.place_no,b.place_name,a.branch_no,a.item_no into #stock 
from t_im_stock_target as a 
inner join t_bd_item_place as b on b.place_no = a.place_no and b.branch_no = a.branch_no
where exists(select 1 from #item as item where item.item_no = a.item_no) and (b.status = '0' and a.display_flag ='1') 
;with base as (
	select item.item_no,bditem.item_subno,bditem.item_name,item.item_barcode,orgi_qty=isnull(sum(mt_do.real_qty),0),isnull(sum(mt_ch.real_qty),0)real_qty,mt_do.produce_date, mt_do.valid_date, bditem.unit_no, bditem.item_size,stock.place_no,stock.place_name 
	from #item as item 
	left join #mt_do as mt_do on mt_do.item_no = item.item_no and mt_do.item_barcode = item.item_barcode 
	left join #mt_ch as mt_ch on mt_ch.item_no = item.item_no and mt_ch.item_barcode = item.item_barcode 
	left join #stock as stock on stock.branch_no = item.branch_no and stock.item_no = item.item_no 
	left join t_bd_item_info as bditem on item.item_no = bditem.item_no 
	group by item.item_no, bditem.item_subno, bditem.item_name, item.item_barcode,mt_do.produce_date, mt_do.valid_date, bditem.unit_no, bditem.item_size,stock.place_no,stock.place_name
)
select item_no,item_subno,item_name,item_barcode,orgi_qty,real_qty,qty_err=(case when orgi_qty != real_qty then 1 else 0 end),produce_date,valid_date,unit_no,item_size,place_no,place_name 
from base;     
                        ";
                var rows = new List<CHContrastDetailDTO>();
                //启动事务
                using (var tran = this.Repository.Database.BeginTransaction(IsolationLevel.ReadUncommitted))
                {
                    try
                    {
                        var query = this.Repository.Database.SqlQuery<CHContrastDetailDTO>(sql, param.ToArray());
                        rows = query.ToList();
                        //提交事务
                        tran.Commit();
                    }
                    catch (Exception e)
                    {
                        //回滚事务
                        tran.Rollback();
                        throw e;
                    }
                }
                // Returns true only when every row has matching quantities. An empty result also
                // returns true, because it has no mismatching rows. ToList never yields null, so
                // the null test never fails.
                return rows != null && rows.Where(a => a.orgi_qty != a.real_qty).Count() == 0;
            }
            catch (OptimisticConcurrencyException)
            {
                //并发异常，单据被其它用户修改
                err = "此单据已被其它用户修改，请重新打开！";
                return false;
            }
            catch (Exception ex)
            {
                err = ex.Message;
                return false;
            }

        }

        protected override void FreshDeatil(CHDetailDTO d, bool bFreshItem, decimal? decFreshAmt, bool bFreshWgt)
        {
            // sub_amt = price × real_qty, with nulls counted as 0. For example, 12.5 × 4 = 50. The
            // refresh flags and amount argument are not used.
            d.sub_amt = (d.price ?? 0) * (d.real_qty ?? 0);//计算金额
        }

        protected override void FreshItem(CHItemDTO d, bool bFreshItem, decimal? decFreshAmt, bool bFreshWgt)
        {
                d.sub_amt = (d.price ?? 0) * (d.real_qty ?? 0);//计算金额
        }

        public override void UpdatePriceInfoForReferenceInfo(ReferenceInfoDTO obj, string loginBranchNo,
            Dictionary<string, object> queryParams)
        {
            //获取方案价
            var storeNo = queryParams.ContainsKey("dBranchNo") ? Convert.ToString(queryParams["dBranchNo"]) : "";
            var schemeNo = queryParams.ContainsKey("branchNo") ? Convert.ToString(queryParams["branchNo"]) : "";
            // The argument order here is storeNo, schemeNo. This is the reverse of the order used
            // in CompletePriceInfo.
            var schemePriceList = GetSchemePrice(new List<string>() { obj.item_no }, storeNo, schemeNo, loginBranchNo);
            var pList = this.getItemPriceBase(new List<string>() { obj.item_no }, loginBranchNo, "2");
            if (schemePriceList.Any())
            obj.scheme_price = schemePriceList.First().price;
            if (pList.Any())
                obj.sale_price = pList.First().price;
        }

        public override void UpdateStockInfoForReferenceInfo(ReferenceInfoDTO obj, string loginBranchNo,
            Dictionary<string, object> queryParams)
        {
            var branchNo = queryParams.ContainsKey("branchNo") ? Convert.ToString(queryParams["branchNo"]) : "";
            var dBranchNo = queryParams.ContainsKey("dBranchNo") ? Convert.ToString(queryParams["dBranchNo"]) : "";
            // stock_qty is the stock of the source branch and other_stock is the stock of the
            // destination branch. A missing key queries with "".
            obj.stock_qty = getBranchStockQty(obj.item_no, branchNo);
            obj.other_stock = getBranchStockQty(obj.item_no, dBranchNo);
            // StartsWith removes every store whose branch_no begins with dBranchNo, so branches
            // sharing that prefix are dropped as well.
            if (!string.IsNullOrWhiteSpace(dBranchNo) && obj.isOtherStore)
                obj.StoreStock = obj.StoreStock.Where(p => !p.branch_no.StartsWith(dBranchNo)).ToList();
        }

        #endregion 重写父类方法


        #region 数据集方法
        protected override void RefreshBarcodeDetailTable(DataTable bdTable)
        {
            for (int i = 0; i < bdTable.Rows.Count; i++)
            {
                DataRow dr = bdTable.Rows[i];
                // Every row's real_qty is overwritten with the value converted from the qty
                // column.
                decimal opt_qty = SIConverter.TryDec(dr["real_qty"], 1);
                decimal qty = SIConverter.TryDec(dr["qty"], 0);
                dr["real_qty"] = qty;
            }
        }
        #endregion

        #region 编辑单据

        /// <summary>
        /// A change only to sub_amt is not detected, but CreateUpdateDetail still copies sub_amt
        /// whenever another field differs.
        /// </summary>
        protected override bool CheckSheetDetailChange(t_im_sheet_detail originModel, t_im_sheet_detail model)
        {
            if (originModel.item_no != model.item_no)
            {
                return true;
            }
            if (originModel.valid_price != model.valid_price)
            {
                return true;
            }
            if (originModel.real_qty != model.real_qty)
            {
                return true;
            }
            if (originModel.memo != model.memo)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Copies the editable fields onto the tracked original row and returns that same instance.
        /// </summary>
        protected override t_im_sheet_detail CreateUpdateDetail(
            t_im_sheet_detail originModel, t_im_sheet_detail model)
        {
            originModel.item_no = model.item_no;
            originModel.valid_price = model.valid_price;//有效进价存valid_price
            originModel.real_qty = model.real_qty;
            originModel.sub_amt = model.sub_amt;
            originModel.memo = model.memo;
            return originModel;
        }
        #endregion

        #region 辅助类

        /// <summary>
        /// Two details are equal when their flow_id matches.
        /// </summary>
        public class CHDetailsDTOComparer : IEqualityComparer<CHDetailDTO>
        {

            public bool Equals(CHDetailDTO x, CHDetailDTO y)
            {
                return x.flow_id == y.flow_id;
            }


            public int GetHashCode(CHDetailDTO obj)
            {
                return obj.ToString().GetHashCode();
            }
        }

        public class CHVoucherNoDTO
        {
            public string sheet_no { get; set; }

            public string order_status { get; set; }

            public string branch_no { get; set; }

            public string branch_name { get; set; }

            public string d_branch_no { get; set; }

            public string d_branch_name { get; set; }

            public string order_man { get; set; }

            public string order_manName { get; set; }
        }
        #endregion
    }
}
