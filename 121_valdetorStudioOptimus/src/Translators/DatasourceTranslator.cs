/*
 * Converts datasource records field by field between the stored row TblGatewayDatasource and the
 * gateway model Datasource. The two shapes differ in how they hold CreatedBy and DatasourceType.
 * The row keeps both as strings, while the model uses a GUID and an enum, and
 * DatasourceTypeEnumHelper converts the type in each direction.
 */
using valdetor.DatabaseRepository.Models;
using System;
using System.Linq;

namespace valdetor.Studio.Optimus.Translators
{
    public static class DatasourceTranslator
    {
        /// <summary>
        /// Model to row: CreatedBy becomes the GUID's string form. RunhoursJson is not set here, so
        /// it keeps whatever TblGatewayDatasource initializes it to.
        /// </summary>
        public static TblGatewayDatasource Translate(valdetor.Gateway.Models.Datasource.Datasource from)
        {
            return new TblGatewayDatasource()
            {
                CreatedBy = from.CreatedBy.ToString(),
                DatasourceId = from.DatasourceId,
                DatasourceName = from.DatasourceName,
                DatasourceSettings = from.DatasourceSettings,
                DatasourceType = valdetor.Gateway.Models.EnumHelpers.DatasourceTypeEnumHelper.ConvertToString(from.DatasourceType),
                DateCreated = from.DateCreated,
                DateModified = from.DateModified,
                Description = from.Description,
                LocalTimezoneId = from.LocalTimeZoneId,
                MachineName = from.MachineName,
                TenantId = from.TenantId
            };
        }

        public static valdetor.Gateway.Models.Datasource.Datasource Translate(TblGatewayDatasource from)
        {
            // Rejects rows without settings before building anything. Every caller in
            // DatasourceService sits inside a try block and reports this as a failed response.
            if (from.DatasourceSettings == null) {
                throw new ArgumentNullException("from.DatasourceSettings");
            }

            return new valdetor.Gateway.Models.Datasource.Datasource()
            {
                CreatedBy = Guid.TryParse(from.CreatedBy, out var guid) ? guid : Guid.Empty,
                DatasourceId = from.DatasourceId,
                DatasourceName = from.DatasourceName,
                DatasourceSettings = from.DatasourceSettings,
                DatasourceType = valdetor.Gateway.Models.EnumHelpers.DatasourceTypeEnumHelper.ConvertFromString(from.DatasourceType),
                DateCreated = from.DateCreated,
                DateModified = from.DateModified,
                Description = from.Description,
                LocalTimeZoneId = from.LocalTimezoneId,
                MachineName = from.MachineName,
                TenantId = from.TenantId
            };
        }
    }
}
