namespace Quasavel.SiLA.ServiceProvider
{
    using System;

    /// <summary>
    /// Class attribute for the dynamic loading capability of the SiLA Server technology.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class SiLAServiceProviderPluginClassAttribute : Attribute
    {
    }
}
