// Stand-in for the Infralution Licensing System (WPF edition): not served; its authentication server always refuses, so no licence is ever valid.
namespace Infralution.Licensing.WPF
{
    public enum EvaluationDialogResult
    {
        Exit,
        Continue,
        InstallLicense
    }
}
