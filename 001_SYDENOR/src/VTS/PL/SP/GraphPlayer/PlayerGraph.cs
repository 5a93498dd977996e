/*
 * Turns a nested Graph model into runtime blocks. ReadGraph builds one level, links its blocks by
 * connector IDs, then recurses into group and scene blocks and splices each sub-graph in place of
 * its container. After splicing, the container's inputs lead straight into the sub-graph's start
 * block and its outputs leave from the sub-graph's end block. GraphManager can therefore walk a
 * flat graph with no nesting. Blocks from every level land in AllPlayerBlocks, and Start is the
 * root level's start block.
 */
using System.Collections.Generic;
using UnityEngine;
using SYDENOR.VTS.Graphs;
using System;

namespace SYDENOR.VTS.PL.SP.GraphPlayer
{
    public class PlayerGraph
    {
        /// <summary>
        /// Per-level result holding that level's blocks and its start and end; with several start
        /// or end blocks, the last one read wins.
        /// </summary>
        private class GraphInfo
        {
            public PlayerBlock Start { get; set; }
            public PlayerBlock End { get; set; }
            public List<PlayerBlock> Blocks { get; private set; }

            public GraphInfo()
            {
                Blocks = new List<PlayerBlock>();
            }
        }

        public PlayerBlock Start { get; set; }
        public List<PlayerBlock> AllPlayerBlocks { get; private set; }

        private VTSEngine _engine;
        private bool _vrMode;

        public PlayerGraph(Graph graph, bool vrMode)
        {
            _engine = PersistentSingleton<VTSEngine>.Instance;
            _vrMode = vrMode;
            AllPlayerBlocks = new List<PlayerBlock>();
            var info = ReadGraph(graph, null, null);
            Start = info.Start;
        }

        private GraphInfo ReadGraph(Graph graph, Scene scene, PlayerGroupBlock ownerFunction)
        {
            GraphInfo info = new GraphInfo();
            // The root level uses the scenario factory, and any level inside a scene uses the
            // scene factory; groups keep their parent's scene.
            BlockFactory blocksFactory = (scene == null ? _engine.ScenarioBlocksFactory : _engine.SceneBlocksFactory);
            foreach (Block model in graph.Blocks)
            {
                PlayerBlock block;
                // A block is built as its real type only if its type is registered, the factory
                // supports it and, in VR, it is VR-compatible. Otherwise it becomes a
                // PlayerUnknownBlock, which keeps its place and its links.
                if ((_engine.BlocksInfoByType.TryGetValue(model.Type, out BlockInfo blockInfo) && blocksFactory.HasType(model.Type)) && (!_vrMode || blockInfo.VRCompatible()))
                {
                    block = blockInfo.PlayerConstructor();
                }
                else
                {
                    block = new PlayerUnknownBlock();
                }

                // Set before Init so that OnInit can already see the owner.
                block.OwnerFunction = ownerFunction;
                block.Init(model, scene);
                AllPlayerBlocks.Add(block);
                info.Blocks.Add(block);
                if (model.IsStartBlock)
                {
                    info.Start = block;
                }
                else if (model.IsEndBlock)
                {
                    info.End = block;
                }
            }

            foreach (Link link in graph.Links)
            {
                // Links resolve only between blocks of this level. A link is skipped when its
                // blocks or connector IDs are not found.
                PlayerBlock sourceBlock = info.Blocks.Find(b => b.Block.ID.Value == link.SourceId.Value);
                PlayerBlock targetBlock = info.Blocks.Find(b => b.Block.ID.Value == link.TargetId.Value);
                if (sourceBlock != null && targetBlock != null)
                {
                    int outputIndex = sourceBlock.Block.Outputs.IndexOf(b => b.ID.Value == link.OutputId);
                    int inputIndex = targetBlock.Block.Inputs.IndexOf(b => b.ID.Value == link.InputId);
                    if (outputIndex >= 0 && inputIndex >= 0)
                    {
                        // Set replaces, so a second link from the same output overrides the first,
                        // while the input list collects every source.
                        sourceBlock.Outputs[outputIndex].Set(targetBlock, inputIndex);
                        targetBlock.Inputs[inputIndex].Add(new ConnectorInfo(sourceBlock, outputIndex));
                    }
                }
            }

            foreach (PlayerBlock blockBase in info.Blocks)
            {
                Scene subScene = scene;
                Graph subGraph = null;

                PlayerGroupBlock functionBlock = blockBase as PlayerGroupBlock;
                if (functionBlock != null)
                {
                    subGraph = functionBlock.Model.Graph;
                }
                else if (blockBase is PlayerSceneBlock sceneBlock)
                {
                    subScene = sceneBlock.Model.Scene;
                    subGraph = subScene.Graph;
                }
                else
                {
                    continue;
                }

                // A group flagged as a function becomes the owner of its contents. Plain groups
                // and scenes pass down the enclosing owner, so a plain group inside a function
                // still belongs to that function.
                PlayerGroupBlock ownerFunction2 = functionBlock != null && functionBlock.Model.IsFunction.Value ? functionBlock : null;
                ownerFunction2 = ownerFunction2 ?? ownerFunction;

                // The sub-graph's start and end are both used below without null checks, so each
                // group and scene graph needs a start and an end block.
                GraphInfo subGraphInfo = ReadGraph(subGraph, subScene, ownerFunction2);

                if (functionBlock != null)
                {
                    // Null if the sub-graph's start is not a PlayerGroupStartBlock.
                    functionBlock.StartBlock = subGraphInfo.Start as PlayerGroupStartBlock;
                    if (subGraphInfo.End is PlayerGroupEndBlock pe)
                    {
                        pe.GroupBlock = functionBlock;
                    }
                }

                // Input splice: each source that fed the container's input i is retargeted to
                // input i of the start block, and the container's inputs are emptied. For example,
                // X output 2 → container input 1 becomes X output 2 → start input 1.
                subGraphInfo.Start.SetInputs(blockBase.Inputs.Length);
                for (int i = 0; i < blockBase.Inputs.Length; i++)
                {
                    List<ConnectorInfo> blockSourceInfo = blockBase.Inputs[i];
                    List<ConnectorInfo> blockTargetInfo = subGraphInfo.Start.Inputs[i];
                    for (int j = 0; j < blockSourceInfo.Count; j++)
                    {
                        ConnectorInfo s = blockSourceInfo[j];
                        s.block.Outputs[s.index].block = subGraphInfo.Start;
                        blockTargetInfo.Add(s);
                    }
                    blockSourceInfo.Clear();
                }

                // Output splice: the end block takes over each container output, and the
                // container's output is disconnected. The target's input entry that named the
                // container now names the end block.
                subGraphInfo.End.SetOutputs(blockBase.Outputs.Length);
                for (int i = 0; i < blockBase.Outputs.Length; i++)
                {
                    ConnectorInfo blockSourceInfo = blockBase.Outputs[i];
                    ConnectorInfo blockTargetInfo = subGraphInfo.End.Outputs[i];
                    blockTargetInfo.Set(blockSourceInfo.block, blockSourceInfo.index);
                    blockSourceInfo.Set(null, 0);

                    if (blockTargetInfo.IsConnected)
                    {
                        // Find returns only the first matching entry.
                        ConnectorInfo linked = blockTargetInfo.block.Inputs[blockTargetInfo.index].Find(c => c.block == blockBase);
                        if (linked != null)
                        {
                            linked.block = subGraphInfo.End;
                        }
                    }
                }
            }

            return info;
        }
    }
}
