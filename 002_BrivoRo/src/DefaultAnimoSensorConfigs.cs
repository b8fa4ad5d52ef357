/*
 * Builds, for each character id, the list of sensor configurations an agent observes with: compass
 * entries that each track one target type, a grid whose cells are read by per-cell child sensors,
 * and, for some ids, an attention sensor over a capped number of entities. GetDefaultSensorConfigs
 * picks a hard-coded layout with a switch. It fills each compass slot's target from the optional
 * compassValues array through the two private lookup helpers, falling back to a per-slot default
 * when the array is null or too short. Ids outside one to nine are handed to SensorRegistry
 * instead. Each call builds new lists and config objects, so a caller can change a result without
 * affecting later calls.
 */
using BrivoRo.Animo.Learning.Sensors;
using BrivoRo.Animo.Constants;
using System.Collections.Generic;


/// <summary>
/// Holds no fields, so every result depends only on the arguments of GetDefaultSensorConfigs and,
/// for the fallback case, on what SensorRegistry returns.
/// </summary>
public static class DefaultAnimoSensorConfigs
{
    // Helper methods to safely get compass values with defaults
    private static int GetCompassTypeId(int index, (TypeIds, int)[] values, TypeIds defaultValue)
    {
        // A null array means no overrides at all, so every slot takes its default; the enum is
        // cast to int to match the helper's int result, which is written into the CompassTypeId
        // setting.
        if (values == null) return (int)defaultValue;
        // Checked per slot, so an array shorter than a layout's compass count overrides only the
        // leading slots. Example: case 2 with a one-element array gives Compass0 that element's
        // type and Compass1 the snailTypeId default. A negative index also falls back, though
        // every call here passes 0 to 4.
        if (index < 0 || index >= values.Length) return (int)defaultValue;
        // Only Item1 is read here; a tuple's Item2 has no effect unless the same slot also calls
        // GetCompassVariantId.
        return (int)values[index].Item1;
    }

    /// <summary>
    /// Mirrors GetCompassTypeId for the tuple's second member, with a plain int default because the
    /// variant is stored as an int rather than a TypeIds value.
    /// </summary>
    private static int GetCompassVariantId(int index, (TypeIds, int)[] values, int defaultValue)
    {
        // Uses the same null and range checks as GetCompassTypeId, so for one index the type and
        // the variant either both come from the array or both come from their defaults.
        if (values == null) return defaultValue;
        // Because of these matching checks, a slot never mixes an override type with a default
        // variant.
        if (index < 0 || index >= values.Length) return defaultValue;
        // Returns the caller's variant unchanged, with no check against the chosen type.
        return values[index].Item2;
    }

    /// <summary>
    /// characterId selects a fixed layout. compassValues optionally overrides compass targets by
    /// position, with element i feeding the compass whose CompassIndex is i. Elements past a
    /// layout's last compass are ignored; for example, five elements passed for case 1 use only
    /// element 0.
    /// </summary>
    public static List<SensorConfig> GetDefaultSensorConfigs(int characterId, (TypeIds,int)[] compassValues = null)
    {
        // Each case returns at once, so there is no fall-through. Within each list, compasses come
        // before the grid, and the attention sensor, where present, comes after it.
        switch (characterId)
	    {
            // Case 1: one compass plus a flattened 5 by 5 grid, which is 25 cells, each read by
            // the five per-cell sensors listed below.
            case 1:
                return
                    new List<SensorConfig>
                    {
                        new SensorConfig
                        {
                            // SensorName differs per compass while SensorId is shared.
                            // CompassIndex repeats the slot number passed to the lookup helper, so
                            // keep the two in step when adding or reordering compasses.
                            SensorName = "Compass0",
                            SensorId = "CompassSensor",
                            ["CompassTypeId"] = GetCompassTypeId(0, compassValues, TypeIds.foodtypeId),
                            ["CompassIndex"] = 0
                        },
                        new SensorConfig
                        {
                            SensorName = "FlatGridSensor",
                            SensorId = "FlattenedGridSensor",
                            ChildSensorConfigs = new List<SensorConfig> {
                                new SensorConfig
                                {
                                    // This inner grid has no SensorName, unlike the top-level
                                    // grids of cases 4, 5, 7 and 9; it appears only as the child
                                    // of the FlattenedGridSensor entry.
                                    SensorId = "GridSensor",
                                    ["XLength"] = 5,
                                    ["ZLength"] = 5,
                                    ChildSensorConfigs = new List<SensorConfig>
                                    {
                                        new SensorConfig { SensorId = "TerrainAtCellSensor", },
                                        new SensorConfig { SensorId = "ActorAtCellSensor", },
                                        new SensorConfig { SensorId = "MediumAtCellSensor", },
                                        new SensorConfig { SensorId = "ObjectOnFloorAtCellSensor", ["SensesRegularObjectGroups"] = true, ["SensorObservationEncoding"] = 1},
                                        new SensorConfig { SensorId = "HeldObjectAtCellSensor", ["SensorObservationEncoding"] = 1},
                                    }

                                }
                            }

                        }
                    };
            // Case 2: two compasses, defaulting to houseTypeId then snailTypeId, and a flattened 7
            // by 7 grid of 49 cells with the same five per-cell sensors as case 1.
            case 2:
                return
                    new List<SensorConfig>
                    {
                        new SensorConfig
                        {
                            // Compass0 defaults to houseTypeId here, the same default as Compass0
                            // in case 3.
                            SensorName = "Compass0",
                            SensorId = "CompassSensor",
                            ["CompassTypeId"] = GetCompassTypeId(0, compassValues, TypeIds.houseTypeId),
                            ["CompassIndex"] = 0
                        },
                        new SensorConfig
                        {
                            SensorName = "Compass1",
                            SensorId = "CompassSensor",
                            ["CompassTypeId"] = GetCompassTypeId(1, compassValues, TypeIds.snailTypeId),
                            ["CompassIndex"] = 1
                        },
                        new SensorConfig
                        {
                            SensorName = "FlatGridSensor",
                            SensorId = "FlattenedGridSensor",
                            ChildSensorConfigs = new List<SensorConfig> {
                                new SensorConfig
                                {
                                    // Only the grid size differs from case 1; the child sensors
                                    // and their settings match.
                                    SensorId = "GridSensor",
                                    ["XLength"] = 7,
                                    ["ZLength"] = 7,
                                    ChildSensorConfigs = new List<SensorConfig>
                                    {
                                        new SensorConfig { SensorId = "TerrainAtCellSensor", },
                                        new SensorConfig { SensorId = "ActorAtCellSensor", },
                                        new SensorConfig { SensorId = "MediumAtCellSensor", },
                                        new SensorConfig { SensorId = "ObjectOnFloorAtCellSensor", ["SensesRegularObjectGroups"] = true, ["SensorObservationEncoding"] = 1},
                                        new SensorConfig { SensorId = "HeldObjectAtCellSensor", ["SensorObservationEncoding"] = 1},
                                    }
                                }
                            }

                        }
                    };
            // Case 3: five compasses in slots 0 to 4, of which only slot 2 is variant-aware. Its
            // default variant 2 applies only when compassValues has fewer than three elements.
            case 3:
                return
                    new List<SensorConfig>
                    {
                        new SensorConfig
                        {
                            // Slots 0, 1, 3 and 4 set no CompassVariantId, so any Item2 in their
                            // compassValues elements is discarded.
                            SensorName = "Compass0",
                            SensorId = "CompassSensor",
                            ["CompassTypeId"] = GetCompassTypeId(0, compassValues, TypeIds.houseTypeId),
                            ["CompassIndex"] = 0
                        },
                        new SensorConfig
                        {
                            SensorName = "Compass1",
                            SensorId = "CompassSensor",
                            ["CompassTypeId"] = GetCompassTypeId(1, compassValues, TypeIds.crabTypeId),
                            ["CompassIndex"] = 1
                        },
                        new SensorConfig
                        {
                            SensorName = "Compass2",
                            SensorId = "CompassSensor",
                            ["CompassTypeId"] = GetCompassTypeId(2, compassValues, TypeIds.chameleonTypeId),
                            ["CompassVariantId"] = GetCompassVariantId(2, compassValues, 2),
                            ["IgnoreCompassVariantId"] = false,
                            ["CompassIndex"] = 2
                        },
                        new SensorConfig
                        {
                            SensorName = "Compass3",
                            SensorId = "CompassSensor",
                            ["CompassTypeId"] = GetCompassTypeId(3, compassValues, TypeIds.khamBroodCrabTypeId),
                            ["CompassIndex"] = 3
                        },
                        new SensorConfig
                        {
                            SensorName = "Compass4",
                            SensorId = "CompassSensor",
                            ["CompassTypeId"] = GetCompassTypeId(4, compassValues, TypeIds.snailTypeId),
                            ["CompassIndex"] = 4
                        },
                        new SensorConfig
                        {
                            SensorName = "FlatGridSensor",
                            SensorId = "FlattenedGridSensor",
                            ChildSensorConfigs = new List<SensorConfig> {
                                new SensorConfig
                                {
                                    // This is the same 7 by 7 five-sensor grid as case 2, again
                                    // wrapped in a FlattenedGridSensor.
                                    SensorId = "GridSensor",
                                    ["XLength"] = 7,
                                    ["ZLength"] = 7,
                                    ChildSensorConfigs = new List<SensorConfig>
                                    {
                                        new SensorConfig { SensorId = "TerrainAtCellSensor", },
                                        new SensorConfig { SensorId = "ActorAtCellSensor", },
                                        new SensorConfig { SensorId = "MediumAtCellSensor", },
                                        new SensorConfig { SensorId = "ObjectOnFloorAtCellSensor", ["SensesRegularObjectGroups"] = true, ["SensorObservationEncoding"] = 1},
                                        new SensorConfig { SensorId = "HeldObjectAtCellSensor", ["SensorObservationEncoding"] = 1},
                                    }
                                }
                            }

                        }
                    };
            // Case 4: no compass at all, so compassValues is never read. It has a single top-level
            // 15 by 15 grid of 225 cells, not wrapped in a FlattenedGridSensor.
            case 4:
                return
                    new List<SensorConfig>
                    {
                        new SensorConfig
                        {
                            // The grid is named here because it is a top-level entry, unlike the
                            // unnamed inner grids of the flattened layouts.
                            SensorName = "GridSensor",
                            SensorId = "GridSensor",
                            ["XLength"] = 15,
                            ["ZLength"] = 15,
                            ChildSensorConfigs = new List<SensorConfig>
                            {
                                new SensorConfig { SensorId = "TerrainAtCellSensor", },
                                new SensorConfig { SensorId = "ActorAtCellSensor", },
                                new SensorConfig { SensorId = "MediumAtCellSensor", },
                                new SensorConfig { SensorId = "ObjectOnFloorAtCellSensor", ["SensesRegularObjectGroups"] = true, ["SensorObservationEncoding"] = 1},
                                new SensorConfig { SensorId = "HeldObjectAtCellSensor", ["SensorObservationEncoding"] = 1},
                            }
                        }
                    };
            // Case 5: two compasses, defaulting to khamBroodTypeId and flyingSnakeTypeId, and an
            // unwrapped 9 by 9 grid of 81 cells with the five per-cell sensors.
            case 5:
                return
                    new List<SensorConfig>
                    {
                        new SensorConfig
                        {
                            // Slots 0 and 1 each read only Item1 of the matching compassValues
                            // element.
                            SensorName = "Compass0",
                            SensorId = "CompassSensor",
                            ["CompassTypeId"] = GetCompassTypeId(0, compassValues, TypeIds.khamBroodTypeId),
                            ["CompassIndex"] = 0
                        },
                        new SensorConfig
                        {
                            SensorName = "Compass1",
                            SensorId = "CompassSensor",
                            ["CompassTypeId"] = GetCompassTypeId(1, compassValues, TypeIds.flyingSnakeTypeId),
                            ["CompassIndex"] = 1
                        },
                        new SensorConfig
                        {
                            SensorName = "GridSensor",
                            SensorId = "GridSensor",
                            ["XLength"] = 9,
                            ["ZLength"] = 9,
                            ChildSensorConfigs = new List<SensorConfig>
                            {
                                new SensorConfig { SensorId = "TerrainAtCellSensor", },
                                new SensorConfig { SensorId = "ActorAtCellSensor", },
                                new SensorConfig { SensorId = "MediumAtCellSensor", },
                                new SensorConfig { SensorId = "ObjectOnFloorAtCellSensor", ["SensesRegularObjectGroups"] = true, ["SensorObservationEncoding"] = 1},
                                new SensorConfig { SensorId = "HeldObjectAtCellSensor", ["SensorObservationEncoding"] = 1},
                            }
                        }
                    };
                // Case 6: one compass, a flattened 7 by 7 grid read only by TerrainAtCellSensor,
                // and an attention sensor capped at 15 entities through MaxNumEntities, with one
                // child that encodes object type and location.
                case 6:
                    return
                    new List<SensorConfig>
                    {
                        new SensorConfig
                        {
                            // flyingLanternTypeId is used only when compassValues is null or
                            // empty.
                            SensorName = "Compass0",
                            SensorId = "CompassSensor",
                            ["CompassTypeId"] = GetCompassTypeId(0, compassValues, TypeIds.flyingLanternTypeId),
                            ["CompassIndex"] = 0
                        },
                        new SensorConfig
                        {
                            SensorName = "FlatGridSensor",
                            SensorId = "FlattenedGridSensor",
                            ChildSensorConfigs = new List<SensorConfig> {
                                new SensorConfig
                                {
                                    // Only terrain is sensed per cell here; the actor, medium and
                                    // object child sensors used by other grids are absent.
                                    SensorId = "GridSensor",
                                    ["XLength"] = 7,
                                    ["ZLength"] = 7,
                                    ChildSensorConfigs = new List<SensorConfig>
                                    {
                                        new SensorConfig { SensorId = "TerrainAtCellSensor"},
                                    }
                                }
                            }

                        },
                        new SensorConfig
                        {
                            SensorName = "AttentionSensor",
                            SensorId = "AttentionSensor",
                            ["MaxNumEntities"] = 15,
                            ChildSensorConfigs = new List<SensorConfig>
                            {
                                new SensorConfig { SensorId = "ObjectTypeAndLocationAttentionSensor", ["SensorObservationEncoding"] = 1},
                            }
                        }
                    };
                // Case 7: no compass, an unwrapped terrain-only grid, and an attention sensor
                // capped at 20 entities, the highest cap in this method.
                case 7:
                    return
                new List<SensorConfig>
                {
                    new SensorConfig
                    {
                        // A 13 by 13 grid gives 169 cells, each with a single terrain reading.
                        SensorName = "GridSensor",
                        SensorId = "GridSensor",
                        ["XLength"] = 13,
                        ["ZLength"] = 13,
                        ChildSensorConfigs = new List<SensorConfig>
                        {
                            new SensorConfig { SensorId = "TerrainAtCellSensor"},
                        }
                    },
                    new SensorConfig
                    {
                        SensorName = "AttentionSensor",
                        SensorId = "AttentionSensor",
                        ["MaxNumEntities"] = 20,
                        ChildSensorConfigs = new List<SensorConfig>
                        {
                            new SensorConfig { SensorId = "ObjectTypeAndLocationAttentionSensor", ["SensorObservationEncoding"] = 1},
                        }
                    }
                };
                // Case 8: five compasses, none variant-aware, then a flattened 7 by 7 terrain-only
                // grid and an attention sensor capped at 10 entities.
                case 8:
                    return
                new List<SensorConfig>
                {
                    new SensorConfig
                    {
                        // Slot order decides which compassValues element replaces each default:
                        // element 3 replaces fishTypeId and element 4 replaces foodtypeId.
                        SensorName = "Compass0",
                        SensorId = "CompassSensor",
                        ["CompassTypeId"] = GetCompassTypeId(0, compassValues, TypeIds.komodoTypeId),
                        ["CompassIndex"] = 0
                    },
                    new SensorConfig
                    {
                        SensorName = "Compass1",
                        SensorId = "CompassSensor",
                        ["CompassTypeId"] = GetCompassTypeId(1, compassValues, TypeIds.snailTypeId),
                        ["CompassIndex"] = 1
                    },
                    new SensorConfig
                    {
                        SensorName = "Compass2",
                        SensorId = "CompassSensor",
                        ["CompassTypeId"] = GetCompassTypeId(2, compassValues, TypeIds.hummingbirdTypeId),
                        ["CompassIndex"] = 2
                    },
                    new SensorConfig
                    {
                        SensorName = "Compass3",
                        SensorId = "CompassSensor",
                        ["CompassTypeId"] = GetCompassTypeId(3, compassValues, TypeIds.fishTypeId),
                        ["CompassIndex"] = 3
                    },
                    new SensorConfig
                    {
                        SensorName = "Compass4",
                        SensorId = "CompassSensor",
                        ["CompassTypeId"] = GetCompassTypeId(4, compassValues, TypeIds.foodtypeId),
                        ["CompassIndex"] = 4
                    },
                    new SensorConfig
                    {
                        SensorName = "FlatGridSensor",
                        SensorId = "FlattenedGridSensor",
                        ChildSensorConfigs = new List<SensorConfig> {
                            new SensorConfig
                            {
                                // This is the same terrain-only 7 by 7 flattened grid as case 6.
                                SensorId = "GridSensor",
                                ["XLength"] = 7,
                                ["ZLength"] = 7,
                                ChildSensorConfigs = new List<SensorConfig>
                                {
                                    new SensorConfig { SensorId = "TerrainAtCellSensor"},
                                }
                            }
                        }

                    },
                    new SensorConfig
                    {
                        SensorName = "AttentionSensor",
                        SensorId = "AttentionSensor",
                        ["MaxNumEntities"] = 10,
                        ChildSensorConfigs = new List<SensorConfig>
                        {
                            new SensorConfig { SensorId = "ObjectTypeAndLocationAttentionSensor", ["SensorObservationEncoding"] = 1},
                        }
                    }
                };
                // Case 9: five compasses that all default to chameleonTypeId and differ only by
                // default variant, 1 to 5 for slots 0 to 4. Each sets IgnoreCompassVariantId to
                // false, so without compassValues the five slots are set apart only by variant.
                case 9:
                    return
                    new List<SensorConfig>
                    {
                        new SensorConfig
                        {
                            // With a compassValues array of length 2, slots 0 and 1 take both type
                            // and variant from the array, while slots 2 to 4 keep chameleonTypeId
                            // with variants 3, 4 and 5.
                            SensorName = "Compass0",
                            SensorId = "CompassSensor",
                            ["CompassTypeId"] = GetCompassTypeId(0, compassValues, TypeIds.chameleonTypeId),
                            ["CompassVariantId"] = GetCompassVariantId(0, compassValues, 1),
                            ["IgnoreCompassVariantId"] = false,
                            ["CompassIndex"] = 0
                        },
                        new SensorConfig
                        {
                            SensorName = "Compass1",
                            SensorId = "CompassSensor",
                            ["CompassTypeId"] = GetCompassTypeId(1, compassValues, TypeIds.chameleonTypeId),
                            ["CompassVariantId"] = GetCompassVariantId(1, compassValues, 2),
                            ["IgnoreCompassVariantId"] = false,
                            ["CompassIndex"] = 1
                        },
                        new SensorConfig
                        {
                            SensorName = "Compass2",
                            SensorId = "CompassSensor",
                            ["CompassTypeId"] = GetCompassTypeId(2, compassValues, TypeIds.chameleonTypeId),
                            ["CompassVariantId"] = GetCompassVariantId(2, compassValues, 3),
                            ["IgnoreCompassVariantId"] = false,
                            ["CompassIndex"] = 2
                        },
                        new SensorConfig
                        {
                            SensorName = "Compass3",
                            SensorId = "CompassSensor",
                            ["CompassTypeId"] = GetCompassTypeId(3, compassValues, TypeIds.chameleonTypeId),
                            ["CompassVariantId"] = GetCompassVariantId(3, compassValues, 4),
                            ["IgnoreCompassVariantId"] = false,
                            ["CompassIndex"] = 3
                        },
                        new SensorConfig
                        {
                            SensorName = "Compass4",
                            SensorId = "CompassSensor",
                            ["CompassTypeId"] = GetCompassTypeId(4, compassValues, TypeIds.chameleonTypeId),
                            ["CompassVariantId"] = GetCompassVariantId(4, compassValues, 5),
                            ["IgnoreCompassVariantId"] = false,
                            ["CompassIndex"] = 4
                        },
                        new SensorConfig
                        {
                            SensorName = "GridSensor",
                            SensorId = "GridSensor",
                            ["XLength"] = 15,
                            ["ZLength"] = 15,
                            ChildSensorConfigs = new List<SensorConfig>
                            {
                                new SensorConfig { SensorId = "TerrainAtCellSensor", },
                                new SensorConfig { SensorId = "ActorAtCellSensor", },
                                new SensorConfig { SensorId = "MediumAtCellSensor", },
                                new SensorConfig { SensorId = "ObjectOnFloorAtCellSensor", ["SensesRegularObjectGroups"] = true, ["SensorObservationEncoding"] = 1},
                                new SensorConfig { SensorId = "HeldObjectAtCellSensor", ["SensorObservationEncoding"] = 1},
                            }
                        },
                        new SensorConfig
                        {
                            SensorName = "AttentionSensor",
                            SensorId = "AttentionSensor",
                            ["MaxNumEntities"] = 15,
                            ChildSensorConfigs = new List<SensorConfig>
                            {
                                new SensorConfig { SensorId = "ObjectTypeAndLocationAttentionSensor", ["SensorObservationEncoding"] = 1},
                            }
                        }
                    };
            // Any other id, including 0 and negatives, lands here. compassValues is not passed on,
            // so overrides have no effect for these ids.
            default:
                // Passes foodtypeId and komodoTypeId to SensorRegistry, which decides the
                // resulting layout; nothing in this class shapes it.
                return SensorRegistry.GetDefaultSensorConfigs(TypeIds.foodtypeId, TypeIds.komodoTypeId);
        }
    }
}
