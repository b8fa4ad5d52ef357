/*
 * Declares an empty Unity component with no fields or behaviour of its own.
 */
using Cinemachine;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Objects.Character;
using BrivoRo.Animo.Objects.Obstacle;
using BrivoRo.Animo.Tools;
using UnityEngine;

public class EnvironmentController : MonoBehaviour
{
}
