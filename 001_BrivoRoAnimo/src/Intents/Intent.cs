using System;
using System.Collections.Generic;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Tools;

namespace BrivoRo.Animo.Intents
{
	/// <summary>
	/// Intents allow objects to invoke change on the simulation. Intents are functionally similar to commands,
	/// but allow for additional state such as affected cells (used by commands for UI), as well as child intents
	/// which can be e.g. a consequence of the main intent or should happen alongside it (remote activation).
	/// </summary>
	public abstract class Intent
	{
		/// <summary>
		/// Execution state 
		/// </summary>
		public enum States
		{
			Reset,
			Executed,
			Cancelled
		}

		private bool _isLeased;
		/// <summary>
		/// The grid object which fired this intent
		/// </summary>
		public GridObject Source { get; private set; }
		/// <summary>
		/// The grid objects which caused this intent. They are passed on to all child intents on execute.
		/// </summary>
		public readonly HashSet<GridObject> Causers = new HashSet<GridObject>();
		/// <summary>
		/// The list of intents which should happen because of or in conjunction with this one.
		/// By the time Execute is called it should be empty, but this list will be filled by
		/// the execute method.
		/// 
		/// For example, the spawner might want to spawn a new ball in front of it - this first
		/// intent would spawn the ball and add a "RollBallIntent" to its child intents, which
		/// the processor will also execute.
		/// </summary>
		private readonly List<Intent> _childIntents = new List<Intent>();
		public List<Intent> ChildIntents => _childIntents;
		/// <summary>
		/// Intents are sorted based on this value before they are executed. Most intents use
		/// pre-defined static values - see <see cref="IntentPriorities"/>
		/// </summary>
		public abstract float Priority { get; }
		/// <summary>
		/// The state in the execution flow this intent is in. About to execute? Already
		/// executed? <see cref="IntentExecutor"/>.
		/// </summary>
		public States IntentState { get; private set; }
		public VoxelGrid Grid { get; private set; }
		/// <summary>
		/// Ids increase for every constructed instance; pooled reuse keeps the old id.
		/// </summary>
		public int id = count++;
		public static int count = 0;

		#region Pool
		private static readonly Dictionary<Type, Stack<Intent>> Pool = new Dictionary<Type, Stack<Intent>>();
		#endregion

		public bool WasCausedBy(GridObject causer) => Causers.Contains(causer);
		protected virtual void AddSecondaryCausers(HashSet<GridObject> outCausers) {}

		public static T LeaseFromPool<T>(VoxelGrid grid, GridObject source) where T : Intent, new()
		{
			if (grid == null)
			{
				throw new ArgumentNullException(nameof(grid));
			}
			var type = typeof(T);

			T made;
			// Intents are reused per concrete type; fields set by a lease must be reset in
			// OnRecycle.
			if (Pool.TryGetValue(type, out var stack) == false || stack.Count == 0) made = new T();
			else made = (T) stack.Pop();
			made._isLeased = true;
			made.Source = source;
			// The lease also records the intent on the source, so source must not be null.
			source.IntentsFiredThisTurn.Add(made);
			made.Grid = grid;
			return made;
		}

		public void Recycle()
		{
			OnRecycle();
			Causers.Clear();
			_childIntents.Clear();
			Source = null;
			Grid = null;
			IntentState = States.Reset;
			var type = GetType();
			// Only leased instances return to the pool, and the reset above still runs for the
			// others.
			if (_isLeased == false) return;
			// Ensure that the type is in the pool
			if (Pool.TryGetValue(type, out var stack) == false) stack = Pool[type] = new Stack<Intent>();
			stack.Push(this);
		}

		public void CalculateAffectedCells(List<Vec2Int> outAffectedCells)
		{
			OnValidate();
			OnCalculateAffectedCells(outAffectedCells);
		}

		/// <summary>
		/// Execute an intent, and all its child intents. We do not know which child intents will
		/// run until this intent is executed, so any subsequent executes need to occur outside of this
		/// call.
		/// </summary>
		public void Execute()
		{
			OnValidate();
			// OnValidate runs before this check, so an invalid intent throws its validation error
			// first.
			if (IntentState != States.Reset) throw new InvalidOperationException($"Intent {this} was already executed");
			IntentState = States.Executed;
			OnExecute(_childIntents);
			// Causers are added after OnExecute, so child intents receive them here and not while
			// they are being created.
			Causers.Add(Source);
			AddSecondaryCausers(Causers);
			foreach (var childIntent in _childIntents)
			{
				if (childIntent == null)
				{
					AnimoLogger.LogWarning($"Child intent of {this} is null");
					continue;
				}
				childIntent.Causers.UnionWith(Causers);
			}
		}

		public void Cancel()
		{
			// Only intents still in Reset can be cancelled; cancelling twice throws.
			if (IntentState != States.Reset) throw new InvalidOperationException($"Intent {this} was already executed, with priority {Priority}");
			IntentState = States.Cancelled;
			OnCancel();
		}

		protected virtual void OnRecycle() { }

		protected virtual void OnValidate() { }

		/// <summary>
		/// Gets all cells which will be affected by this component. Used for animation,
		/// so will not necessarily be called if this intent was generated by something
		/// else.
		/// </summary>
		protected abstract void OnCalculateAffectedCells(List<Vec2Int> outAffectedCells);

		protected abstract void OnExecute(List<Intent> outChildIntents);

		protected virtual void OnCancel() {}
		protected virtual void PostExecute() {}
	}
}
