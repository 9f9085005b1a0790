/*
 * Holds static, process-wide settings with defaults (session cache on, block policy off, limit 5,
 * one minute) and an event raised with a certificate id.
 */
using System;

namespace CyveZa {
internal static class GlobalOptions
{
    internal static bool IsSessionCacheEnabled { get; set; } = true;
    internal static int CachedSessionTimeSpan { get; set; } = CSign.TIME_SPAN_CLEAR_SESSION;
    internal static bool EnablePinBlockPolicy { get; set; } = false;
    internal static int MaxConsecutiveErrLoginNumber { get; set; } = 5;
    internal static int ErrLoginBlockTimespanMinutes { get; set; } = 1;

    internal static event Action<string> BlockSigner;
    internal static void InvokeBlockSigner(string certId)
    {
        BlockSigner?.Invoke(certId);
    }
}
}
