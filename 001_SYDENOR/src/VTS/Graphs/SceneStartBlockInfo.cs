/*
 * Pairs SceneStartBlock with PlayerSceneStartBlock, adding nothing beyond the base container.
 */
using SYDENOR.VTS.PL.SP.GraphPlayer;
using UnityEngine;

namespace SYDENOR.VTS.Graphs
{
    public class SceneStartBlockInfo : BlockInfoContainer<SceneStartBlock, PlayerSceneStartBlock>
    {
        public SceneStartBlockInfo() { }
    }
}
