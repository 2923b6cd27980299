// Stand-in for the Infralution Licensing System (WPF edition): not served; its authentication server always refuses, so no licence is ever valid.
using System;
using Microsoft.Win32;

namespace Infralution.Licensing.WPF
{
    /// <summary>
    /// Keeps the first and the latest use of a product (UTC ticks) under HKEY_CURRENT_USER. The
    /// record is invalid when a value is missing or of another kind, or when the clock stands
    /// before a use already recorded.
    /// </summary>
    public class RegistryEvaluationMonitor : EvaluationMonitor
    {
        public RegistryEvaluationMonitor(string productId)
        {
            long now = DateTime.UtcNow.Ticks;
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\EvaluationMonitor\" + productId))
            {
                if (key.GetValue("FirstUse") == null)
                {
                    key.SetValue("FirstUse", now, RegistryValueKind.QWord);
                    key.SetValue("LastUse", now, RegistryValueKind.QWord);
                }
                if (key.GetValue("FirstUse") is long firstUse && key.GetValue("LastUse") is long lastUse && firstUse <= lastUse && lastUse <= now)
                {
                    key.SetValue("LastUse", now, RegistryValueKind.QWord);
                    FirstUseDate = new DateTime(firstUse, DateTimeKind.Utc).ToLocalTime();
                }
                else
                {
                    Invalid = true;
                }
            }
        }
    }
}
