using System;

namespace BrivoRo.Animo.Config
{
    /// <summary>
    /// Marks an <see cref="ObjectInfo"/> record for <see cref="ObjectRegistry"/>, which creates one
    /// instance of it.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public class RegisterAttribute : Attribute
    {
    }
}
