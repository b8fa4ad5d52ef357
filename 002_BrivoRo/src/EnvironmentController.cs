using Animo.Analytics.AI;
using ChallengeTool.VisitorSimulator;
using BrivoRo.Animo.Analysis;
using BrivoRo.Animo.Analysis.Worlds;
using Cinemachine;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.GridBehaviourSystems.Training;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Objects.Character;
using BrivoRo.Animo.Objects.Decoration;
using BrivoRo.Animo.Objects.Obstacle;
using BrivoRo.Animo.Tools;
using UnityEngine;
using PackageVersion = BrivoRo.Animo.Analysis.Stats.PackageVersion;

/// <summary>
/// Holds no members, so as a component it adds no behaviour of its own.
/// </summary>
public class EnvironmentController : MonoBehaviour
{
}
