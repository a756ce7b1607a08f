/*
 * Registers the AutoMapper map that builds a LoginSession from a DataRow, taking token, date, role
 * and ids from columns and deriving a status from the token.
 */
using AutoMapper;
using Lordalia.Domain.DTOs.Other;
using System.Data;

namespace Lordalia.Api.AutoMapperProfiles;
/// <summary>
/// LoginSession Data Profile
/// </summary>
public sealed class LoginSessionDataProfile : Profile
{
    /// <summary>
    /// LoginSession data profile constructor
    /// </summary>
    public LoginSessionDataProfile()
    {
        // SessionStatus is "Failed" when the Token column's text matches Guid.Empty's text and
        // "Successful" otherwise. Identity and SessionTokenName are ignored, so they keep their
        // defaults unless set after mapping. The Convert calls accept any convertible value, such
        // as a long or numeric string, which a direct cast would reject.
        CreateMap<DataRow, LoginSession>()
            .ForMember(dest => dest.SessionToken, opts => opts.MapFrom(src => src["Token"].ToString()))
            .ForMember(dest => dest.SessionDateTime, opts => opts.MapFrom(src => Convert.ToDateTime(src["sessionCurrDate"])))
            .ForMember(dest => dest.Identity, opts => opts.Ignore())
            .ForMember(dest => dest.Role, opts => opts.MapFrom(src => src["Role"].ToString()))
            .ForMember(dest => dest.SessionTokenName, opts => opts.Ignore())
            .ForMember(dest => dest.SessionStatus, opts => opts.MapFrom(src => src["Token"].ToString() == Guid.Empty.ToString() ? "Failed" : "Successful"))
            .ForMember(dest => dest.SessionLordaliaUserID, opts => opts.MapFrom(src => Convert.ToInt32(src["SessionLordaliaUserID"])))
            .ForMember(dest => dest.SessionLordaliaVenueID, opts => opts.MapFrom(src => Convert.ToInt32(src["SessionLordaliaVenueID"])));
    }
}
