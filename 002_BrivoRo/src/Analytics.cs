/*
 * Sends named custom events to Unity Analytics, each carrying typed parameters keyed by enum ids.
 * The parameter enums carry AnalyticsParam attributes whose text becomes the key sent with each
 * value. AnalyticsExtensions reads those attributes once by reflection and caches them per enum.
 * AnalyticsManager.Initialize must finish before anything is sent: until it stores the analytics
 * service, Report.Send returns without sending. The Analytics class has one method per game event,
 * and each one opens a Report, adds parameters, sends it, and disposes it when its using scope
 * ends.
 */
using BrivoRo.Animo.Data;
using UnityEngine;
using System.Collections.Generic;
using BrivoRo.Animo;
using BrivoRo.Animo.Tools;
using System;
using System.Threading.Tasks;
using Unity.Services.Analytics;
using Unity.Services.Core;
using Unity.Services.Core.Environments;

/// <summary>
/// Members become parameter keys through their attribute text, not their names, in all four enums.
/// Every member therefore needs an AnalyticsParam attribute, because Report.AddParameter reads
/// UnityAnalyticsName from what GetAttribute returns.
/// </summary>
public enum AnalyticStringParameterIds
{
    [AnalyticsParam("Number of the Cloud being used")]
    CloudNumber,
    [AnalyticsParam("ID of the Level that was clicked")]
    LevelId,
    [AnalyticsParam("ID of the Quest")]
    QuestId,
    [AnalyticsParam("ID of the Tool Selected")]
    ToolId,
    [AnalyticsParam("Checkpoint Timestamp")]
    CheckpointTimestamp
}

public enum AnalyticBoolParameterIds
{
    [AnalyticsParam("Enabled Flag")]
    Enabled
}

public enum AnalyticFloatParameterIds
{
    [AnalyticsParam("Elapsed time (seconds)")]
    DurationSecs,
    [AnalyticsParam("Zoom level in the interval [0,1] (1 is fully zoomed in)")]
    ZoomLevel,
    [AnalyticsParam("Mean episode reward for only reward events greater than zero")]
    MeanPositiveReward,
    [AnalyticsParam("Mean episode reward for only reward events less than zero")]
    MeanNegativeReward,
    [AnalyticsParam("Mean episode reward")]
    MeanReward,
}

public enum AnalyticIntParameterIds
{
    [AnalyticsParam("Index of the character in the Cloud")]
    CharacterIndex,
    /// <summary>
    /// Shares its attribute text with AnalyticStringParameterIds.CloudNumber, so both ids map to
    /// the same key within a report.
    /// </summary>
    [AnalyticsParam("Number of the Cloud being used")]
    CloudNumber
}

/// <summary>
/// Holds the key under which an enum member's value is sent to the analytics service.
/// </summary>
public class AnalyticsParamAttribute : Attribute
{
    public readonly string UnityAnalyticsName;
    public AnalyticsParamAttribute(string unityAnalyticsName)
    {
        UnityAnalyticsName = unityAnalyticsName;
    }
}

internal static class AnalyticsExtensions
{
    /// <summary>
    /// Filled once by the static constructor and only read afterwards.
    /// </summary>
    private static readonly Dictionary<AnalyticStringParameterIds, AnalyticsParamAttribute> StringParams;
    private static readonly Dictionary<AnalyticBoolParameterIds, AnalyticsParamAttribute> BoolParams;
    private static readonly Dictionary<AnalyticFloatParameterIds, AnalyticsParamAttribute> FloatParams;
    private static readonly Dictionary<AnalyticIntParameterIds, AnalyticsParamAttribute> IntParams;

    /// <summary>
    /// Runs once before first use. It enumerates every declared member of each enum and stores that
    /// member's attribute, or null where a member has none. Reflection therefore happens only here,
    /// and later lookups are dictionary reads.
    /// </summary>
    static AnalyticsExtensions()
    {
        StringParams = new Dictionary<AnalyticStringParameterIds, AnalyticsParamAttribute>();
        BoolParams = new Dictionary<AnalyticBoolParameterIds, AnalyticsParamAttribute>();
        FloatParams = new Dictionary<AnalyticFloatParameterIds, AnalyticsParamAttribute>();
        IntParams = new Dictionary<AnalyticIntParameterIds, AnalyticsParamAttribute>();

        foreach (AnalyticStringParameterIds ident in Enum.GetValues(typeof(AnalyticStringParameterIds)))
            StringParams.Add(ident, ident.GetEnumValueAttribute<AnalyticsParamAttribute>());

        foreach (AnalyticBoolParameterIds ident in Enum.GetValues(typeof(AnalyticBoolParameterIds)))
            BoolParams.Add(ident, ident.GetEnumValueAttribute<AnalyticsParamAttribute>());

        foreach (AnalyticFloatParameterIds ident in Enum.GetValues(typeof(AnalyticFloatParameterIds)))
            FloatParams.Add(ident, ident.GetEnumValueAttribute<AnalyticsParamAttribute>());

        foreach (AnalyticIntParameterIds ident in Enum.GetValues(typeof(AnalyticIntParameterIds)))
            IntParams.Add(ident, ident.GetEnumValueAttribute<AnalyticsParamAttribute>());
    }

    /// <summary>
    /// Returns the cached attribute, or null for a value that is not a declared member, such as
    /// (AnalyticStringParameterIds)99.
    /// </summary>
    public static AnalyticsParamAttribute GetAttribute(this AnalyticStringParameterIds id)
    {
        if (!StringParams.TryGetValue(id, out AnalyticsParamAttribute val))
            return null;

        return val;
    }

    public static AnalyticsParamAttribute GetAttribute(this AnalyticBoolParameterIds id)
    {
        if (!BoolParams.TryGetValue(id, out AnalyticsParamAttribute val))
            return null;

        return val;
    }

    public static AnalyticsParamAttribute GetAttribute(this AnalyticFloatParameterIds id)
    {
        if (!FloatParams.TryGetValue(id, out AnalyticsParamAttribute val))
            return null;

        return val;
    }

    public static AnalyticsParamAttribute GetAttribute(this AnalyticIntParameterIds id)
    {
        if (!IntParams.TryGetValue(id, out AnalyticsParamAttribute val))
            return null;

        return val;
    }

    /// <summary>
    /// Finds the enum member by its ToString name and returns its first non-inherited attribute of
    /// type T, or null when there is none. The value must be a named member: for an undeclared
    /// value ToString yields digits, GetMember returns an empty array, and indexing [0] throws.
    /// </summary>
    public static T GetEnumValueAttribute<T>(this Enum enumVal) where T : Attribute
    {
        var attr = enumVal.GetType().GetMember(enumVal.ToString())[0]
            .GetCustomAttributes(typeof(T), false);
        return attr.Length == 0 ? default(T) : (T)attr[0];
    }
}

public static class AnalyticsManager
{
    /// <summary>
    /// Has three states: false means not initialized or the last attempt failed, null means
    /// Initialize is in progress, and true means it succeeded.
    /// </summary>
    private static bool? _DidInitialize = false;
    public static bool DidInitialize => _DidInitialize == true;

    /// <summary>
    /// Stays null until Initialize succeeds, and Report.Send checks it to stay silent before then.
    /// </summary>
    public static IAnalyticsService Analytics { get; private set; }

    /// <summary>
    /// Collects the parameters for one event in a pooled dictionary. The report is meant to be sent
    /// once and then disposed, normally through using.
    /// </summary>
    public struct Report : IDisposable
    {
        private readonly string _eventId;
        private PooledDict<string, object> _parameters;

        /// <summary>
        /// Takes a dictionary from the pool at construction, so every report must be disposed to
        /// release it.
        /// </summary>
        public Report(string eventId) => (_eventId, _parameters) = (eventId, PooledDict<string, object>.Acquire());

        /// <summary>
        /// The attribute text is the key passed to Add, so each parameter id is meant to be added
        /// only once per report.
        /// </summary>
        public void AddParameter(AnalyticStringParameterIds id, string value) => _parameters.Dict.Add(id.GetAttribute().UnityAnalyticsName, value);

        public void AddParameter(AnalyticBoolParameterIds id, bool value) => _parameters.Dict.Add(id.GetAttribute().UnityAnalyticsName, value);

        public void AddParameter(AnalyticFloatParameterIds id, float value) => _parameters.Dict.Add(id.GetAttribute().UnityAnalyticsName, value);

        public void AddParameter(AnalyticIntParameterIds id, int value) => _parameters.Dict.Add(id.GetAttribute().UnityAnalyticsName, value);

        public void Send()
        {
            // Before initialization has succeeded, the report is dropped without an error.
            if (Analytics == null)
                return;

            // A default Report has a null event id, so sending one after initialization throws
            // instead of posting an unnamed event.
            if (string.IsNullOrEmpty(_eventId))
                throw new InvalidOperationException("Report is disposed or not initialized");

            Analytics.CustomData(_eventId, _parameters.Dict);
        }

        /// <summary>
        /// Releases the pooled dictionary through its own Dispose. The report should not be sent
        /// after this.
        /// </summary>
        public void Dispose()
        {
            _parameters.Dispose();
        }
    }

    public static async Task Initialize()
    {
        // A second call made while the first is still awaiting lands here.
        if (_DidInitialize == null)
        {
            throw new Exception("Already initializing");
        }

        if (_DidInitialize == true)
        {
            throw new Exception("Already initialized");
        }

        // Marks the run as in progress before the first await, so overlapping calls are rejected.
        _DidInitialize = null;

        try
        {
            InitializationOptions options = new InitializationOptions();
            // The demo-mode flag selects which Unity Services environment receives the events.
            options.SetEnvironmentName(EditorPrefUtils.IsDemoMode ? "demo" : "production");
            await UnityServices.InitializeAsync(options);

            // The consent check must pass before the service is exposed through Analytics. If it
            // fails, Analytics stays null and reports stay silent.
            await AnalyticsService.Instance.CheckForRequiredConsents();

            Analytics = AnalyticsService.Instance;
        }
        catch (ConsentCheckException e)
        {
            // Logs the consent failure, then rethrows it so the caller still sees the exception.
            Debug.LogError("Could Not set up Consent. Check :"+e.Reason);
            throw;
        }
        finally
        {
            // Runs on both success and failure. After a failure this leaves the flag false, so
            // Initialize may be called again.
            _DidInitialize = false;
        }

        // Reached only when no exception escaped the try block.
        _DidInitialize = true;
    }

    /// <summary>
    /// The returned report must be disposed, which every caller in Analytics does through using.
    /// </summary>
    public static Report StartReport(string eventId) => new Report(eventId);
}

/// <summary>
/// The event name string in each method is what the analytics service receives. Parameters appear
/// under their attribute text.
/// </summary>
public static class Analytics
{
    public static void ApplicationFocusChanged(bool enabled)
    {
        // using var disposes the report at method end, even if Send throws.
        using var report = AnalyticsManager.StartReport("applicationFocus");
        report.AddParameter(AnalyticBoolParameterIds.Enabled, enabled);
        report.Send();
    }

    public static void BackToCloudButtonPressed()
    {
        using var report = AnalyticsManager.StartReport("backToCloudButtonPressed");
        report.Send();
    }

    public static void BeginPressed()
    {
        using var report = AnalyticsManager.StartReport("beginPressed");
        report.Send();
    }

    public static void RestartGamePressed()
    {
        using var report = AnalyticsManager.StartReport("resetPressed");
        report.Send();
    }

    public static void SteamButtonPressed()
    {
        using var report = AnalyticsManager.StartReport("steamPressed");
        report.Send();
    }

    public static void DiscordButtonPressed()
    {
        using var report = AnalyticsManager.StartReport("discordPressed");
        report.Send();
    }

    public static void CheckpointAdded(CheckpointData data)
    {
        using var report = AnalyticsManager.StartReport("checkpointAdded");
        // The checkpoint's AgentId is sent under the CharacterIndex key.
        report.AddParameter(AnalyticIntParameterIds.CharacterIndex, data.AgentId);
        // The timestamp is sent as its ToString text, not as a number.
        report.AddParameter(AnalyticStringParameterIds.CheckpointTimestamp, data.Timestamp.ToString());
        // The positive and negative means come from GetMeanReward, and the overall mean comes from
        // MeanReward.
        report.AddParameter(AnalyticFloatParameterIds.MeanPositiveReward, data.GetMeanReward(CheckpointData.MeanTypes.Positive));
        report.AddParameter(AnalyticFloatParameterIds.MeanNegativeReward, data.GetMeanReward(CheckpointData.MeanTypes.Negative));
        report.AddParameter(AnalyticFloatParameterIds.MeanReward, data.MeanReward);
        report.Send();
    }

    public static void ClearProgressPressed()
    {
        using var report = AnalyticsManager.StartReport("clearProgressPressed");
        report.Send();
    }

    public static void CloudButtonPressed()
    {
        using var report = AnalyticsManager.StartReport("cloudButtonPressed");
        report.Send();
    }

    public static void CloudOpened(int cloudNumber)
    {
        using var report = AnalyticsManager.StartReport("cloudOpened");
        report.AddParameter(AnalyticIntParameterIds.CloudNumber, cloudNumber);
        report.Send();
    }

    public static void DataCleared()
    {
        using var report = AnalyticsManager.StartReport("dataCleared");
        report.Send();
    }

    public static void DioramaClicked(string levelId)
    {
        using var report = AnalyticsManager.StartReport("dioramaClicked");
        report.AddParameter(AnalyticStringParameterIds.LevelId, levelId);
        report.Send();
    }

    public static void ExitCloudButtonPressed()
    {
        using var report = AnalyticsManager.StartReport("exitCloudButtonPressed");
        report.Send();
    }

    public static void FellInWater(int characterIndex)
    {
        using var report = AnalyticsManager.StartReport("fellInWater");
        report.AddParameter(AnalyticIntParameterIds.CharacterIndex, characterIndex);
        report.Send();
    }

    public static void InstallDone(TimeSpan duration)
    {
        using var report = AnalyticsManager.StartReport("installDone");
        // The duration is converted to float seconds, so 1 minute 30.5 seconds is sent as 90.5.
        report.AddParameter(AnalyticFloatParameterIds.DurationSecs, (float)duration.TotalSeconds);
        report.Send();
    }

    public static void InstallFail(TimeSpan duration)
    {
        using var report = AnalyticsManager.StartReport("installFail");
        report.AddParameter(AnalyticFloatParameterIds.DurationSecs, (float)duration.TotalSeconds);
        report.Send();
    }

    public static void InstallStart()
    {
        using var report = AnalyticsManager.StartReport("installStart");
        report.Send();
    }

    public static void QuestCompeted(string questId)
    {
        using var report = AnalyticsManager.StartReport("questCompeted");
        report.AddParameter(AnalyticStringParameterIds.QuestId, questId);
        report.Send();
    }

    public static void QuestProgressReset(string questId)
    {
        using var report = AnalyticsManager.StartReport("questProgressReset");
        report.AddParameter(AnalyticStringParameterIds.QuestId, questId);
        report.Send();
    }

    public static void QuestUnlocked(string questId)
    {
        using var report = AnalyticsManager.StartReport("questUnlocked");
        report.AddParameter(AnalyticStringParameterIds.QuestId, questId);
        report.Send();
    }

    public static void SkipTutorialPressed()
    {
        using var report = AnalyticsManager.StartReport("skipTutorialPressed");
        report.Send();
    }

    public static void SoundToggle(bool enabled)
    {
        using var report = AnalyticsManager.StartReport("soundToggle");
        report.AddParameter(AnalyticBoolParameterIds.Enabled, enabled);
        report.Send();
    }

    public static void ToolButtonClick(LevelEditorTools tool)
    {
        using var report = AnalyticsManager.StartReport("toolButtonClick");
        // Sends the tool's enum member name as text.
        report.AddParameter(AnalyticStringParameterIds.ToolId, tool.ToString());
        report.Send();
    }

    public static void TrainingEnded(int cloudNumber, TimeSpan duration)
    {
        using var report = AnalyticsManager.StartReport("trainingEnded");
        // Uses the same seconds conversion as InstallDone, together with the cloud number.
        report.AddParameter(AnalyticFloatParameterIds.DurationSecs, (float)duration.TotalSeconds);
        report.AddParameter(AnalyticIntParameterIds.CloudNumber, cloudNumber);
        report.Send();
    }

    public static void TrainingStarted(int cloudNumber)
    {
        using var report = AnalyticsManager.StartReport("trainingStarted");
        report.AddParameter(AnalyticIntParameterIds.CloudNumber, cloudNumber);
        report.Send();
    }

    public static void WorldMapButtonPressed()
    {
        using var report = AnalyticsManager.StartReport("worldMapButtonPressed");
        report.Send();
    }

    public static void ZoomLinger(float zoomLevel, float timeInZoomSecs)
    {
        using var report = AnalyticsManager.StartReport("zoomLinger");
        report.AddParameter(AnalyticFloatParameterIds.ZoomLevel, zoomLevel);
        // This time is already in seconds, so it is sent without conversion.
        report.AddParameter(AnalyticFloatParameterIds.DurationSecs, timeInZoomSecs);
        report.Send();
    }
}
