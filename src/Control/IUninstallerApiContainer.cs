/*
 * Lets code reach a control's uninstaller API without knowing the control's concrete type.
 */
namespace RenraRen.Control
{
    public interface IUninstallerApiContainer
    {
        UninstallerAPI API { get; }
    }
}
