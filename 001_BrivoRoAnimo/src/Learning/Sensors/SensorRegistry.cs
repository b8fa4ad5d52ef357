/*
 * Keeps a map from sensor id to constructor, filled once by reflection when the Instance singleton
 * is created. CreateSensor looks up a config's SensorId in that map and invokes the constructor
 * with the whole config, so each sensor reads its own properties and child configs.
 * GetDefaultSensorConfigs only builds config objects; nothing is constructed until they are passed
 * to CreateSensor.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Learning.Sensors.Encoders;
using BrivoRo.Animo.Learning.Sensors.Grid;
using BrivoRo.Animo.Learning.Sensors.Vector;

namespace BrivoRo.Animo.Learning.Sensors
{
    /// <summary>
    /// Builds sensors from their configs. Every concrete Sensor in this assembly that declares a
    /// public const string Id and a constructor taking a SensorConfig is registered under that Id.
    /// </summary>
    public class SensorRegistry
    {
        public static SensorRegistry Instance { get; } = new SensorRegistry();

        private readonly Dictionary<string, ConstructorInfo> _sensorConstructors = new Dictionary<string, ConstructorInfo>();

        private SensorRegistry()
        {
            foreach (var type in typeof(Sensor).Assembly.GetTypes())
            {
                if (type.IsAbstract || !typeof(Sensor).IsAssignableFrom(type))
                    continue;

                // DeclaredOnly means an Id inherited from a base sensor does not count, so a
                // subclass that declares no Id of its own is skipped rather than registered under
                // its parent's id.
                var idField = type.GetField("Id", BindingFlags.Public | BindingFlags.Static | BindingFlags.DeclaredOnly);
                // Only a public instance constructor with exactly one SensorConfig parameter
                // matches; a sensor with any other constructor signature is silently left out.
                var constructor = type.GetConstructor(new[] { typeof(SensorConfig) });
                if (idField == null || constructor == null)
                    continue;

                // A second sensor with the same Id, or an Id whose value is null, makes Add throw,
                // and the failure surfaces when Instance is first used.
                _sensorConstructors.Add((string)idField.GetValue(null), constructor);
            }
        }

        /// <summary>
        /// Returns null when the config has no SensorId or names no registered sensor.
        /// </summary>
        public Sensor CreateSensor(SensorConfig sensorConfig)
        {
            // A config that is itself null throws here; an unknown or missing SensorId only
            // returns null, so callers must check the result.
            if (sensorConfig.SensorId == null || !_sensorConstructors.TryGetValue(sensorConfig.SensorId, out var constructor))
                return null;

            try
            {
                // Reflection wraps anything the constructor throws in a TargetInvocationException,
                // which the catch below unwraps.
                return (Sensor)constructor.Invoke(new object[] { sensorConfig });
            }
            catch (TargetInvocationException e) when (e.InnerException != null)
            {
                // Rethrow the sensor's own exception, as if it had been constructed directly.
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                // Never reached, because Throw above always throws; it lets the catch block end
                // without returning a value.
                throw;
            }
        }

        /// <summary>
        /// A generic setup: two compasses (indices 0 and 1) and a flattened 7 by 7 grid of the
        /// terrain, actor, medium, floor object and held object cell sensors.
        /// </summary>
        public static List<SensorConfig> GetDefaultSensorConfigs(TypeIds compass0TypeId, TypeIds compass1TypeId)
        {
            // Each call builds new config objects, so a caller may edit the returned list without
            // affecting later calls.
            return new List<SensorConfig>
            {
                new SensorConfig
                {
                    SensorName = "Compass0",
                    SensorId = CompassSensor.Id,
                    [CompassSensor.CompassTypeIdProperty] = (int)compass0TypeId,
                    [CompassSensor.CompassIndexProperty] = 0
                },
                new SensorConfig
                {
                    SensorName = "Compass1",
                    SensorId = CompassSensor.Id,
                    [CompassSensor.CompassTypeIdProperty] = (int)compass1TypeId,
                    [CompassSensor.CompassIndexProperty] = 1
                },
                new SensorConfig
                {
                    SensorName = "FlatGridSensor",
                    SensorId = FlattenedGridSensor.Id,
                    ChildSensorConfigs = new List<SensorConfig>
                    {
                        new SensorConfig
                        {
                            // Each indexer initializer converts its value to a SensorProperty, so
                            // 7 is stored with IntValue set and BoolValue left null; the matching
                            // true value below sets only BoolValue.
                            SensorId = GridSensor.Id,
                            [GridSensor.XLengthProperty] = 7,
                            [GridSensor.ZLengthProperty] = 7,
                            ChildSensorConfigs = new List<SensorConfig>
                            {
                                new SensorConfig { SensorId = TerrainAtCellSensor.Id },
                                new SensorConfig { SensorId = ActorAtCellSensor.Id },
                                new SensorConfig { SensorId = MediumAtCellOneHotSensor.Id },
                                new SensorConfig
                                {
                                    SensorId = ObjectOnFloorAtCellSensor.Id,
                                    [ObjectOnFloorAtCellSensor.SensesRegularObjectGroupsProperty] = true,
                                    [ObjectOnFloorAtCellSensor.SensorObservationEncodingProperty] = (int)ObjectObservationEncodings.Properties
                                },
                                new SensorConfig
                                {
                                    SensorId = HeldObjectAtCellSensor.Id,
                                    [HeldObjectAtCellSensor.SensorObservationEncodingProperty] = (int)ObjectObservationEncodings.Properties
                                },
                            }
                        }
                    }
                }
            };
        }
    }
}
