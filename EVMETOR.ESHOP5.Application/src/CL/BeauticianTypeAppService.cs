/*
 * Reads beautician types from a repository that each service instance creates, and maps them to
 * DTOs with number, name and memo. The keyed Find rejects a blank number. A number with no match
 * still returns a plain Result whose Data is null.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using System.Collections.Generic;
namespace EVMETOR.ESHOP5.Application.CL
{
    public partial class BeauticianTypeAppService
    {
        private readonly EvmetorRepository _evmetorRepository;

        public BeauticianTypeAppService()
        {
            _evmetorRepository = new EvmetorRepository();
        }

        public Result<BeauticianTypeDTO> Find(string typeNo)
        {
            if (string.IsNullOrWhiteSpace(typeNo))
            {
                return new Result<BeauticianTypeDTO>(StateCode.InvalidParameter, string.Format(Message.ArgNull, "typeNo"));
            }

            var typeInfo = _evmetorRepository.t_cl_beautician_type.Find(typeNo);
            return new Result<BeauticianTypeDTO>
            {
                Data = typeInfo == null ? null : ToDto(typeInfo)
            };
        }


        /// <summary>
        /// ToDto is a method group, which cannot become an expression tree, so Enumerable.Select
        /// applies: every row is loaded and mapped in memory, and an empty table yields an empty
        /// list.
        /// </summary>
        public List<BeauticianTypeDTO> Find()
        {
            var result = _evmetorRepository.t_cl_beautician_type.Select(ToDto).ToList();
            return result;
        }

        #region 映射
        // 转成 DTO
        private static BeauticianTypeDTO ToDto(Entity.t_cl_beautician_type entity)
        {
            return new BeauticianTypeDTO
            {
                type_no = entity.type_no,
                type_name = entity.type_name,
                memo = entity.memo
            };
        }
        #endregion
    }
}
