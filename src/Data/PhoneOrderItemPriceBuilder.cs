/*
 * Defines the columns of the PhoneOrderItemPrice table, named through
 * BaseNameCompatibility.TableNames. Every column is NOT NULL, so each price row needs a cart item
 * id, customer id, unit price, fingerprint and creation time.
 */
using FluentMigrator.Builders.Create.Table;
using MelveVo.Plugin.Misc.PhoneAndManualOrders.Domain;
using Nop.Data.Extensions;
using Nop.Data.Mapping.Builders;
using MapColumns = MelveVo.Plugin.Misc.PhoneAndManualOrders.Data.PluginResources.PhoneOrderItemPriceBuilder.Columns;

namespace MelveVo.Plugin.Misc.PhoneAndManualOrders.Data
{
    public class PhoneOrderItemPriceBuilder : NopEntityBuilder<PhoneOrderItemPrice>
    {
        public override void MapEntity(CreateTableExpressionBuilder table)
        {
            // Fingerprint allows at most 64 characters and UnitPrice keeps four decimal places.
            table
                .WithColumn(MapColumns.ShoppingCartItemId).AsInt32().NotNullable()
                .WithColumn(MapColumns.CustomerId).AsInt32().NotNullable()
                .WithColumn(MapColumns.UnitPrice).AsDecimal(18, 4).NotNullable()
                .WithColumn(MapColumns.Fingerprint).AsString(64).NotNullable()
                .WithColumn(MapColumns.CreatedOnUtc).AsDateTime2().NotNullable();
        }
    }
}
