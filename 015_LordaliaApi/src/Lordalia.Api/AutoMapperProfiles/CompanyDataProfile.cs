/*
 * Registers the AutoMapper map that reads a Company from the current row of an IDataReader, using
 * the cmpCode, cmpName and cmpActive columns.
 */
using AutoMapper;
using Lordalia.Domain.DTOs.Admin;
using System.Data;

namespace Lordalia.Api.AutoMapperProfiles;

/// <summary>
/// CompanyDataProfile class
/// </summary>
public sealed class CompanyDataProfile : Profile
{
    /// <summary>
    /// CompanyDataProfile Contructor
    /// </summary>
    public CompanyDataProfile()
    {
        // Values come from the reader's current row, so the caller must already have advanced it
        // with Read; cmpCode and cmpActive must return Int32 for the casts to succeed.
        CreateMap<IDataReader, Company>()
            .ForMember(dest => dest.Code, opts => opts.MapFrom(src => (int)src["cmpCode"]))
            .ForMember(dest => dest.Name, opts => opts.MapFrom(src => src["cmpName"].ToString()))
            .ForMember(dest => dest.IsActive, opts => opts.MapFrom(src => (int)src["cmpActive"]));
    }
}
