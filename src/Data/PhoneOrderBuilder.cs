/*
 * Defines the columns of the PhoneOrder table, whose name comes from the PhoneOrder entry in
 * BaseNameCompatibility.TableNames. Each column name is read from the PluginResources constants,
 * and its type and nullability follow the matching PhoneOrder property, so a property change needs
 * a matching change here.
 */
using FluentMigrator.Builders.Create.Table;
using MelveVo.Plugin.Misc.PhoneAndManualOrders.Domain;
using Nop.Data.Extensions;
using Nop.Data.Mapping.Builders;
using MapColumns = MelveVo.Plugin.Misc.PhoneAndManualOrders.Data.PluginResources.PhoneOrderBuilder.Columns;

namespace MelveVo.Plugin.Misc.PhoneAndManualOrders.Data
{
    public class PhoneOrderBuilder : NopEntityBuilder<PhoneOrder>
    {
        /// <summary>
        /// OrderTotal is decimal(18,4), so it keeps four decimal places, and AdminComment asks for
        /// the largest string size by passing int.MaxValue.
        /// </summary>
        public override void MapEntity(CreateTableExpressionBuilder table)
        {
            // PaymentModeId, OrderTotal and MarkAsPaid default to 0, 0 and false, so an insert
            // that omits them still meets NOT NULL; the five nullable columns match the string,
            // int? and DateTime? properties.
            table
                .WithColumn(MapColumns.PhoneOrderGuid).AsGuid().NotNullable()
                .WithColumn(MapColumns.CustomerId).AsInt32().NotNullable()
                .WithColumn(MapColumns.StoreId).AsInt32().NotNullable()
                .WithColumn(MapColumns.CreatedByCustomerId).AsInt32().NotNullable()
                .WithColumn(MapColumns.StatusId).AsInt32().NotNullable()
                .WithColumn(MapColumns.PaymentModeId).AsInt32().NotNullable().WithDefaultValue(0)
                .WithColumn(MapColumns.PaymentMethodSystemName).AsString(400).Nullable()
                .WithColumn(MapColumns.OrderId).AsInt32().Nullable()
                .WithColumn(MapColumns.OrderTotal).AsDecimal(18, 4).NotNullable().WithDefaultValue(0)
                .WithColumn(MapColumns.MarkAsPaid).AsBoolean().NotNullable().WithDefaultValue(false)
                .WithColumn(MapColumns.AdminComment).AsString(int.MaxValue).Nullable()
                .WithColumn(MapColumns.LinkSentOnUtc).AsDateTime2().Nullable()
                .WithColumn(MapColumns.LinkExpiresOnUtc).AsDateTime2().Nullable()
                .WithColumn(MapColumns.CreatedOnUtc).AsDateTime2().NotNullable()
                .WithColumn(MapColumns.UpdatedOnUtc).AsDateTime2().NotNullable();
        }
    }
}
