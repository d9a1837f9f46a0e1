/*
 * Exposes fixed plugin metadata as static members: an integer constant, five string properties and
 * a DateTime property.
 */
using System;

namespace MelveVo.Plugin.Misc.PhoneAndManualOrders
{
    public static class PluginLog
    {
        /// <summary>
        /// As a const, its value is copied into any assembly that reads it, so those assemblies
        /// need rebuilding after a change.
        /// </summary>
        public const int ReleaseVersion = 104;
        
        public static string SystemName => "PLACEHOLDER_SYSTEM_NAME";

        public static string SystemName2 => "PLACEHOLDER_SYSTEM_NAME_2";

        public static string SystemName3 => "PLACEHOLDER_SYSTEM_NAME_3";

        public static string SystemName2All => "PLACEHOLDER_SYSTEM_NAME_2_ALL";

        public static string Folder => "PLACEHOLDER_FOLDER";

        /// <summary>
        /// Builds a new DateTime on each read.
        /// </summary>
        public static DateTime NopCommerceReleaseDate => new(2022, 01, 05);
    }
}
