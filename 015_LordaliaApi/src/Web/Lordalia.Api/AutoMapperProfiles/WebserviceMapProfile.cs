/*
 * Converts between the flat SdlUserModel and the nested EmployeeSdlUser, which splits the same
 * data into User, Commission and Permission parts. The forward map fills each part by building new
 * objects from the flat source. The reverse map flattens them back by reading each destination
 * field from the matching part. Both maps are registered when the profile is constructed, so they
 * are available wherever AutoMapper loads this profile.
 */
using AutoMapper;
using Infrastructure.Common.Structs;
using Lordalia.Domain.DTOs.Other;

namespace Lordalia.Api.AutoMapperProfiles
{
    /// <summary>
    /// Using Automapper to map models
    /// </summary>
    public class WebserviceMapProfile : Profile
    {
        /// <summary>
        /// All mapping rules are declared here in the constructor, which is how an AutoMapper
        /// Profile registers its maps; adding a field to either model means extending both maps
        /// below so the round trip stays symmetric.
        /// </summary>
        public WebserviceMapProfile()
        {
            #region ::::: Map SdlUserModel To EmployeeSdlUser and VV :::::
            // Flat to nested: User gets a fresh SdlUserModel built only from the listed
            // properties, so any property left out of the initializer, such as the commission
            // fields or AuthApps, keeps its default value on dest.User. The commission values go
            // into Commission instead, with the two percentages cast to double?. AuthApps is cast
            // to int and stored in Permission.
            CreateMap<Infrastructure.Common.Models.SdlUserModel, EmployeeSdlUser>()
           .ForMember(dest => dest.User, opts => opts.MapFrom(src => new Infrastructure.Common.Models.SdlUserModel
           {
               UserID = src.UserID,
               Firstname = src.Firstname,
               Lastname = src.Lastname,
               LoginName = src.LoginName,
               IsSuperUser = src.IsSuperUser,
               IsActive = src.IsActive,
               LoginPassword = src.LoginPassword,
               DashboardItems = src.DashboardItems,
               RefreshSpeed = src.RefreshSpeed,
               FloatControl = src.FloatControl,
               WebHomePageID = src.WebHomePageID,
               TimeAndAttendance = src.TimeAndAttendance,
               CalendarTheme = src.CalendarTheme,
               CellSize = src.CellSize,
               TCsAccepted = src.TCsAccepted,
               AutoLogout = src.AutoLogout,
               CellNumber = src.CellNumber,
               CellCountryCode = src.CellCountryCode,
               PerHourRate = src.PerHourRate

           }))
           .ForMember(dest => dest.Commission, opts => opts.MapFrom(src => new EmployeeSdlUser.EmployeeCommission
           {
               CommCalculateExclTaxes = src.CommCalculateExclTaxes,
               CommDeductCCPerc = (double?)src.CommDeductCCPerc,
               CommPercOnPosSales = (double?)src.CommPercOnPosSales
           }))
            .ForMember(dest => dest.Permission, opts => opts.MapFrom(src => new EmployeeSdlUser.EmployeePermission
            {
                 AuthApps = (int)src.AuthApps
            }));

            // Nested to flat: each listed destination property is read from the matching nested
            // part, so a value stored in EmployeeSdlUser.Commission or Permission ends up back on
            // the flat model. For example, Commission.CommDeductCCPerc of 2.5 becomes
            // CommDeductCCPerc 2.5 on the result. Adding a new user field needs a matching
            // ForMember line here as well as an entry in the forward initializer.
            CreateMap<EmployeeSdlUser, Infrastructure.Common.Models.SdlUserModel>()
                .ForMember(dest => dest.UserID, opts => opts.MapFrom(src => src.User.UserID))
                .ForMember(dest => dest.Firstname, opts => opts.MapFrom(src => src.User.Firstname))
                .ForMember(dest => dest.Lastname, opts => opts.MapFrom(src => src.User.Lastname))
                .ForMember(dest => dest.LoginName, opts => opts.MapFrom(src => src.User.LoginName))
                .ForMember(dest => dest.IsSuperUser, opts => opts.MapFrom(src => src.User.IsSuperUser))
                .ForMember(dest => dest.PerHourRate, opts => opts.MapFrom(src => src.User.PerHourRate))
                .ForMember(dest => dest.IsActive, opts => opts.MapFrom(src => src.User.IsActive))
                .ForMember(dest => dest.LoginPassword, opts => opts.MapFrom(src => src.User.LoginPassword))
                .ForMember(dest => dest.DashboardItems, opts => opts.MapFrom(src => src.User.DashboardItems))
                .ForMember(dest => dest.RefreshSpeed, opts => opts.MapFrom(src => src.User.RefreshSpeed))
                .ForMember(dest => dest.FloatControl, opts => opts.MapFrom(src => src.User.FloatControl))
                .ForMember(dest => dest.WebHomePageID, opts => opts.MapFrom(src => src.User.WebHomePageID))
                .ForMember(dest => dest.TimeAndAttendance, opts => opts.MapFrom(src => src.User.TimeAndAttendance))
                .ForMember(dest => dest.TCsAccepted, opts => opts.MapFrom(src => src.User.TCsAccepted))
                .ForMember(dest => dest.CellSize, opts => opts.MapFrom(src => src.User.CellSize))
                .ForMember(dest => dest.AutoLogout, opts => opts.MapFrom(src => src.User.AutoLogout))
                .ForMember(dest => dest.CellNumber, opts => opts.MapFrom(src => src.User.CellNumber))
                .ForMember(dest => dest.CellCountryCode, opts => opts.MapFrom(src => src.User.CellCountryCode))
                  .ForMember(dest => dest.CommCalculateExclTaxes, opts => opts.MapFrom(src => src.Commission.CommCalculateExclTaxes))
                .ForMember(dest => dest.CommDeductCCPerc, opts => opts.MapFrom(src => src.Commission.CommDeductCCPerc))
                  .ForMember(dest => dest.CommPercOnPosSales, opts => opts.MapFrom(src => src.Commission.CommPercOnPosSales))
               .ForMember(dest => dest.AuthApps, opts => opts.MapFrom(src => src.Permission.AuthApps));
            #endregion
        }



    }
}
