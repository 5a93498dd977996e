namespace SYDENOR.VTS.PL.SP.GraphPlayer
{
    /// <summary>
    /// Output indexes of two-way blocks, passed to PlayerBlock.TriggerOutput: the first output
    /// carries the "true" branch and the second the "false" branch.
    /// </summary>
    public static class EFlowOutput
    {
        public const int True = 0;
        public const int False = 1;
    }
}
