/*
 * Defines the AutoMapper profile that maps the plugin's settings to its admin configuration model
 * and back. Order 0 sets its place among the mapper profiles.
 */
using AutoMapper;
using MelveVo.Plugin.Misc.BrotliCompression.Models;
using Nop.Core.Infrastructure.Mapper;

namespace MelveVo.Plugin.Misc.BrotliCompression.Mapper
{
    /// <summary>
    /// Represents an AutoMapper configuration for admin area
    /// </summary>
    public class AdminMapperConfiguration : Profile, IOrderedMapperProfile
    {
        /// <summary>
        /// Ctor
        /// </summary>
        public AdminMapperConfiguration()
        {
           
            // Mapping settings to the model leaves StoreUrl, LicenseStatus and
            // UseResponseCompression unset, so the caller has to fill them in after mapping.
            CreateMap<BrotliCompressionSettings, ConfigureModel>()
                .ForMember(dest => dest.StoreUrl, mo => mo.Ignore())
                .ForMember(dest => dest.LicenseStatus, mo => mo.Ignore())
                .ForMember(dest => dest.UseResponseCompression, mo => mo.Ignore());
                           

            // The reverse map has no overrides, so AutoMapper copies matching-name properties back
            // onto the settings.
            CreateMap<ConfigureModel, BrotliCompressionSettings>();


        }

        #region Properties

        /// <summary>
        /// Order of this mapper implementation
        /// </summary>
        public int Order => 0;

        #endregion
    }
}
