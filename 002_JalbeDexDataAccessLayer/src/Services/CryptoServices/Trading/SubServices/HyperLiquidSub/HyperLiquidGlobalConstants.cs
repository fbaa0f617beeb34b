namespace JalbeDex.DataAccessLayer;

/// <summary>
/// Hidden string table HyperLiquidTradeSubService reads as GlobalConstants.vk.X; each member is declared with no text.
/// </summary>
internal static class GlobalConstants
{
    /// <summary>
    /// Callers reach every entry by member name as GlobalConstants.vk.X, so renaming one breaks
    /// those reads at compile time rather than changing any text sent.
    /// </summary>
    internal static class vk
    {
        /// <summary>
        /// Expression-bodied getters evaluate on each read and keep no field, so there is no state
        /// here to initialize or reset.
        /// </summary>
        public static string 걌걈 => string.Empty;
        public static string 걚걃 => string.Empty;
        public static string 걚걳 => string.Empty;
        public static string 걚겷 => string.Empty;
        public static string 걝겳 => string.Empty;
        public static string 걯겏 => string.Empty;
        public static string 겒걭 => string.Empty;
        public static string 겔갼 => string.Empty;
        public static string 겔걀 => string.Empty;
        public static string 겔걆 => string.Empty;
        public static string 겔걋 => string.Empty;
        public static string 겔걌 => string.Empty;
        public static string 겔걏 => string.Empty;
        public static string 겔걑 => string.Empty;
        public static string 겔걜 => string.Empty;
        public static string 겔걝 => string.Empty;
        public static string 겔걥 => string.Empty;
        public static string 겔걪 => string.Empty;
        public static string 겔걭 => string.Empty;
        public static string 겔거 => string.Empty;
        public static string 겔걲 => string.Empty;
        public static string 겔걳 => string.Empty;
        public static string 겔건 => string.Empty;
        public static string 겔걼 => string.Empty;
        public static string 겔것 => string.Empty;
        public static string 겔겈 => string.Empty;
        public static string 겔겍 => string.Empty;
        public static string 겔겎 => string.Empty;
        public static string 겔겔 => string.Empty;
        public static string 겔겗 => string.Empty;
        public static string 겔겙 => string.Empty;
        public static string 겔겜 => string.Empty;
        public static string 겔겝 => string.Empty;
        public static string 겔겣 => string.Empty;
        public static string 겔겧 => string.Empty;
        public static string 겔겫 => string.Empty;
        public static string 겔겯 => string.Empty;
        public static string 겔겱 => string.Empty;
        public static string 겔겳 => string.Empty;
        public static string 겔겵 => string.Empty;
        public static string 겔겶 => string.Empty;
        public static string 겔겷 => string.Empty;
    }
}
