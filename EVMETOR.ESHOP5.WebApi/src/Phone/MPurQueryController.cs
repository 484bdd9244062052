/*
 * Serves the mobile purchase-order record query by calling the service twice. The base report
 * query runs first, and its rows only supply the distinct item numbers. Unless the query type is
 * "rank_sum", a second service call fetches the purchase detail rows for exactly those items,
 * filtered by the request's conditions plus an "itemnos" list. Those rows are then regrouped into
 * one DTO per item number, with the detail lines nested under item_data.
 */
namespace EVMETOR.ESHOP5.WebApi.Phone
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net.Http;

    using EVMETOR.ESHOP5.Application.Phone;
    using EVMETOR.ESHOP5.WebApi;

    /// <summary>
    /// 采购订货记录  api/mMPur
    /// </summary>
    /// <remarks>
    /// 移动查询\\采购订货查询
    /// </remarks>
    public class MPurQueryController : BasePhoneReportController<MPurQueryDTO>
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        public MPurQueryController() : base(new MPurQueryAppService())
        {
        }

        /// <summary>
        /// Typed view of BaseAS. It is valid because the constructor passes an MPurQueryAppService.
        /// </summary>
        protected MPurQueryAppService PurQueryAS
        {
            get
            {
                return (MPurQueryAppService)this.BaseAS;
            }
        }

        /// <summary>
        /// 订货记录详情
        /// </summary>
        /// <param name="data">查询条件</param>
        /// <returns>订货记录列表，包含订货记录明细</returns>
        public override QueryListResponseDTO<MPurQueryDTO> Query(Newtonsoft.Json.Linq.JObject data)
        {
            var result = base.Query(data);

            string type = data["querytype"].ToString();

            // The summary variant skips the detail lookup and returns the base query's result
            // unchanged.
            if (type == "rank_sum")
                return result;

            var newResult = new QueryListResponseDTO<MPurQueryDTO>();

            var arrNo = (from p in result.data
                         group p by p.item_no into g
                         select g.Key).ToArray();

            var deDci = PurQueryAS.CreateDic(data);
            var itemnos = "";
            foreach (var item in arrNo)
            {
                // Each item number is wrapped in single quotes with inner quotes doubled. For
                // example, P01 and P02 end up as 'P01','P02' after the last comma is trimmed.
                itemnos = itemnos + "\'" + (item ?? string.Empty).Replace("'", "''") + "\',";

            }
            itemnos = itemnos.TrimEnd(',');
            // An empty first result yields no item list, so data is set to null instead of running
            // the detail query.
            if (!string.IsNullOrWhiteSpace(itemnos))
            {
                deDci.Add("itemnos", itemnos);
                // The detail list replaces result.data and is what FindAll searches below.
                var lists = PurQueryAS.QueryPurDetail(deDci, CurrentOperId, CurrentBranchNo, IsAreaLogin, CurrentAreaNo);
                result.data = lists;
                foreach (var item in arrNo)
                {
                    // Groups the detail rows by item number. Each group keeps only name, number,
                    // amount, price and sub-number in the nested item.
                    var models = result.data.FindAll(p => p.item_no.Equals(item));
                    List<MPurQueryItemdata> temp = new List<MPurQueryItemdata>();
                    MPurQueryDTO tpPurQuery = new MPurQueryDTO();
                    tpPurQuery.item_no = item;
                    foreach (var model in models)
                    {
                        MPurQueryItemdata subtemp = new MPurQueryItemdata();
                        subtemp.item_name = model.item_name;
                        subtemp.item_number = model.item_number;
                        subtemp.item_amount = model.item_amount;
                        subtemp.item_price = model.item_price;
                        subtemp.item_subno = model.item_subno;
                        temp.Add(subtemp);
                    }
                    tpPurQuery.item_data = temp;
                    newResult.data.Add(tpPurQuery);
                }
                // Tags the grouped response for the client with the same type string used by the
                // other detail controllers.
                newResult.Type = "WholesaleItem";
            }
            else
            {
                newResult.data = null;
            }
            return newResult;
        }
    }
}
