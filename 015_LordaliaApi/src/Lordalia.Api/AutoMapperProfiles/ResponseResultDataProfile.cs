using AutoMapper;
using Lordalia.Domain.DTOs.Other;
using System.Data;

namespace Lordalia.Api.AutoMapperProfiles;

/// <summary>
/// ResponseResult Data Profile: the [output] row the directory procedures answer with
/// </summary>
public sealed class ResponseResultDataProfile : Profile
{
    /// <summary>
    /// ResponseResult data profile constructor
    /// </summary>
    public ResponseResultDataProfile()
    {
        CreateMap<DataRow, ResponseResult>()
            .ForMember(dest => dest.Id, opts => opts.MapFrom(src => Convert.ToInt32(src["output"])))
            .ForMember(dest => dest.Description, opts => opts.MapFrom(src => Convert.ToInt32(src["output"]) == 1 ? "Successful" : "Failed"));
    }
}
