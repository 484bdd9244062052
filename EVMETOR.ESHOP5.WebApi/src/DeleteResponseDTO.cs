/*
 * Response type for delete calls; adds no members to BaseResponseDTO.
 */
namespace EVMETOR.ESHOP5.WebApi
{
    public class DeleteResponseDTO : BaseResponseDTO
    {
        public DeleteResponseDTO()
        {
        }
    }
}
