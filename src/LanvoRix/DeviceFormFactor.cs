/*
 * The device kind, which AndroidNativeBindings chooses from the screen's diagonal size.
 */
namespace LanvoRix
{
    public enum DeviceFormFactor
    {
        Phone,
        Tablet
    }
}
