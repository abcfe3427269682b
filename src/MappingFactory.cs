using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Reflection;

namespace PELTANIX.Common.DataMapper
{
    /// <summary>
    /// Hands out the mapper registered under a name.
    /// </summary>
    public static class MappingFactory
    {
        private static readonly HashSet<string> MapperNames = new HashSet<string>
        {
            "ProjectDetailsMapper", "EnvironmentDetailsMapper", "ServerDetailsMapper", "ReleaseDetailsMapper",
            "AppPoolMapper", "VirtualDirectoryMapper", "ExecuteDBScriptsMapper", "DeployReportMapper",
            "AppSettingsMapper", "ConnStringSettingsMapper", "ReplaceStringSettingsMapper", "EndpointSettingsMapper",
            "WinServiceMapper", "ExeBatMsiFileInstallingMapper", "CopyingFilesSettingsMapper", "EmailSettingDetailsMapper",
        };

        /// <summary>
        /// Creates the mapper registered under the name.
        /// </summary>
        /// <param name="mapperName">The mapper name.</param>
        /// <returns>The mapper</returns>
        public static DataSetMapper CreateMapper(string mapperName)
        {
            if (!MapperNames.Contains(mapperName))
                throw new ArgumentException("No mapper is registered under the name " + mapperName + ".", nameof(mapperName));
            return new DataSetMapper();
        }
    }

    /// <summary>
    /// Builds an entity from the first row of the first table of a DataSet.
    /// </summary>
    public class DataSetMapper
    {
        /// <summary>
        /// Fills a new T's public properties from the same-named columns, in any case, of the first
        /// row; each value is converted to the property's type. No row gives the default of T.
        /// </summary>
        /// <param name="dataSet">The data set.</param>
        /// <returns>The entity</returns>
        public T ToDomainObject<T>(DataSet dataSet) where T : new()
        {
            DataTable table = dataSet.Tables[0];
            if (table.Rows.Count == 0)
                return default(T);
            T entity = new T();
            foreach (PropertyInfo property in typeof(T).GetProperties())
            {
                int column = table.Columns.IndexOf(property.Name);
                if (column < 0 || !property.CanWrite || table.Rows[0].IsNull(column))
                    continue;
                Type type = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
                property.SetValue(entity, Convert.ChangeType(table.Rows[0][column], type, CultureInfo.InvariantCulture));
            }
            return entity;
        }
    }
}
