/*
 * Runs the agree or disagree step on an already approved sheet and also supplies the sheet's
 * detail lookup and export file name prefixes. AgreeOrDisagreeSheet checks the input, checks the
 * sheet's state through ValidateBeforeAgree, and then picks which approval columns to write from
 * the TransApprHQ and TransApprArea switches. It saves them in a transaction, runs AfterAgree, and
 * fills the caller's DTO through DealAgreeReturnMasterDTO. It reports failure by returning null,
 * with the reason in error.
 */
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
			// Only login branch "0000" does any work; any other branch returns null at the end
			// with error left unchanged.
			if ("0000".Equals(loginBranchNo))
			{
				// The master is built before the approval checks, so it exists even when a check
				// below returns early.
				t_im_sheet_master master = this.CreateAgreeOrDisagreeApproveMaster(mstDTO, operId, loginBranchNo);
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
				// When exactly one switch is on, both the area and the HQ column sets are written
				// together in one step. When both are off, no columns are chosen, so the method
				// returns null without setting error.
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
							// An HQ approval needs the stored row's area_appr_flag to be "1", so
							// the area step must come first. A missing row means the sheet was
							// deleted.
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

				if (updateProperties.Count > 0)
				{
					// The update and the save share one transaction. Either caught failure rolls
					// it back and returns null with a message.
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

					// AfterAgree runs after the commit, so if it returns false the saved columns
					// remain while the caller gets null.
					if (!this.AfterAgree(master, operId, mstDTO, ref error))
					{
						return null;
					}

					// The caller's DTO is updated in place and returned as the result.
					this.DealAgreeReturnMasterDTO(mstDTO, master, operId, operName);
					return mstDTO;
				}
			}
			return null;
		}

		/// <summary>
		/// 同意不同意前的校验
		/// </summary>
		/// <param name="mstDTO"></param>
		/// <param name="error"></param>
		/// <returns></returns>
		private bool ValidateBeforeAgree(APMasterDTO mstDTO, ref string error)
		{
			// If no row matches the sheet number, validation passes. Only order_status "3" blocks
			// the operation.
			var q = this.Repository.t_im_sheet_master.Where(master => master.sheet_no == mstDTO.sheet_no);
			if (q.Any())
			{
				var isTerminate = "3".Equals(q.First().order_status);
				if (isTerminate)
				{
					error = "单据已被终止,无法进行操作！";
					return false;
				}
			}

			return true;
		}

		private static bool IsSafeColumnName(string name)
		{
			// This returns true for an empty string, and char.IsLetterOrDigit accepts any Unicode
			// letter or digit, not only ASCII.
			return name.All(ch => char.IsLetterOrDigit(ch) || ch == '_' || ch == '.');
		}

		public override List<t_im_sheet_detail> GetDetailBySheetNo(string sheetNo)
		{
			return this.Repository.t_im_sheet_detail.Where(p => p.sheet_no == sheetNo).ToList();
		}

		public override string GenerateItemDetailsExportFileName(string sheetNo)
		{
			string fileName = base.GenerateItemDetailsExportFileName(sheetNo);
			// The fixed prefix goes before whatever name the base class builds.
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
