/*
 * Resolves a conflict by executing every given intent in list order, with nothing filtered.
 */
using System.Collections.Generic;


namespace BrivoRo.Animo.Intents.ConflictResolvers
{
	public static class ExecuteAllConflictResolver
	{
		public static void Resolve(List<Intent> originalIntents)
		{
			foreach (var intent in originalIntents)
			{
				intent.Execute();
			}
		}
	}
}
