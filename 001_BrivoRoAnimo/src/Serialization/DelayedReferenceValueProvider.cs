using System;
using System.Reflection;
using Newtonsoft.Json.Serialization;

namespace BrivoRo.Animo.Serialization
{
    /// <summary>
    /// Value provider for [Reference] members. Reading gets the id pair from the reference
    /// converters and queues it on the <see cref="GridContext"/>, which sets the member once every
    /// object is loaded. Getting, and setting null, use the member directly.
    /// </summary>
    internal class DelayedReferenceValueProvider : IValueProvider
    {
        private readonly MemberInfo _member;
        private readonly ReflectionValueProvider _directProvider;

        private DelayedReferenceValueProvider(MemberInfo member)
        {
            _member = member;
            _directProvider = new ReflectionValueProvider(member);
        }

        public static DelayedReferenceValueProvider GetFor(MemberInfo member) => new DelayedReferenceValueProvider(member);

        public void SetValue(object target, object value)
        {
            switch (value)
            {
                case ValueTuple<Guid, GridContext> reference:
                    // Without a context the converter has already logged an error, and the
                    // reference stays unset.
                    reference.Item2?.AddReference(reference.Item1, _member, target);
                    break;
                case ValueTuple<Guid[], GridContext> listReference:
                    listReference.Item2?.AddReference(listReference.Item1, _member, target);
                    break;
                default:
                    _directProvider.SetValue(target, value);
                    break;
            }
        }

        public object GetValue(object target) => _directProvider.GetValue(target);
    }
}
