/*
 * Pairs InteractiveZoneBlock with PlayerInteractiveZoneBlock and declares the block's clicked-zone
 * variables: the zone index as an int and six floats for the X, Y, PosX, PosY, SizeX and SizeY
 * values.
 */
using System.Collections.Generic;
using UnityEngine;
using SYDENOR.VTS.PL.SP.GraphPlayer;

namespace SYDENOR.VTS.Graphs
{
    public class InteractiveZoneBlockInfo : BlockInfoContainer<InteractiveZoneBlock, PlayerInteractiveZoneBlock>
    {
        public override IEnumerable<VTSVarDefinition> GetVariables()
        {
            yield return new BlockVarDefinition<int>(InteractiveZoneBlock.VAR_CLICKED_INDEX);

            yield return new BlockVarDefinition<float>(InteractiveZoneBlock.VAR_CLICKED_X);
            yield return new BlockVarDefinition<float>(InteractiveZoneBlock.VAR_CLICKED_Y);
            yield return new BlockVarDefinition<float>(InteractiveZoneBlock.VAR_CLICKED_POS_X);
            yield return new BlockVarDefinition<float>(InteractiveZoneBlock.VAR_CLICKED_POS_Y);
            yield return new BlockVarDefinition<float>(InteractiveZoneBlock.VAR_CLICKED_SIZE_X);
            yield return new BlockVarDefinition<float>(InteractiveZoneBlock.VAR_CLICKED_SIZE_Y);
        }
    }
}
