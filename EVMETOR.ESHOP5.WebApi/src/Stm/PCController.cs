/*
 * Serves the HTTP endpoints for sheets kept as t_pc_price_flow_master and t_pc_price_flow_detail
 * records, built on the generic business controller. Requests arrive as JObject bodies. SaveSheet
 * and ApproveSheet check the required keys, turn master and detail JSON into DTOs and pass them,
 * with the current operator and branch, to the application service. The service hands back errors
 * through a ref string and a FocusHelper, and a null master from it means failure. The other
 * overrides change list filtering, loaded item rows, price filling and the export grid default.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.Stm;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.Stm;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Web.Http;

namespace EVMETOR.ESHOP5.WebApi.Stm
{
    /// <summary>
    /// Binds the generic base to this sheet's DTO and entity types; all service calls go through
    /// the PCAppService created in the constructor.
    /// </summary>
    public class PCController : BaseBusinessController<PCMasterDTO, PCDetailDTO, PCOrderDTO, PCItemDTO, BaseBarcodeQtyDTO, t_pc_price_flow_master, t_pc_price_flow_detail>
    {
        public PCController()
            : base(new PCAppService())
        {
        }

        /// <summary>
        /// Typed view of BaseAS, needed for the PCAppService overloads such as SaveSheet with
        /// change lists and CompletePriceInfo; the cast throws InvalidCastException if BaseAS holds
        /// another type.
        /// </summary>
        protected PCAppService PCAS
        {
            get { return (PCAppService)BaseAS; }
        }

        protected override List<System.Linq.Expressions.Expression<Func<t_pc_price_flow_master, bool>>> CreateWhereExpression(JObject data)
        {
            var whereList = base.CreateWhereExpression(data);
            bool approved;
            // The approval filter is added only when "approved" exists and parses as a bool (e.g.
            // "True" or "false"); a missing or unparsable value adds nothing, so both approved and
            // unapproved sheets are listed.
            if (data["approved"] != null && bool.TryParse(data["approved"].ToString(), out approved))
            {
                if (approved)
                {
                    whereList.Add(x => x.approve_flag == "1");
                }
                else
                {
                    // Unapproved means any approve_flag other than "1", not just one fixed value.
                    whereList.Add(x => x.approve_flag != "1");
                }
            }

            return whereList;
        }

        [HttpPost]
        public override GridResponseDTO<PCItemDTO> LoadSelectItems([FromBody]JObject data)
        {
            var grid = base.LoadSelectItems(data);
            // Rows start with old_price equal to their cost price, and a null cost becomes 0.
            grid.rows.ForEach(e => e.old_price = e.cost_price ?? 0);
            return grid;
        }

        protected override System.Linq.Expressions.Expression<Func<PCOrderDTO, object>> CreateOrderByExpression(JObject data, out bool asc)
        {
            // Supplies the whole row as the sort key with descending direction in place of the
            // base's ordering.
            asc = false;
            return x => x;
        }

        public override SaveResponseDTO<PCMasterDTO> SaveSheet(JObject data)
        {
            var response = new SaveResponseDTO<PCMasterDTO>();
            try
            {
                if (data == null)
                {
                    response.success = false;
                    response.message = string.Format(Message.ArgNull, "data");
                    return response;
                }

                if (data["master"] == null)
                {
                    response.success = false;
                    response.message = string.Format(Message.ArgNull, "master");
                    return response;
                }

                var masterDto = data["master"].ToObject<PCMasterDTO>();

                // An import_flag of exactly "1" marks the sheet as not needing a details array; a
                // null, empty or any other flag makes details required.
                if (string.IsNullOrEmpty(masterDto.import_flag) || masterDto.import_flag != "1")
                {
                    if (data["details"] == null)
                    {
                        response.success = false;
                        response.message = string.Format(Message.ArgNull, "details");
                        return response;
                    }
                }

                var detailDtos = new List<PCDetailDTO>();
                // For import sheets detailDtos stays an empty list and any "details" in the
                // request is ignored.
                if (string.IsNullOrEmpty(masterDto.import_flag) || masterDto.import_flag != "1")
                {
                    detailDtos = data["details"].ToObject<List<PCDetailDTO>>();
                }
                // Each change list is null when its key is absent, and the service receives it as
                // null, not as an empty list.
                var insDetailDtos = data["insertedDetails"] == null
                    ? null
                    : data["insertedDetails"].ToObject<List<PCDetailDTO>>();
                var delDetailDtos = data["deletedDetails"] == null
                    ? null
                    : data["deletedDetails"].ToObject<List<PCDetailDTO>>();
                var updDetailDtos = data["updatedDetails"] == null
                    ? null
                    : data["updatedDetails"].ToObject<List<PCDetailDTO>>();

                var errMsg = "";

                // The service may fill this to tell the client which record and field to focus on
                // after a failed save.
                FocusHelper fh=new FocusHelper();

                var masterDtoRet = PCAS.SaveSheet(masterDto, detailDtos, insDetailDtos, delDetailDtos, updDetailDtos,
                    CurrentOperId, CurrentOperName, CurrentBranchNo, CurrentBranchName, ref errMsg, fh);

                if (masterDtoRet == null)
                {
                    // Focus is sent only when both a key and a non-empty field were set.
                    if (fh.key != null && !string.IsNullOrEmpty(fh.field))
                    {
                        response.focus = fh;
                    }
                    response.success = false;
                    response.message = errMsg;
                    return response;
                }

                response.master = masterDtoRet;
                // errMsg is returned even on success, so any text the service left in it reaches
                // the client.
                response.message = errMsg;

                return response;
            }
            catch (Exception ex)
            {
                // Any exception, including bad JSON in ToObject, becomes a failed response
                // carrying only the exception message.
                response.success = false;
                response.message = ex.Message;
                return response;
            }
        }

        [HttpPost]
        public override ApproveResponseDTO<PCMasterDTO> ApproveSheet([FromBody]JObject data)
        {
            var response = new ApproveResponseDTO<PCMasterDTO>();
            try
            {
                if (data == null)
                {
                    response.success = false;
                    response.message = string.Format(Message.ArgNull, "data");
                    return response;
                }

                if (data["master"] == null)
                {
                    response.success = false;
                    response.message = string.Format(Message.ArgNull, "master");
                    return response;
                }

                var masterDto = data["master"].ToObject<PCMasterDTO>();

                // Same rule as saving: only import_flag "1" lets details be left out.
                if (string.IsNullOrEmpty(masterDto.import_flag) || masterDto.import_flag != "1")
                {
                    if (data["details"] == null)
                    {
                        response.success = false;
                        response.message = string.Format(Message.ArgNull, "details");
                        return response;
                    }
                }

                var errMsg = "";
                FocusHelper fh = new FocusHelper();
                // For an import sheet without details an empty list is passed instead of null.
                var detailDtos = data["details"] == null
                    ? new List<PCDetailDTO>()
                    : data["details"].ToObject<List<PCDetailDTO>>();
                // Approval goes through the base's _sheetAS rather than the PCAS view.
                var masterDtoRet = _sheetAS.ApproveSheet(masterDto, detailDtos,
                    CurrentOperId, CurrentOperName, CurrentBranchNo, CurrentBranchName, ref errMsg, fh);

                if (masterDtoRet == null)
                {
                    if (fh.key != null && !string.IsNullOrEmpty(fh.field))
                    {
                        response.focus = fh;
                    }
                    response.success = false;
                    response.message = errMsg;
                    return response;
                }

                response.master = masterDtoRet;
                response.message = errMsg;

                return response;
            }
            catch (Exception ex)
            {
                response.success = false;
                response.message = ex.Message;
                return response;
            }
        }

        /// <summary>
        /// Builds one detail row per item number, in the given order, holding only item_no, and
        /// lets CompletePriceInfo fill the price fields of those same objects; ["A","B"] gives two
        /// rows with item_no "A" and "B".
        /// </summary>
        protected override List<PCDetailDTO> CompleteItemsValidPriceInfo(string branchNo, string curOperId, string curBranchNo,
            Dictionary<string, object> queryParams, List<string> itemNos)
        {
            var retDTO = new List<PCDetailDTO>();

            itemNos.ForEach(p => retDTO.Add(new PCDetailDTO() { item_no = p }));

            PCAS.CompletePriceInfo(retDTO, branchNo, queryParams, curOperId, curBranchNo);

            return retDTO;

        }

        [HttpPost]
        public override ExportResponseDTO ExportDetail(JObject data)
        {
            // An absent gridFlag defaults to "PCGrid"; a value the caller sent is kept.
            if (data["gridFlag"] == null)
            {
                data.Add("gridFlag", "PCGrid");
            }
            return base.ExportDetail(data);
        }
      
    }
}
