namespace System.Runtime.Versioning
{
    /// <summary>
    /// The platform marker that newer frameworks define; net48 lacks it.
    /// </summary>
    [AttributeUsage(AttributeTargets.All, AllowMultiple = true, Inherited = false)]
    internal sealed class SupportedOSPlatformAttribute : Attribute
    {
        public SupportedOSPlatformAttribute(string platformName)
        {
        }
    }
}
