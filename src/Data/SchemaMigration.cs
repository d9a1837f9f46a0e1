/*
 * Builds the plugin's schema on install: Up clears leftover plugin tables, creates both tables
 * from their entity types and adds indexes, while Down drops them through the same helper.
 */
using FluentMigrator;
using MelveVo.Plugin.Misc.PhoneAndManualOrders.Domain;
using Nop.Data.Extensions;
using Nop.Data.Migrations;

namespace MelveVo.Plugin.Misc.PhoneAndManualOrders.Data;

[NopMigration("2026/09/16 10:00:00:4185273", "MelveVo.PhoneAndManualOrders base schema", MigrationProcessType.Installation)]
public class SchemaMigration : Migration
{
    public override void Up()
    {
        // Dropping first lets Up rerun over tables left by an earlier install.
        DropPluginTables();

        Create.TableFor<PhoneOrder>();
        Create.TableFor<PhoneOrderItemPrice>();

        // Unique, so each OrderId maps to at most one PhoneOrder row.
        Create.Index("IX_PhoneOrder_OrderId").OnTable(nameof(PhoneOrder)).OnColumn(nameof(PhoneOrder.OrderId)).Ascending().WithOptions().Unique();
        Create.Index("IX_PhoneOrder_StoreId").OnTable(nameof(PhoneOrder)).OnColumn(nameof(PhoneOrder.StoreId)).Ascending();
        Create.Index("IX_PhoneOrderItemPrice_CompositeKey").OnTable(nameof(PhoneOrderItemPrice)).OnColumn(nameof(PhoneOrderItemPrice.ShoppingCartItemId)).Ascending();
    }

    public override void Down()
    {
        DropPluginTables();
    }

    private void DropPluginTables()
    {
        // Tables whose Id column is absent are skipped, so this also runs on a fresh database.
        if (Schema.Table(nameof(PhoneOrderItemPrice)).Column("Id").Exists())
            Delete.Table(nameof(PhoneOrderItemPrice));

        if (Schema.Table(nameof(PhoneOrder)).Column("Id").Exists())
            Delete.Table(nameof(PhoneOrder));
    }
}
