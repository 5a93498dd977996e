using SYDENOR.VTS.Graphs;

namespace SYDENOR.VTS.PL.SP.GraphPlayer
{
	public class PlayerCheckpointBlock : GenericPlayerBlock<CheckpointBlock>
	{
		/// <summary>
		/// Most recently passed checkpoint, shared by all graphs; return-to-checkpoint uses it, and
		/// it stays null until one runs.
		/// </summary>
		public static PlayerCheckpointBlock LastCheckpoint { get; private set; } = null;

		#region Inherited Methods
		public override void OnExecute()
		{
			LastCheckpoint = this;
			TriggerOutput(0);
		}

		// Not only reference is loss, the "graph manager" is recreated, so block returned from BloackHandler are diferrent
		public override void OnGlobalScenarioStart()
		{
			LastCheckpoint = null;
		}
		#endregion
	}
}
