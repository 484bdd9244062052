/*
 * Serves the mobile sales-by-category query. The base report query supplies the distinct item
 * numbers; for anything but the "rank_sum" type, the wholesale detail rows for those items are
 * then fetched. The detail query gets the request's conditions with an "itemnos" list added. Its
 * rows are regrouped so that each item number carries its own detail lines in item_data, and the
 * summary type passes through untouched.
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
    /// 商品销售分类查询  api/mRptWholesaleItemCls
    /// </summary>
    /// <remarks>
    /// 移动查询\\商品销售分类查询
    /// </remarks>
    public class MRptWholesaleItemClsQueryController : BasePhoneReportController<MRptWholesaleItemClsQueryDTO>
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        public MRptWholesaleItemClsQueryController() : base(new MRptWholesaleItemClsQueryAppService())
        {
        }

        /// <summary>
        /// Typed view of BaseAS, needed to reach CreateDic and QueryWsmDetail. It matches the
        /// service created in the constructor.
        /// </summary>
        protected MRptWholesaleItemClsQueryAppService WholAS
        {
            get
            {
                return (MRptWholesaleItemClsQueryAppService)this.BaseAS;
            }
        }

        /// <summary>
        /// 销售分类查询
        /// </summary>
        /// <param name="data">查询条件</param>
        /// <returns>销售单列表，包含销售单明细</returns>
        public override QueryListResponseDTO<MRptWholesaleItemClsQueryDTO> Query(Newtonsoft.Json.Linq.JObject data)
        {
            var result = base.Query(data);

            string type = data["querytype"].ToString();

            // For "rank_sum" the base result is final; the item regrouping below only applies to
            // the other query types.
            if (type == "rank_sum")
                return result;

            var newResult = new QueryListResponseDTO<MRptWholesaleItemClsQueryDTO>();

            // Distinct item numbers, in the order they first appear in the base rows.
            var arrNo = (from p in result.data
                         group p by p.item_no into g
                         select g.Key).ToArray();

            var deDci = WholAS.CreateDic(data);
            var itemnos = "";
            foreach (var item in arrNo)
            {
                // Produces a SQL-style quoted list with single quotes doubled. Items 7001 and 7002
                // give '7001','7002' once the trailing comma is removed.
                itemnos = itemnos + "\'" + (item ?? string.Empty).Replace("'", "''") + "\',";

            }
            itemnos = itemnos.TrimEnd(',');
            // No item numbers means nothing to look up, and data becomes null on the returned
            // response.
            if (!string.IsNullOrWhiteSpace(itemnos))
            {
                deDci.Add("itemnos", itemnos);
                // Runs the detail query with the caller's operator, branch and area context, and
                // its rows overwrite result.data.
                var lists = WholAS.QueryWsmDetail(deDci, CurrentOperId, CurrentBranchNo, IsAreaLogin, CurrentAreaNo);
                result.data = lists;
                foreach (var item in arrNo)
                {
                    // Collects each item's detail rows and copies five fields into the nested
                    // type, so each DTO holds just an item number and its lines.
                    var models = result.data.FindAll(p => p.item_no.Equals(item));
                    List<MRptWholesaleItemdata> temp = new List<MRptWholesaleItemdata>();
                    MRptWholesaleItemClsQueryDTO tpWholesaleQuery = new MRptWholesaleItemClsQueryDTO();
                    tpWholesaleQuery.item_no = item;
                    foreach (var model in models)
                    {
                        MRptWholesaleItemdata subtemp = new MRptWholesaleItemdata();
                        subtemp.item_name = model.item_name;
                        subtemp.item_number = model.item_number;
                        subtemp.item_amount = model.item_amount;
                        subtemp.item_price = model.item_price;
                        subtemp.item_subno = model.item_subno;
                        temp.Add(subtemp);
                    }
                    tpWholesaleQuery.item_data = temp;
                    newResult.data.Add(tpWholesaleQuery);
                }
                // The type tag tells the client the data is grouped item detail.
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
