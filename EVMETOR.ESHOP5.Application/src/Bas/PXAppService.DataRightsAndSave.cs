/*
 * Builds the item sort order and the SQL data-rights filters used when querying price sheets, and
 * saves a new price flow sheet with its detail rows. SortList reads "sort" and "order" from the
 * query parameters and returns the items ordered by one DTO property. GrantByClass and
 * GrantByBrand each call CheckDataGrant to get the operator's granted codes as a quoted list, then
 * turn it into an " AND ..." fragment that the caller appends to its WHERE clause. SaveNew writes
 * the details first, either through the repository or as one table-valued parameter to a stored
 * procedure, and then writes the master.
 */
using Gma.QrCodeNet.Encoding.Windows.Render;
using Quartz.Util;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using System.Web;

namespace EVMETOR.ESHOP5.Application.Bas
{
    public partial class PXAppService : BaseSheetAppService<PXMasterDTO, PXDetailDTO, PXOrderDTO, EVMETOR.ESHOP5.Entity.t_pc_price_flow_master, EVMETOR.ESHOP5.Entity.t_pc_price_flow_detail>
    {
        /// <summary>
        /// Returns a new sorted list and leaves the input list unchanged. With no "sort" key, it
        /// sorts ascending by item_no. For example, sort="price" with order="desc" orders by price
        /// from highest to lowest.
        /// </summary>
        protected List<PXItemDTO> SortList(List<PXItemDTO> items, Dictionary<string, object> dicQueryParams)
        {
            if (dicQueryParams.ContainsKey("sort"))
            {
                // A null "sort" value falls back to item_no.
                string orderColumn = (dynamic)dicQueryParams["sort"] != null
                                     ? Convert.ToString((dynamic)dicQueryParams["sort"])
                                     : "item_no";
                // This reads "order" whenever "sort" is present, converting a non-null value with
                // ToObject<string>(). A null value becomes "".
                dynamic sort = (dynamic)dicQueryParams["order"] != null
                              ? ((dynamic)dicQueryParams["order"]).ToObject<string>()
                              : "";
                // Only the exact value "asc" sorts ascending. Anything else, including "" or
                // "ASC", sorts descending.
                bool isASC = sort == "asc";

                Func<PXItemDTO, object> orderFiledKey = null;

                if (!string.IsNullOrEmpty(orderColumn))
                {
                    switch (orderColumn)
                    {
                        case "item_no":
                            orderFiledKey = (e => e.item_no);
                            break;
                        case "item_subno":
                            orderFiledKey = (e => e.item_subno);
                            break;
                        case "item_name":
                            orderFiledKey = (e => e.item_name);
                            break;
                        case "unit_no":
                            orderFiledKey = (e => e.unit_no);
                            break;
                        case "item_size":
                            orderFiledKey = (e => e.item_size);
                            break;
                        case "item_rem":
                            orderFiledKey = (e => e.item_rem);
                            break;
                        case "price":
                            orderFiledKey = (e => e.price);
                            break;
                        case "stock_qty":
                            orderFiledKey = (e => e.stock_qty);
                            break;
                        // Column names that are not in the list sort by item_no, so only these DTO
                        // properties can become sort keys.
                        default:
                            orderFiledKey = (e => e.item_no);
                            break;
                    }
                }

                if (isASC)
                {
                    items = items.OrderBy(orderFiledKey).ToList();
                }
                else
                {
                    items = items.OrderByDescending(orderFiledKey).ToList();
                }

            }
            else
            {

                Func<PXItemDTO, object> orderFiledKey = (e => e.item_no);
                items = items.OrderBy(orderFiledKey).ToList();
            }
            return items;


        }


        /// <summary>
        /// Returns "" when the operator is "1001", has the super grant, or price data authorization
        /// is switched off, so the query stays unfiltered. Otherwise it limits rows to granted
        /// category codes, or returns " AND 1=2" (which matches nothing) when the operator has no
        /// data rights.
        /// </summary>
        protected string GrantByClass(string tableAlias, string columnAlias, Dictionary<string, object> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            bool isGrantFlag = _grantSrv.SuperGrant_flag(currentOperId);

            string sqlColumn = string.Format("{0}.{1}", tableAlias, columnAlias);

            StringBuilder sb = new StringBuilder();

            if (currentOperId != "1001" && !isGrantFlag)
            {
                DataRightType type;
                string grantData;
                bool useGrant = this.sysSetSrv.UsePriceDataAuthorization();
                // The grant is looked up before the setting is tested, so the lookup runs even
                // when authorization is off.
                bool hasData = CheckDataGrant(currentOperId, out type, out grantData);
                if (useGrant)
                {
                    if (hasData)
                    {
                        // When the rights are of brand type or EMPTY, no clause is added and the
                        // query stays unfiltered.
                        if (type == DataRightType.BYTYPE) // 按商品大类进行权限控制
                        {
                            // A code matches if its first two or its first one character is
                            // granted. With alias "a", column "item_clsno" and grantData
                            // "'01','2'", this yields " AND (left(a.item_clsno,2) IN('01','2') OR
                            // left(a.item_clsno,1) IN('01','2')) ". grantData is inserted as text,
                            // not as a SQL parameter.
                            sb.AppendFormat(" AND (left({0},2) IN({1}) OR left({0},1) IN({1})) ",
                                            sqlColumn,
                                            grantData);
                        }
                    }
                    else
                    {
                        sb.Append(" AND 1=2");
                    }
                }
            }
            return sb.ToString();
        }
        /// <summary>
        /// Uses the same gatekeeping as GrantByClass, but only BTTYPE rights add a filter. How the
        /// column is compared depends on the brand_one_level_6bit system value.
        /// </summary>
        protected string GrantByBrand(string tableAlias, string columnAlias, Dictionary<string, object> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            bool isGrantFlag = _grantSrv.SuperGrant_flag(currentOperId);

            string sqlColumn = string.Format("{0}.{1}", tableAlias, columnAlias);

            StringBuilder sb = new StringBuilder();

            if (currentOperId != "1001" && !isGrantFlag)
            {
                DataRightType type;
                string grantData;
                bool useGrant = this.sysSetSrv.UsePriceDataAuthorization();
                bool hasData = CheckDataGrant(currentOperId, out type, out grantData);
                if (useGrant)
                {
                    if (hasData)
                    {
                        if (type == DataRightType.BTTYPE) // 按品牌进行权限控制
                        {
                            // The default "0" means that, when the value is not set, matching uses
                            // the one- and two-character prefix form below.
                            string brand_one_level_6bit = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                            if (brand_one_level_6bit == "1")
                            {
                                // With the setting "1", the whole column value must equal one of
                                // the granted codes.
                                sb.AppendFormat(" AND ({0} IN({1})) ",
                                            sqlColumn,
                                            grantData);
                            }
                            else
                            {
                                sb.AppendFormat(" AND (left({0},2) IN({1}) OR  left({0},1) IN({1})) ",
                                            sqlColumn,
                                            grantData);
                            }
                        }
                    }
                    else
                    {
                        sb.Append(" AND 1=2");
                    }
                }
            }
            return sb.ToString();
        }
        /// <summary>
        /// Returns false only when the operator has no data rights at all. It returns true with
        /// type EMPTY and an empty grantData when any right is of type EMPTY. Otherwise type and
        /// grantData come from the last BTTYPE or BYTYPE right in list order that has at least one
        /// code. If no right has codes, it still returns true with type EMPTY.
        /// </summary>
        protected bool CheckDataGrant(string operId, out DataRightType type, out string grantData)
        {
            type = DataRightType.EMPTY;
            grantData = string.Empty;
            List<DataRight> dataRights = _grantSrv.GetDataRights(operId);
            if (!dataRights.Any())
            {
                return false;
            }
            if (!dataRights.Any(e => e.dataRightType == DataRightType.EMPTY))
            {
                foreach (var item in dataRights)
                {
                    if (item.dataRightType == DataRightType.BTTYPE && item.typeList.Count > 0)
                    {
                        type = DataRightType.BTTYPE;
                        // Each code is wrapped in single quotes and any embedded quotes are
                        // doubled. A null code becomes ''. So the codes 01 and O'K become
                        // '01','O''K', ready for an IN(...) list.
                        var typelist = item.typeList.Select(e => string.Format("'{0}'", (e ?? string.Empty).Replace("'", "''"))).ToList();
                        grantData = string.Join(",", typelist);
                    }
                    if (item.dataRightType == DataRightType.BYTYPE && item.typeList.Count > 0)
                    {
                        type = DataRightType.BYTYPE;
                        var typelist = item.typeList.Select(e => string.Format("'{0}'", (e ?? string.Empty).Replace("'", "''"))).ToList();
                        grantData = string.Join(",", typelist);
                    }

                }
            }
            return true;
        }



        /// <summary>
        /// Builds the shape of the pc_price_flow_detail table-valued parameter. The columns are
        /// left untyped, so each defaults to string. Table-valued parameters map columns by
        /// position, so this order must match the server table type. It must also match the fields
        /// SaveNew fills in.
        /// </summary>
        private DataTable GetNewDetailTable()
        {
            DataTable dt = new DataTable()
            {
                Columns = {
                {"sheet_no"},
                {"item_no"},
                {"price_type"},
                {"start_date"},
                {"end_date"},
                {"begin_time"},
                {"end_time"},
                {"week"},
                {"old_price"},
                {"new_price"},
                {"discount"},
                {"buy_qty"},
                {"limited_qty"},
                {"stock_qty"},
                {"dec_rate"},
                {"memo"},
                {"old_price1"},
                {"new_price1"},
                {"old_price2"},
                {"new_price2"},
                {"old_price3"},
                {"new_price3"},
                {"old_price4"},
                {"new_price4"},
                {"old_vip1"},
                {"new_vip1"},
                {"old_vip2"},
                {"new_vip2"},
                {"old_vip3"},
                {"new_vip3"},
                {"old_vip4"},
                {"new_vip4"},
                {"old_vip5"},
                {"new_vip5"},
                {"group_no"},
                {"old_base1"},
                {"new_base1"},
                {"old_base2"},
                {"new_base2"},
                {"old_base3"},
                {"new_base3"},
                {"old_base4"},
                {"new_base4"},
                {"old_base5"},
                {"new_base5"},
                {"old_base6"},
                {"new_base6"},
                {"old_base7"},
                {"new_base7"},
                {"old_base8"},
                {"new_base8"},
                {"row_id"},
                {"real_qty"},
                {"sub_amt"},
				{"old_price5"},
                {"new_price5"}
            }
            };
            return dt;
        }


        /// <summary>
        /// When details is null or empty, only the master is saved. The details are written before
        /// the master, each through its own call. Any exception is caught, its message is put in
        /// err, and the method returns false.
        /// </summary>
        protected override bool SaveNew(EVMETOR.ESHOP5.Entity.t_pc_price_flow_master master,
                                        List<EVMETOR.ESHOP5.Entity.t_pc_price_flow_detail> details,
                                        string operId, string branchNo, ref string err)
        {
            try
            {
                if (details != null && details.Count > 0)
                {
                    // Only the text before the first dot is parsed. For example, "9.00.5000" gives
                    // 9 and takes the repository path, while "11.0.7001" gives 11 and takes the
                    // stored-procedure path. A non-numeric version throws here and ends up in err.
                    string ver = GetDBVerion();
                    if (Convert.ToInt32(ver.Split('.')[0]) <= 9 ||
                        !IsPRExist("pr_insert_pc_price_flow_detail"))
                    {
                        // This path is used for a major version of 9 or lower, or when the stored
                        // procedure is missing. Each detail entity goes through the repository and
                        // is saved before the master is added.
                        this.Repository.Add(details);
                        this.Repository.Save();
                    }
                    else
                    {
                        // Each detail becomes one row, with a field copied into the column of the
                        // same name, so that the stored procedure inserts all rows in a single
                        // round trip.
                        DataTable dt = GetNewDetailTable();
                        foreach (var item in details)
                        {
                            var r = dt.NewRow();
                            r["sheet_no"] = item.sheet_no;
                            r["item_no"] = item.item_no;
                            r["price_type"] = item.price_type;
                            r["start_date"] = item.start_date;
                            r["end_date"] = item.end_date;
                            r["begin_time"] = item.begin_time;
                            r["end_time"] = item.end_time;
                            r["week"] = item.week;
                            r["old_price"] = item.old_price;
                            r["new_price"] = item.new_price;
                            r["discount"] = item.discount;
                            r["buy_qty"] = item.buy_qty;
                            r["limited_qty"] = item.limited_qty;
                            r["stock_qty"] = item.stock_qty;
                            r["dec_rate"] = item.dec_rate;
                            r["memo"] = item.memo;
                            r["old_price1"] = item.old_price1;
                            r["new_price1"] = item.new_price1;
                            r["old_price2"] = item.old_price2;
                            r["new_price2"] = item.new_price2;
                            r["old_price3"] = item.old_price3;
                            r["new_price3"] = item.new_price3;
                            r["old_price4"] = item.old_price4;
                            r["new_price4"] = item.new_price4;
                            r["old_vip1"] = item.old_vip1;
                            r["new_vip1"] = item.new_vip1;
                            r["old_vip2"] = item.old_vip2;
                            r["new_vip2"] = item.new_vip2;
                            r["old_vip3"] = item.old_vip3;
                            r["new_vip3"] = item.new_vip3;
                            r["old_vip4"] = item.old_vip4;
                            r["new_vip4"] = item.new_vip4;
                            r["old_vip5"] = item.old_vip5;
                            r["new_vip5"] = item.new_vip5;
                            r["group_no"] = item.group_no;
                            r["old_base1"] = item.old_base1;
                            r["new_base1"] = item.new_base1;
                            r["old_base2"] = item.old_base2;
                            r["new_base2"] = item.new_base2;
                            r["old_base3"] = item.old_base3;
                            r["new_base3"] = item.new_base3;
                            r["old_base4"] = item.old_base4;
                            r["new_base4"] = item.new_base4;
                            r["old_base5"] = item.old_base5;
                            r["new_base5"] = item.new_base5;
                            r["old_base6"] = item.old_base6;
                            r["new_base6"] = item.new_base6;
                            r["old_base7"] = item.old_base7;
                            r["new_base7"] = item.new_base7;
                            r["old_base8"] = item.old_base8;
                            r["new_base8"] = item.new_base8;
                            r["row_id"] = item.row_id;
                            r["real_qty"] = item.real_qty;
                            r["sub_amt"] = item.sub_amt;
							r["old_price5"] = item.old_price5;
                            r["new_price5"] = item.new_price5;
                            dt.Rows.Add(r);
                        }

                        // TypeName must name the user-defined table type on the server. Repository
                        // is cast to an Entity Framework DbContext to run raw SQL, so an
                        // InvalidCastException is thrown if it is anything else, and that
                        // exception ends up in err.
                        var paras = new SqlParameter[] { 
		                	new SqlParameter("@detail",System.Data.SqlDbType.Structured){Value = dt,TypeName="pc_price_flow_detail"},
		                };
                        ((System.Data.Entity.DbContext)this.Repository).Database.ExecuteSqlCommand("pr_insert_pc_price_flow_detail @detail", paras);
                    }
                    
                }
                // The master is added and saved last, on both detail paths.
                this.Repository.Add(master);
                this.Repository.Save();
                return true;
            }
            catch (Exception ex)
            {
                err = ex.Message;
                return false;
            }

        }

        /// <summary>
        /// Holds one item number with a decimal stock quantity.
        /// </summary>
        protected class tmpStock
        {
            public string item_no { get; set; }
            public decimal stock_qty { get; set; }
        }
    }
}
