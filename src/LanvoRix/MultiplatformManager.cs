namespace LanvoRix
{
    /// <summary>
    /// Hands out the native bindings of the platform the game runs on.
    /// </summary>
    public class MultiplatformManager : Singleton<MultiplatformManager>
    {
        public MultiplatformManager()
        {
            NativeBindings = new AndroidNativeBindings();
        }

        public INativeBindings NativeBindings { get; private set; }
    }
}
