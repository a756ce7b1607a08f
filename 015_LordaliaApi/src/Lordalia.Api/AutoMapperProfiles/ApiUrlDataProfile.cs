/*
 * Registers the AutoMapper map that turns a DataRow into an ApiUrl, copying apiName, apiValue and
 * keyValue as strings and apiCode and cmpCode as ints.
 */
using AutoMapper;
using Lordalia.Domain.DTOs.Admin;
using System.Data;

namespace Lordalia.Api.AutoMapperProfiles;

/// <summary>
/// ApiUrlDataProfile class
/// </summary>
public sealed class ApiUrlDataProfile : Profile
{
    /// <summary>
    /// ApiUrlDataProfile class constructor
    /// </summary>
    public ApiUrlDataProfile()
    {
        // apiCode and cmpCode are unboxed with a direct cast, so those columns must hold boxed
        // Int32 values; any other type, DBNull included, makes the cast throw.
        CreateMap<DataRow, ApiUrl>()
            .ForMember(dest => dest.ApiName, opts => opts.MapFrom(src => src["apiName"].ToString()))
            .ForMember(dest => dest.ApiCode, opts => opts.MapFrom(src => (int)src["apiCode"]))
            .ForMember(dest => dest.ApiValue, opts => opts.MapFrom(src => src["apiValue"].ToString()))
            .ForMember(dest => dest.KeyValue, opts => opts.MapFrom(src => src["keyValue"].ToString()))
            .ForMember(dest => dest.CompanyCode, opts => opts.MapFrom(src => (int)src["cmpCode"]));
    }
}
