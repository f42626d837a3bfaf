/*
 * Holds the firmware milestones and model-prefix tests that decide which options a B-series camera
 * supports. Each milestone is parsed once into a shared static readonly b900FirmwareVersion. Each
 * series test checks only the start of the model string, so "B1210-X" counts as B1210 series. The
 * intercom test is the one exact match. Every test calls a method on camModel, so a null model
 * throws NullReferenceException.
 */
namespace b900Cam
{
    /// <summary>
    /// B-series model families and firmware milestones the option tables test against.
    /// </summary>
    internal static class BCamModels
    {
        /// <summary>
        /// All milestones are built when the class is first used and are then shared by every
        /// caller. How two of them order is decided by b900FirmwareVersion, not here.
        /// </summary>
        public static readonly b900FirmwareVersion FirmwareVersion3Gen = new b900FirmwareVersion("3");
        public static readonly b900FirmwareVersion FirmwareVersion3_16 = new b900FirmwareVersion("3.16");
        public static readonly b900FirmwareVersion FirmwareVersion3_1_0_0_1_18 = new b900FirmwareVersion("3.1.0.0.1.18");
        public static readonly b900FirmwareVersion FirmwareVersion3_1_0_0_2_18 = new b900FirmwareVersion("3.1.0.0.2.18");
        public static readonly b900FirmwareVersion FirmwareVersion3_1_0_0_3_18 = new b900FirmwareVersion("3.1.0.0.3.18");
        public static readonly b900FirmwareVersion FirmwareVersion3_1_0_0_4_18 = new b900FirmwareVersion("3.1.0.0.4.18");
        public static readonly b900FirmwareVersion FirmwareVersion3_1_0_0_5_18 = new b900FirmwareVersion("3.1.0.0.5.18");
        public static readonly b900FirmwareVersion FirmwareVersion3_1_0_1_4_18 = new b900FirmwareVersion("3.1.0.1.4.18");

        /// <summary>
        /// The prefix tests use the culture-sensitive String.StartsWith(string) overload. A prefix
        /// also matches longer numbers, so "B12100" passes the B1210 test.
        /// </summary>
        public static bool IsB1210Series(string camModel) { return camModel.StartsWith("B1210"); }
        public static bool IsB1510Series(string camModel) { return camModel.StartsWith("B1510"); }
        public static bool IsB1710Series(string camModel) { return camModel.StartsWith("B1710"); }
        public static bool IsB2720Series(string camModel) { return camModel.StartsWith("B2720"); }
        /// <summary>
        /// The prefix here comes from the B900Cam.B553 constant rather than a literal, so changing
        /// that constant changes which models match.
        /// </summary>
        public static bool IsB553Series(string camModel) { return camModel.StartsWith(B900Cam.B553); }
        public static bool IsB9630Series(string camModel) { return camModel.StartsWith("B96-30"); }
        /// <summary>
        /// This is an exact, case-sensitive comparison with B900Cam.Intercom, unlike the prefix
        /// tests above it.
        /// </summary>
        public static bool IsIntercom(string camModel) { return camModel == B900Cam.Intercom; }

        /// <summary>
        /// Models served through the device SDK; the CD line is not.
        /// </summary>
        public static bool IsDeviceSDK(string camModel) { return !camModel.StartsWith("CD"); }
    }
}
