namespace d {
    /// <summary>
    /// The members of the hidden string table that the code calls, declared with no text behind them.
    /// </summary>
    internal partial class bs {
        /// <summary>
        /// Holds 998 slots that nothing in this class ever fills, so every entry stays null.
        /// </summary>
        private static readonly string?[] bxe = new string?[998];

        /// <summary>
        /// Ignores all three arguments and always returns an empty string, so no index, start or
        /// length can fail here.
        /// </summary>
        private static string bxf(int index, int start, int length) => string.Empty;

        /// <summary>
        /// Every accessor below returns an empty string, so callers that show, compare or
        /// concatenate these results get no text, and an emptiness check on any of them always
        /// succeeds.
        /// </summary>
        public static string 걘걘() => string.Empty;
        public static string 걘겢() => string.Empty;
        public static string 걝갼() => string.Empty;
        public static string 걝갿() => string.Empty;
        public static string 걝걏() => string.Empty;
        public static string 걝걜() => string.Empty;
        public static string 걝걭() => string.Empty;
        public static string 걝거() => string.Empty;
        public static string 걝걲() => string.Empty;
        public static string 걝걼() => string.Empty;
        public static string 걝걿() => string.Empty;
        public static string 걝겚() => string.Empty;
        public static string 걝겣() => string.Empty;
        public static string 걝겧() => string.Empty;
        public static string 걝겯() => string.Empty;
        public static string 걝겳() => string.Empty;
        public static string 걝겵() => string.Empty;
        public static string 걝겷() => string.Empty;
        public static string 걯검() => string.Empty;
        public static string 겒걌() => string.Empty;
        public static string 겒걘() => string.Empty;
        public static string 겒걚() => string.Empty;
        public static string 겒걝() => string.Empty;
        public static string 겒거() => string.Empty;
        public static string 겒겒() => string.Empty;
        public static string 겒겛() => string.Empty;
        public static string 겒겜() => string.Empty;
        public static string 겒겟() => string.Empty;
        public static string 겜걛() => string.Empty;
        public static string 겜겊() => string.Empty;
        public static string 겜겠() => string.Empty;
        public static string 겝걁() => string.Empty;
        public static string 겝걂() => string.Empty;
        public static string 겝걙() => string.Empty;
        public static string 겝것() => string.Empty;
        public static string 겝겄() => string.Empty;
        public static string 겝겋() => string.Empty;
        public static string 겝겤() => string.Empty;
        public static string 겝겥() => string.Empty;
        public static string 겝겲() => string.Empty;
        public static string 겢걀() => string.Empty;
        public static string 겢걆() => string.Empty;
        public static string 겢걑() => string.Empty;
        public static string 겢걪() => string.Empty;
        public static string 겢건() => string.Empty;
        public static string 겢겍() => string.Empty;
        public static string 겢겎() => string.Empty;
        public static string 겢겗() => string.Empty;
    }
}
