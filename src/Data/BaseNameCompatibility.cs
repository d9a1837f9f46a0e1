using MelveVo.Plugin.Misc.PhoneAndManualOrders.Domain;
using Nop.Data.Mapping;
using System;
using System.Collections.Generic;
using MapTableNames = MelveVo.Plugin.Misc.PhoneAndManualOrders.Data.PluginResources.BaseNameCompatibility.TableNames;

namespace MelveVo.Plugin.Misc.PhoneAndManualOrders.Data
{
    /// <summary>
    /// Represents a name compatibility between the database table and application table
    /// </summary>
    public class BaseNameCompatibility : INameCompatibility
    {
        /// <summary>
        /// Gets a dictionary of table names (key - type, value - table name)
        /// </summary>
        public Dictionary<Type, string> TableNames => new()
        {
            { typeof(PhoneOrder), MapTableNames.PhoneOrder },
            { typeof(PhoneOrderItemPrice), MapTableNames.PhoneOrderItemPrice },
        };

        /// <summary>
        /// Gets a dictionary of column names (key - the table and its property name, value - the column name)
        /// </summary>
        public Dictionary<(Type, string), string> ColumnName => new()
        {
        };
    }
}
