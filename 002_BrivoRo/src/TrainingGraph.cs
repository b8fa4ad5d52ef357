/*
 * Draws a stacked reward-per-checkpoint graph for one agent and training session by packing
 * normalized values into a texture that the graph image's shader reads. Update notices changes to
 * SessionId or AgentId, reloads checkpoints from the database and rebuilds the texture. Database
 * insert events for the same agent and session append a checkpoint and rebuild it too. UpdateGraph
 * computes the vertical range, writes one texture row per reward function plus a net-total row,
 * and sends range, start position and counts to a per-instance material copy. UpdateGuideline
 * snaps a hover line to the nearest column and exposes the checkpoint under it as
 * TargetCheckpoint.
 */
using System.Collections.Generic;
using Filtering;
using BrivoRo.Animo.Data;
using BrivoRo.Animo.Data.Database;
using BrivoRo.Animo.Rewards;
using BrivoRo.Animo.Unity.UI;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Serialization;
using UnityEngine.UI;

public class TrainingGraph : AnimoUIElement
{
    /// <summary>
    /// Disabled never smooths; Threshold smooths only when the column count reaches
    /// SmoothingThreshold; Always smooths every rebuild.
    /// </summary>
    public enum TrainingGraphSmoothingMode
    {
        Disabled,
        Threshold,
        Always
    }

    public int SmoothingThreshold = 100;
    /// <summary>
    /// Minimum number of graph columns. With fewer checkpoints the data is right-aligned after
    /// empty padding columns.
    /// </summary>
    [Range(0, 100)] public int MinIncrements = 10;
    /// <summary>
    /// When true, a synthetic zero checkpoint is placed before the loaded ones as the graph's first
    /// column.
    /// </summary>
    public bool StartAtZero = true;

    [EditModeOnly, Range(0, 1)] public float ZeroLinePosition = 0.5f;
    [EditModeOnly] public float MaxY = 10;

    [Header("References")]
    public Image GraphImage;

    [Header("State")]
    public int? AgentId;
    public string SessionId;
    public TrainingGraphSmoothingMode SmoothingMode;

    [EditModeOnly] public float MinY = 0;

    [ReadOnly] public Texture2D GraphData;

    public Animator Animator;
    [AnimatorParameter] public int Anim_IsFirstCheckpoint;

    /// <summary>
    /// Compared in Update to detect a change of agent or session.
    /// </summary>
    private int? _lastAgentId;
    private string _lastSessionId;
    /// <summary>
    /// Captured in Awake and restored by ClearGraph; UpdateGraph also restarts its range search
    /// from the initial minimum.
    /// </summary>
    private float _initialZeroLinePosition;
    private float _initialMinY;
    private float _initialMaxY;

    private Filtering.SavitzkyGolayFilter _smoothingFilter;
    private int _smoothingFilterSidePoints = 5;
    private int _smoothingFilterPolynomialOrder = 1;

    private List<CheckpointData> _checkpoints = new();
    private Vector2 _pointerRectPosition;

    /// <summary>
    /// Returned as TargetCheckpoint when the pointer is over the padding or the first column.
    /// </summary>
    private CheckpointData _zeroCheckpoint;

    public CheckpointData TargetCheckpoint { get; private set; }

    /// <summary>
    /// Example: MinIncrements 10 with 4 checkpoints gives 10 columns and a PaddingPrefix of 6, so
    /// the checkpoints fill columns 6 to 9. With 15 checkpoints there are 15 columns and no
    /// padding.
    /// </summary>
    public int IncrementCount => Mathf.Max(MinIncrements, _checkpoints.Count);

    public int PaddingPrefix => Mathf.Max(0, MinIncrements - _checkpoints.Count);
    public int ZeroCheckpointOffet => StartAtZero ? 1 : 0;

    /// <summary>
    /// Normalized x of the first data column, measured between first and last column centres; the
    /// 10-column, 6-padding case gives 6/9, about 0.667.
    /// </summary>
    public float DataStartPosition => PaddingPrefix / (IncrementCount - 1f);

    private readonly int _shader_graphData = Shader.PropertyToID("_GraphData");
    private readonly int _shader_dataStartPosition = Shader.PropertyToID("_DataStartPosition");
    private readonly int _shader_rewardCount = Shader.PropertyToID("_RewardCount");
    private readonly int _shader_rewardMinColor = Shader.PropertyToID("_RewardMinColor");
    private readonly int _shader_rewardMaxColor = Shader.PropertyToID("_RewardMaxColor");
    private readonly int _shader_zeroPosition = Shader.PropertyToID("_ZeroPosition");
    private readonly int _shader_guidelinePosition = Shader.PropertyToID("_GuidelinePosition");

    /// <summary>
    /// Read through materialForRendering so values go to the material the image actually draws
    /// with.
    /// </summary>
    private Material material => GraphImage.materialForRendering;

    protected override void Awake()
    {
        base.Awake();

        _initialZeroLinePosition = ZeroLinePosition;
        _initialMinY = MinY;
        _initialMaxY = MaxY;

        // Unsubscribed in OnDestroy so a destroyed graph stops receiving database events.
        AnimoSystem.Database.Checkpoints.TableModified += OnCheckpointsUpdated;
    }

    private void OnDestroy()
    {
        AnimoSystem.Database.Checkpoints.TableModified -= OnCheckpointsUpdated;
    }

    private void Update()
    {
        // A material without graph data, as on the first frame, gets initialized and drawn once.
        // ClearGraph assigns a 0x0 texture, which is not null, so it does not trigger this again.
        if (material.GetTexture(_shader_graphData) == null)
        {
            InitializeGraph();
            UpdateGraph();
        }

        UpdateGuideline();

        // Any change of either id reloads the checkpoint list and redraws the graph.
        if (SessionId != _lastSessionId || AgentId != _lastAgentId)
        {
            _lastSessionId = SessionId;
            _lastAgentId = AgentId;
            UpdateCheckpoints();
            UpdateGraph();
        }

        // True when at most the synthetic zero checkpoint is present, or nothing at all.
        Animator.TrySetBool(Anim_IsFirstCheckpoint, _checkpoints.Count <= 1);
    }

    private void InitializeGraph()
    {
        if (GraphImage == null)
            throw new System.Exception("GraphImage is required.");

        // The material is copied so shader values set here reach only this graph, not the shared
        // material asset.
        GraphImage.material = Instantiate(GraphImage.material);

        _smoothingFilter = new Filtering.SavitzkyGolayFilter(_smoothingFilterSidePoints, _smoothingFilterPolynomialOrder);

        List<RewardUISettings.ColorTuple> colorTuples = PrefabLibrary.Instance.RewardUIOptions.RewardColorPairs;
        for (int i = 0; i < colorTuples.Count; i++)
        {
            RewardUISettings.ColorTuple tuple = colorTuples[i];
            // Reward colour slots start at 1. The numbered property names are looked up by name.
            int offsetIndex = i + 1;
            material.SetColor(Shader.PropertyToID("_RewardMaxColor" + offsetIndex), tuple.MainColor);
            material.SetColor(Shader.PropertyToID("_RewardMinColor" + offsetIndex), tuple.SecondaryColor);
        }

        // Only the zero line is set here; the data texture comes from the UpdateGraph call that
        // follows in Update.
        material.SetFloat(_shader_zeroPosition, ZeroLinePosition);
    }

    public void ClearGraph()
    {
        if (GraphImage == null)
            throw new System.Exception("GraphImage is required.");

        ZeroLinePosition = _initialZeroLinePosition;
        MinY = _initialMinY;
        MaxY = _initialMaxY;

        GraphData = new Texture2D(0, 0);
        material.SetTexture(_shader_graphData, GraphData);
        // A start of 1 and a reward count of 0 leave the shader nothing to draw.
        material.SetFloat(_shader_dataStartPosition, 1);
        material.SetFloat(_shader_rewardCount, 0);
        material.SetFloat(_shader_zeroPosition, ZeroLinePosition);

        UpdateGuideline();
    }

    private void UpdateCheckpoints()
    {
        _checkpoints.Clear();

        // With either id missing the list stays empty, and UpdateGraph then clears the graph.
        if (AgentId == null || SessionId == null)
            return;

        _zeroCheckpoint = new CheckpointData(AgentId.Value, 0, SessionId)
        {
            RewardFunctions = new List<RewardFunction>()
        };
        if (StartAtZero)
            _checkpoints.Add(_zeroCheckpoint);
        // Loaded checkpoints go into the same list, after the zero checkpoint when it is present.
        AnimoSystem.Database.Checkpoints.GetAgentCheckpointsForSession(AgentId.Value, SessionId, _checkpoints);
        if (StartAtZero && _checkpoints.Count > 1)
        {
            // Get reward count from the first checkpoints so we can size the colors appropriately.
            _zeroCheckpoint.RewardFunctions = _checkpoints[1].RewardFunctions;
        }
    }

    private void UpdateGraph()
    {
        if (_checkpoints.Count == 0)
        {
            ClearGraph();
            return;
        }

        MinY = _initialMinY;
        MaxY = _initialMinY;
        // Example: negative means down to -2 and positive means up to 6 give MinY -2 and MaxY 6,
        // so ZeroLinePosition = InverseLerp(-2, 6, 0) = 0.25.
        foreach (var checkpoint in _checkpoints)
        {
            MinY = Mathf.Min(MinY, checkpoint.GetMeanReward(CheckpointData.MeanTypes.Negative));
            MaxY = Mathf.Max(MaxY, checkpoint.GetMeanReward(CheckpointData.MeanTypes.Positive));
        }

        ZeroLinePosition = Mathf.InverseLerp(MinY, MaxY, 0);

        material.SetFloat(_shader_zeroPosition, ZeroLinePosition);
        material.SetFloat(_shader_dataStartPosition, DataStartPosition);

        // The reward count comes from the first real checkpoint, skipping the zero checkpoint when
        // StartAtZero is set.
        int rewardCount = _checkpoints.Count > ZeroCheckpointOffet ? _checkpoints[ZeroCheckpointOffet].RewardFunctions.Count : 0;

        int xRes = IncrementCount;
        int yRes = rewardCount + 1; // add stack bar

        // A linear texture without mipmaps stores the positions as raw values with no sRGB
        // conversion. RGBA32 keeps only 8 bits per channel, so each position is rounded to steps
        // of 1/255.
        GraphData = new Texture2D(xRes, yRes, TextureFormat.RGBA32, 0, true);

        float[] rewards = new float[xRes];
        // Running totals per column, so each reward stacks on top of the ones before it.
        float[] combinedPositiveRewards = new float[xRes];
        float[] combinedNegativeRewards = new float[xRes];

        for (int rewardIndex = 0; rewardIndex < rewardCount; rewardIndex++)
        {
            bool isRewardPositive = true;
            for (int i = 0; i < _checkpoints.Count; i++)
            {
                var checkpoint = _checkpoints[i];
                var reward = 0f;
                if (rewardIndex < checkpoint.RewardFunctions.Count)
                {
                    // A missing reward function gives a null comparison, which is false, so it
                    // counts as negative. The sign used for stacking is the one seen at the last
                    // checkpoint that has this index.
                    isRewardPositive = checkpoint.RewardFunctions[rewardIndex]?.Scale > 0;
                    reward = checkpoint.MeanRewardByIndex(rewardIndex);
                }

                // Checkpoint i lives in column PaddingPrefix + i; padding columns keep reward 0.
                var offsetIndex = PaddingPrefix + i;
                rewards[offsetIndex] = reward;
            }

            switch (SmoothingMode)
            {
                // Smoothing applies a Savitzky–Golay filter, which fits a low-order polynomial
                // over a sliding window, across the whole row, padding included.
                case TrainingGraphSmoothingMode.Threshold when rewards.Length >= SmoothingThreshold:
                case TrainingGraphSmoothingMode.Always:
                    // Smooth signal
                    rewards = _smoothingFilter.Process(rewards);
                    break;
            }

            for (int i = 0; i < _checkpoints.Count; i++)
            {
                var offsetIndex = PaddingPrefix + i;

                float reward = rewards[offsetIndex];

                float lowerValuePosition;
                float upperValuePosition;

                // Positive rewards stack upward from the positive total and negative ones downward
                // from the negative total. With MinY -2 and MaxY 6, a reward of 2 on an empty
                // stack spans 0.25 to 0.5; a following -1 spans 0.125 to 0.25.
                if (isRewardPositive)
                {
                    float signalMin = combinedPositiveRewards[offsetIndex];
                    lowerValuePosition = Mathf.InverseLerp(MinY, MaxY, signalMin);
                    upperValuePosition = Mathf.InverseLerp(MinY, MaxY, signalMin + reward);
                    combinedPositiveRewards[offsetIndex] += reward;
                }
                else
                {
                    float signalMax = combinedNegativeRewards[offsetIndex];
                    lowerValuePosition = Mathf.InverseLerp(MinY, MaxY, signalMax + reward);
                    upperValuePosition = Mathf.InverseLerp(MinY, MaxY, signalMax);
                    combinedNegativeRewards[offsetIndex] += reward;
                }

                // Red holds the lower edge and green the upper edge of this reward's band, both
                // normalized to MinY..MaxY.
                GraphData.SetPixel(offsetIndex, rewardIndex, new Color(lowerValuePosition, upperValuePosition, 0, 0));
            }
        }

        // Setup stacked final row
        for (int i = 0; i < _checkpoints.Count; i++)
        {
            int offset = PaddingPrefix + i;
            // The extra top row stores the net total per column; continuing the example, 2 + -1 =
            // 1 maps to 0.375.
            float finalValuePosition = Mathf.InverseLerp(MinY, MaxY, combinedPositiveRewards[offset] + combinedNegativeRewards[offset]);
            GraphData.SetPixel(offset, rewardCount, new Color(finalValuePosition, 0, 0, 0));
        }

        // Apply uploads the pixel changes to the GPU; without it the shader would read stale data.
        GraphData.Apply();

        material.SetFloat(_shader_rewardCount, rewardCount);
        material.SetTexture(_shader_graphData, GraphData);

        UpdateGuideline();
    }

    private void UpdateGuideline()
    {
        // -1 lies outside the 0..1 range and is sent whenever the pointer is not over the graph.
        // Without hover the target is the latest checkpoint, unless the training manager reports
        // that the agent is not training.
        float guidelinePosition = -1;

        // Show graph value if training is enabled
        TargetCheckpoint = _checkpoints.Count >= 1 && TrainingSessionManager.Instance.IsAgentTraining(AgentId) != false
                ? _checkpoints[^1]
                : null;
        if (IsHovered)
        {
            Vector2 mousePosition = Pointer.current.position.ReadValue();
            // A null camera is the form used for Screen Space Overlay canvases.
            RectTransformUtility.ScreenPointToLocalPointInRectangle(GraphImage.rectTransform, mousePosition, null, out _pointerRectPosition);
            Rect rect = GraphImage.rectTransform.rect;

            guidelinePosition = Mathf.InverseLerp(rect.x, rect.xMax, _pointerRectPosition.x);

            int count = IncrementCount - 1;
            // Snaps to the nearest column centre. With 10 columns, a pointer at 0.4 gives 0.4 × 9
            // = 3.6, rounded to 4, so the line sits at 4/9.
            guidelinePosition = Mathf.Round(guidelinePosition * count) / count;

            int index = Mathf.RoundToInt(guidelinePosition * count);

            // Columns up to and including PaddingPrefix map to the zero checkpoint. With padding
            // 6, column 7 maps to _checkpoints[1].
            if (index > PaddingPrefix)
            {
                int checkpointIndex = index - PaddingPrefix;
                TargetCheckpoint = _checkpoints[checkpointIndex];
            }
            else
            {
                TargetCheckpoint = _zeroCheckpoint;
            }
        }

        material.SetFloat(_shader_guidelinePosition, guidelinePosition);
    }

    private void OnCheckpointsUpdated(CheckpointData checkpoint, ModificationType modificationType)
    {
        // Only changes for this graph's session and agent are handled.
        if (checkpoint.TrainingSessionId != SessionId)
            return;

        if (checkpoint.AgentId != AgentId)
            return;

        // Only inserts are handled: the new checkpoint is appended as the last column and the
        // graph is rebuilt. Other modification types are ignored.
        if (modificationType == ModificationType.Insert)
        {
            _checkpoints.Add(checkpoint);
            UpdateGraph();
        }
    }
}
