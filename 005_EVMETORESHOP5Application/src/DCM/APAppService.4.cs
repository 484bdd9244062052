using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using System.Data.Entity.Core;
using System.Data.Entity;
using System.Data;
using Newtonsoft.Json;

namespace EVMETOR.ESHOP5.Application.DCM
{
	public partial class APAppService : BaseFSBusinessAppService<APMasterDTO, APDetailDTO, APOrderDTO, APItemDTO, BaseBarcodeQtyDTO, t_im_sheet_master, t_im_sheet_detail>
	{
		/// <summary>
		/// 处理单据的审核和不同意操作
		/// </summary>
		/// <param name="loginBranchNo">登录机构</param>
		/// <param name="operId">操作人id</param>
		/// <param name="operName">操作人名称</param>
		/// <param name="mstDTO">需要操作的单据</param>
		/// <param name="isAreaOper">是否是区域操作</param>
		/// <param name="error">操作失败返回失败原因</param>
		/// <returns></returns>
		public APMasterDTO AgreeOrDisagreeSheet(string loginBranchNo, string operId, string operName, APMasterDTO mstDTO, bool isAreaOper, ref string error)
		{
			if (mstDTO == null)
			{
				throw new ArgumentNullException("mstDTO");
			}
			if (string.IsNullOrEmpty(operId))
			{
				throw new ArgumentNullException("operId");
			}
			if (string.IsNullOrEmpty(loginBranchNo))
			{
				throw new ArgumentNullException("loginBranchNo");
			}
			// Only the head-office branch "0000" may agree or disagree. Any other login branch
			// gets null with no error text.
			if ("0000".Equals(loginBranchNo))
			{
				t_im_sheet_master master = this.CreateAgreeOrDisagreeApproveMaster(mstDTO, operId, loginBranchNo);
				// Only sheets already in approved state can be agreed or disagreed.
				if (!mstDTO.isApproved)
				{
					error = "单据在已审核状态下才可以进行同意和不同意操作！";
					return null;
				}
				if (!this.ValidateBeforeAgree(mstDTO, ref error))
				{
					return null;
				}

				//取得审批设置开关
				bool transApprHQ = this.TransApprHQ;
				bool transApprArea = this.TransApprArea;
				var updateProperties = new List<Expression<Func<t_im_sheet_master, object>>>();
				// With only one approval level switched on, a single action writes both the area
				// and head-office fields, so the sheet counts as fully approved in one step.
				if (transApprHQ && !transApprArea)
				{
					updateProperties.AddRange(this.CreateAgreeOrDisAgreeAreaApproveProperties());
					updateProperties.AddRange(this.CreateAgreeOrDisAgreeHQApproveProperties());
				}
				else if (!transApprHQ && transApprArea)
				{
                    updateProperties.AddRange(this.CreateAgreeOrDisAgreeAreaApproveProperties());
                    updateProperties.AddRange(this.CreateAgreeOrDisAgreeHQApproveProperties());
                }
				else if (transApprHQ)
				{
					if (transApprArea)
					{
						if (isAreaOper)
						{
							updateProperties.AddRange(this.CreateAgreeOrDisAgreeAreaApproveProperties());
						}
						else
						{
							// Re-read from the database instead of trusting mstDTO, so the
							// head-office step sees an area approval saved by another user after
							// the sheet was opened.
							t_im_sheet_master v = Repository.t_im_sheet_master.FirstOrDefault(p => p.sheet_no == mstDTO.sheet_no);
							if (v == null)
							{
								error = "此单据已被其他用户删除,请刷新重试！";
								return null;
							}
							if (v.area_appr_flag != "1")
							{
								error = "请先进行区域经理审批，总部才可以审批！";
								return null;
							}
							updateProperties.AddRange(this.CreateAgreeOrDisAgreeHQApproveProperties());
						}
					}
				}

				// When neither switch is on, no field is written. The method falls through to
				// return null and error is left unchanged.
				if (updateProperties.Count > 0)
				{
					// Update and save share one transaction, so on any failure nothing is kept and
					// the DTO is not refreshed.
					using (var tran = Repository.Database.BeginTransaction())
					{
						try
						{
							Repository.UpdateProperties(master, updateProperties);
							Repository.Save();
							tran.Commit();
						}
						catch (OptimisticConcurrencyException)
						{
							// Raised when the sheet's row version changed after it was loaded. The
							// rollback leaves the stored sheet as it was.
							tran.Rollback();
							error = "此单据已被其它用户修改，请重新打开！";
							return null;
						}
						catch (Exception ex)
						{
							tran.Rollback();
							error = ex.Message;
							return null;
						}
					}

					if (!this.AfterAgree(master, operId, mstDTO, ref error))
					{
						return null;
					}

					this.DealAgreeReturnMasterDTO(mstDTO, master, operId, operName);
					return mstDTO;
				}
			}
			return null;
		}

		private void DealAgreeReturnMasterDTO(APMasterDTO mstDTO, t_im_sheet_master master, string operId, string operName)
		{
			mstDTO.other_appr_flag = master.other_appr_flag;
			mstDTO.other_appr_date = master.other_appr_date;
			mstDTO.other_appr_man = master.other_appr_man;
			mstDTO.area_appr_flag = master.area_appr_flag;
			mstDTO.area_appr_date = master.area_appr_date;
			mstDTO.area_appr_man = master.area_appr_man;
			// Hands back the new time_stamp so a later save from the same DTO is not rejected as a
			// concurrent edit.
			mstDTO.time_stamp = master.time_stamp;
		}

		/// <summary>
		/// 同意不同意前的校验
		/// </summary>
		/// <param name="mstDTO"></param>
		/// <param name="error"></param>
		/// <returns></returns>
		private bool ValidateBeforeAgree(APMasterDTO mstDTO, ref string error)
		{
			var q = this.Repository.t_im_sheet_master.Where(master => master.sheet_no == mstDTO.sheet_no);
			if (q.Any())
			{
				// A sheet that cannot be found passes this check. Only order_status "3" blocks the
				// operation.
				var isTerminate = "3".Equals(q.First().order_status);
				if (isTerminate)
				{
					error = "单据已被终止,无法进行操作！";
					return false;
				}
			}

			return true;
		}

		//获取同意前字段
		protected List<Expression<Func<t_im_sheet_master, object>>> CreateAgreeOrDisAgreeAreaApproveProperties()
		{
			return new List<Expression<Func<t_im_sheet_master, object>>>()
			{
				e => e.area_appr_flag,
				e => e.area_appr_man,
				e => e.area_appr_date,
			};
		}

		protected List<Expression<Func<t_im_sheet_master, object>>> CreateAgreeOrDisAgreeHQApproveProperties()
		{
			return new List<Expression<Func<t_im_sheet_master, object>>>()
			{
				e => e.other_appr_flag,
				e => e.other_appr_man,
				e => e.other_appr_date,
			};
		}

		/// <summary>
		/// 同意后操作
		/// </summary>
		/// <param name="master"></param>
		/// <param name="operId"></param>
		/// <param name="mstDTO"></param>
		/// <param name="error"></param>
		/// <returns></returns>
		private bool AfterAgree(t_im_sheet_master master, string operId, APMasterDTO mstDTO, ref string error)
		{
			return true;
		}

		protected override APMasterDTO GetMasterDTO(t_im_sheet_master master)
		{
			return new APMasterDTO();
		}

		protected override string GetDetailsSqlString(Dictionary<string, object> dicParams, string sheetNo, string branchNo, string orderBy)
		{
			StringBuilder builder = new StringBuilder();
			// Line quantities come from the barcode quantity rows, and a missing row counts as 0.
			// my_stock and other_stock sum stock over every branch whose number starts with the
			// sheet's branch or destination branch. tax_amt treats the price as tax-inclusive:
			// price 11.3, qty 10 and tax 0.13 give 113 × 0.13 / 1.13 = 13. avg_rate divides by 1
			// when the sale value is zero. Sale price 10, qty 5 and sub_amt 40 give (50 − 40) / 50
			// = 0.2.
			builder.Append(@"
                SELECT detail.flow_id,
		                master.branch_no,
		                master.d_branch_no,
		                RTRIM(detail.item_no) as item_no,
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
		                round(ISNULL(detail.valid_price,0.00) * ISNULL(barcodeQty.qty,0.00),4) AS sub_amt,	
		                detail.tax,
		                detail.valid_price AS price,
		                detail.real_qty AS po_real_qty,
		                detail.valid_price AS po_price,
                        (SELECT SUM(stock_qty) FROM t_im_barcode_stock stock WHERE stock.branch_no LIKE master.branch_no + '%' AND stock.item_barcode = barcode.item_barcode) AS my_stock,
		                (SELECT SUM(stock_qty) FROM t_im_barcode_stock stock WHERE stock.branch_no LIKE master.d_branch_no + '%' AND stock.item_barcode = barcode.item_barcode) AS other_stock,
		                bd.product_area,
		                brand.item_brandname,
		                bd.item_clsno,
		                cls.item_clsname,
		                bd.main_supcust,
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
		                stock.avg_cost AS cost_price,
		                0.00 as large_qty,
		                round(detail.sale_price * isnull(barcodeQty.qty,0.00),4) AS sale_total,
		                round(ISNULL(detail.valid_price,0.00) * ISNULL(barcodeQty.qty,0.00) * detail.tax / (1+ detail.tax),4) AS tax_amt,
		                round((detail.sale_price * detail.real_qty - detail.sub_amt) / (CASE WHEN ISNULL(detail.sale_price * detail.real_qty,0.00) = 0.00 THEN 1 ELSE ISNULL(detail.sale_price * detail.real_qty,0.00) end ),4) AS avg_rate,
                        isnull(size.sort_no,0) as sort_no
                FROM t_im_sheet_detail detail
                INNER JOIN dbo.t_im_sheet_master master ON master.sheet_no=detail.sheet_no AND detail.sheet_no=@sheetNo
                LEFT JOIN t_im_sheet_barcode_qty barcodeQty ON detail.sheet_no = barcodeQty.sheet_no AND detail.item_no = barcodeQty.item_no
                LEFT JOIN t_bd_item_barcode barcode ON barcodeQty.item_barcode = barcode.item_barcode
                LEFT JOIN t_bd_color_code color ON barcode.color_id=color.color_id
                LEFT JOIN t_bd_size_code size ON barcode.size_id = size.size_id
                LEFT JOIN t_bd_item_info bd ON detail.item_no = bd.item_no
                LEFT JOIN t_bd_fabric_code fabric ON bd.fabric_no = fabric.fabric_id
                LEFT JOIN t_bd_lining_code lining ON bd.lining_no = lining.lining_id
                LEFT JOIN t_im_branch_stock stock ON master.branch_no = stock.branch_no AND detail.item_no = stock.item_no
                LEFT JOIN t_bd_item_cls cls ON bd.item_clsno = cls.item_clsno
                LEFT JOIN t_bd_item_brand brand ON bd.item_brand = brand.item_brand
                LEFT JOIN (SELECT * FROM t_bd_base_code WHERE type_no='S1') S1 ON BD.pro_code1 = S1.code_id
                LEFT JOIN (SELECT * FROM t_bd_base_code WHERE type_no='S2') S2 ON BD.pro_code2 = S2.code_id
                LEFT JOIN (SELECT * FROM t_bd_base_code WHERE type_no='S3') S3 ON BD.pro_code3 = S3.code_id
                LEFT JOIN (SELECT * FROM t_bd_base_code WHERE type_no='S4') S4 ON BD.pro_code4 = S4.code_id
                LEFT JOIN (SELECT * FROM t_bd_base_code WHERE type_no='S5') S5 ON BD.pro_code5 = S5.code_id
                LEFT JOIN (SELECT * FROM t_bd_base_code WHERE type_no='S6') S6 ON BD.pro_code6 = S6.code_id

			");

			//添加排序的逻辑
			if (string.IsNullOrEmpty(orderBy))
			{
				orderBy = " order by detail.row_id asc";
			}
			// The query text ends in whitespace, so a clause from CreateDetailDTOOrderBy can be
			// appended without a leading space.
			builder.Append(orderBy);

			return builder.ToString();
		}

		protected override string CreateDetailDTOOrderBy(string order, bool asc)
		{
			string orderBy = string.Empty;
			string t = string.Empty;

			// A blank order falls back to row_id, so the default branch never sees an empty name.
			order = string.IsNullOrEmpty(order) ? "row_id" : order;

			if (!string.IsNullOrEmpty(order))
			{
				switch (order)
				{
					case "row_id":
					// size_group has no column of its own and sorts by row number.
					case "size_group":
						t = "detail.row_id";
						break;
					case "flow_id":
						t = "detail.flow_id";
						break;
					case "sheet_no":
						t = "detail.sheet_no";
						break;
					case "item_no":
						t = "detail.item_no";
						break;
					case "item_barcode":
						t = "barcode.item_barcode";
						break;
					case "item_clsname":
						t = "cls.item_clsname";
						break;
					case "item_brandname":
						t = "brand.item_brandname";
						break;
					case "color_id":
						t = "barcode.color_id";
						break;
					case "size_id":
						t = "barcode.size_id";
						break;
					default:
						// Any other name goes into the SQL as given only if every character is a
						// letter, digit, underscore or dot. Anything else sorts by row number.
						t = IsSafeColumnName(order) ? order : "detail.row_id";
						break;
				}
			}
			// For example, order "item_no" with asc false gives "order by detail.item_no desc".
			orderBy = string.Format("order by {0} {1}", t, asc ? "asc" : "desc");
			return orderBy;
		}

		private static bool IsSafeColumnName(string name)
		{
			return name.All(ch => char.IsLetterOrDigit(ch) || ch == '_' || ch == '.');
		}

		public override List<t_im_sheet_detail> GetDetailBySheetNo(string sheetNo)
		{
			return this.Repository.t_im_sheet_detail.Where(p => p.sheet_no == sheetNo).ToList();
		}

		public override string GenerateItemDetailsExportFileName(string sheetNo)
		{
			string fileName = base.GenerateItemDetailsExportFileName(sheetNo);
			fileName = "店间直调申请" + fileName;
			return fileName;
		}

		public override string GenerateItemNoExportFileName(string sheetNo)
		{
			string fileName = base.GenerateItemDetailsExportFileName(sheetNo);
			fileName = "店间直调申请" + fileName;
			return fileName;
		}
	}
}
