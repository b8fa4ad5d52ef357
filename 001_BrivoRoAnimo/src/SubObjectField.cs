/*
 * Holds one child GridObject inside a container object. The Value setter keeps the child's
 * Container back-reference in step with the field and notifies the container grid's Storage of
 * each removal and addition. The generic subclass only adds a typed view over the same value.
 */
using Newtonsoft.Json;
using BrivoRo.Animo.Serialization;

namespace BrivoRo.Animo
{
    public class SubObjectField
    {
        [JsonProperty]
        [Reference]
        public GridObject Container { get; private set; }

        [JsonProperty]
        [Reference]
        internal GridObject SerializedValue { get; private set; }

        public GridObject Value
        {
            get => SerializedValue;
            set
            {
                // Assigning the current value returns here, so no notifications fire.
                if (value == SerializedValue) return;
                if (SerializedValue != null)
                {
                    SerializedValue.Container = null;
                    // When the container is not on a grid, the storage callback is skipped but the
                    // back-reference is still cleared.
                    Container.Grid?.Storage.OnSubObjectRemoved(Container, SerializedValue);
                }

                if (value != null)
                {
                    value.Container = Container;
                    Container.Grid?.Storage.OnSubObjectAdded(Container, value);
                }

                SerializedValue = value;
            }
        }

        public SubObjectField(GridObject container)
        {
            Container = container;
        }
    }

    [JsonObject(MemberSerialization.OptIn)]
    public class SubObjectField<T> : SubObjectField
        where T : GridObject
    {
        public new T Value
        {
            // The cast throws if a non-T value was assigned through the base property.
            get => (T)base.Value;
            set => base.Value = value;
        }

        public SubObjectField(GridObject container) : base(container)
        {
        }
    }
}
