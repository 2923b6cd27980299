// Stand-in for the Infralution Licensing System (WPF edition): not served; its authentication server always refuses, so no licence is ever valid.
using System;

namespace Infralution.Licensing.WPF
{
    public abstract class EvaluationMonitor
    {
        public DateTime FirstUseDate { get; protected set; }
        public bool Invalid { get; protected set; }
    }
}
