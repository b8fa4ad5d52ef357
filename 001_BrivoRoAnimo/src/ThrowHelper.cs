using System;

namespace BrivoRo.Animo
{
    /// <summary>
    /// Throws from places that need a value, such as a switch expression arm.
    /// </summary>
    public static class ThrowHelper
    {
        public static T ThrowInvalidOperationException<T>() => throw new InvalidOperationException();
    }
}
