/*
 * Holds one connector endpoint, a player block plus an integer index on it. It counts as connected
 * exactly when the block reference is non-null, so the parameterless constructor yields an
 * unconnected endpoint.
 */
using SYDENOR.VTS.Graphs;

namespace SYDENOR.VTS.PL.SP.GraphPlayer
{
    public class ConnectorInfo
    {
        #region Members

        public PlayerBlock block;
        public int index;

        public bool IsConnected
        {
            get { return block != null; }
        }
        #endregion
        #region Constructors

        public ConnectorInfo()
        {
        }

        public ConnectorInfo(PlayerBlock block, int index)
        {
            Set(block, index);
        }
        #endregion

        public void Set(PlayerBlock block, int index)
        {
            this.block = block;
            this.index = index;
        }
    }
}
