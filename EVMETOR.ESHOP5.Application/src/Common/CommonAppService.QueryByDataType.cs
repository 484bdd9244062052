/*
 * Returns one page of id/name pairs for a lookup list, chosen by the dataType key. Each branch
 * filters one table on a substring match against its code or name, counts every match into total,
 * orders by the code, and projects the requested page into BaseCodeDTO objects. The "year" branch
 * instead takes distinct year values from the item table and gives empty ones a placeholder id and
 * name. Any unknown dataType returns an empty list with total set to 0.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Common {
    public partial class CommonAppService : BaseAppService {
        /// <summary>
        /// pageIndex is 1-based: with pageIndex 3 and pageSize 20 each branch skips 40 rows and
        /// returns rows 41 to 60 of the ordered matches.
        /// </summary>
        public List<BaseCodeDTO> QueryByDataType(string query, string dataType, string currentOperId, int pageIndex, int pageSize, out int total) {
            var list = new List<BaseCodeDTO>();
            if (dataType == "cls") {
                // Only classes whose code is exactly two characters long are offered, so longer
                // codes never appear here even when they match the query.
                var q = Repository.t_bd_item_cls.AsQueryable().Where(e => (e.item_clsno.Contains(query) || e.item_clsname.Contains(query)) && e.item_clsno.Length == 2);
                // Counted before Skip/Take, so total is the full match count the caller needs for
                // paging, not the size of the returned page.
                total = q.Count();
                // Ordering by the code before paging keeps page boundaries stable between calls.
                var data = q.OrderBy(e => e.item_clsno).Skip((pageIndex - 1) * pageSize).Take(pageSize);
                list = data.Select(e => new BaseCodeDTO {
                    id = e.item_clsno,
                    name = e.item_clsname
                }).ToList();
                return list;
            } else if (dataType == "brand") {
                var q = Repository.t_bd_item_brand.AsQueryable().Where(e => e.item_brand.Contains(query) || e.item_brandname.Contains(query));
                total = q.Count();
                var data = q.OrderBy(e => e.item_brand).Skip((pageIndex - 1) * pageSize).Take(pageSize);
                list = data.Select(e => new BaseCodeDTO {
                    id = e.item_brand,
                    name = e.item_brandname
                }).ToList();
                return list;
            } else if (dataType == "year") {
                // Years have no table of their own here, so the list is built from the distinct
                // year_no values on item records, and total counts distinct years rather than
                // items.
                var q = Repository.t_bd_item_info.AsQueryable().Where(e => e.year_no.Contains(query)).Select(e => e.year_no).Distinct();
                total = q.Count();
                var data = q.OrderBy(e => e).Skip((pageIndex - 1) * pageSize).Take(pageSize);
                list = data.Select(e => new BaseCodeDTO {
                    id = e,
                    name = e
                }).ToList();
                // Runs after the page is fetched, so a null or empty year still takes its place in
                // the ordering and paging and is only relabelled in the returned objects.
                foreach (var item in list){
                    if (string.IsNullOrEmpty(item.id))
                    {
                        // A fixed marker id replaces the missing year so the entry still has a
                        // non-empty id.
                        item.id = "[NULL]";
                        item.name = "[空值]";
                    }
                }
                return list;
            } else if (dataType == "season") {
                var q = Repository.t_bd_season_code.AsQueryable().Where(e => e.season_id.Contains(query) || e.season_name.Contains(query));
                total = q.Count();
                var data = q.OrderBy(e => e.season_id).Skip((pageIndex - 1) * pageSize).Take(pageSize);
                list = data.Select(e => new BaseCodeDTO {
                    id = e.season_id,
                    name = e.season_name
                }).ToList();
                return list;
            } else if (dataType == "color") {
                var q = Repository.t_bd_color_code.AsQueryable().Where(e => e.color_id.Contains(query) || e.color_name.Contains(query));
                total = q.Count();
                var data = q.OrderBy(e => e.color_id).Skip((pageIndex-1)*pageSize).Take(pageSize);
                list = data.Select(e => new BaseCodeDTO {
                    id = e.color_id,
                    name = e.color_name
                }).ToList();
                return list;
            } else if (dataType == "size") {
                // Queried straight off the repository member, without AsQueryable, but with the
                // same filter, count, order and paging steps as the branches above.
                var q = Repository.t_bd_size_code.Where(e => e.size_id.Contains(query) || e.size_name.Contains(query));
                total = q.Count();
                var data = q.OrderBy(e => e.size_id).Skip((pageIndex - 1) * pageSize).Take(pageSize);
                list = data.Select(e => new BaseCodeDTO {
                    id = e.size_id,
                    name = e.size_name
                }).ToList();
                return list;
            } else if (dataType == "fabric") {
                var q = Repository.t_bd_fabric_code.Where(f => f.fabric_id.Contains(query) || f.fabric_name.Contains(query));
                total = q.Count();
                var data = q.OrderBy(e => e.fabric_id).Skip((pageIndex - 1) * pageSize).Take(pageSize);
                list = data.Select(e => new BaseCodeDTO {
                    id = e.fabric_id,
                    name = e.fabric_name
                }).ToList();
                return list;
            } else if (dataType == "pricefeature") {
                var q = Repository.t_bd_price_feature_code.Where(f => f.price_feature_id.Contains(query) || f.price_feature_name.Contains(query));
                total = q.Count();
                var data = q.OrderBy(e => e.price_feature_id).Skip((pageIndex - 1) * pageSize).Take(pageSize);
                list = data.Select(e => new BaseCodeDTO {
                    id = e.price_feature_id,
                    name = e.price_feature_name
                }).ToList();
                return list;
            } else if (dataType == "agegroup") {
                var q = Repository.t_bd_age_group.Where(f => f.age_id.Contains(query) || f.age_name.Contains(query));
                total = q.Count();
                var data = q.OrderBy(e => e.age_id).Skip((pageIndex - 1) * pageSize).Take(pageSize);
                list = data.Select(e => new BaseCodeDTO {
                    id = e.age_id,
                    name = e.age_name
                }).ToList();
                return list;
            } else {
                // An unrecognised dataType matches no branch, so the caller gets the empty list
                // created at the start and a total of 0.
                total = 0;
                return list;
            }
        }
    }
}
