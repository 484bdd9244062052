/*
 * Declares ItemDetailDTO, deriving from Core.BaseBusinessDetailDTO and adding no members.
 */
namespace EVMETOR.ESHOP5.Application.Bas
{
    public class ItemDetailDTO : Core.BaseBusinessDetailDTO
    {
    }
}
