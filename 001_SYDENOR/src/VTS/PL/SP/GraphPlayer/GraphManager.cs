/*
 * Runs a PlayerGraph one block at a time. Init builds the graph and links each block back here,
 * and BeginPlay enters the first block. After that, each block calls TriggerOutput to follow its
 * output link through MoveToBlock. MoveToBlock caps how often a block may run in one frame and
 * defers the excess to the next Update; it also routes entry into a new scene through a coroutine
 * before the block executes. A teleport stack lets the flow return to a saved block, and a call
 * stack pairs function calls with their group end. Dead ends and missing blocks end the scenario
 * after a delay.
 */
#pragma warning disable 0618
using System.Collections;
using System.Collections.Generic;
using SYDENOR.VTS.Graphs;
using UnityEngine;

namespace SYDENOR.VTS.PL.SP.GraphPlayer
{
    public class GraphManager : MonoBehaviour
    {
        public PlayerGraph Graph { get; private set; }
        public PlayerBlock Current { get; private set; }
        public PlayerSceneEndBlock _lastSceneEndBlock;
        /// <summary>
        /// Never below 1: the setter clamps, so 0 or −5 become 1.
        /// </summary>
        private int _maxBlockExecByFrame = 1;
        public int MaxBlockExecByFrame
        {
            get => _maxBlockExecByFrame;
            set
            {
                _maxBlockExecByFrame = Mathf.Max(value, 1);
            }
        }
        /// <summary>
        /// One-shot flag. It is consumed by the next block that MoveToBlock actually enters, and
        /// that block is Reset before it runs.
        /// </summary>
        public bool ResetNextBlock { get; set; }

        private Stack<StackedBlock> _teleportStack = new Stack<StackedBlock>();
        private Stack<PlayerFunctionCallBlock> _callStack = new Stack<PlayerFunctionCallBlock>();

        private int _frameCount;
        private Scene _currentScene;
        /// <summary>
        /// Block waiting for the next Update, set when MoveToBlock defers; only one can be pending
        /// at a time.
        /// </summary>
        private PlayerBlock _delayedTarget;
        private int _delayedInputIndex;

        private ScenarioMain _sim;

        public void Init(Graph graph)
        {
            _sim = Singleton<ScenarioMain>.Instance;
            Graph = new PlayerGraph(graph, _sim.VR);

            foreach (PlayerBlock block in Graph.AllPlayerBlocks)
            {
                // Blocks reach this manager only through this reference, so Init must come before
                // BeginPlay and any TriggerOutput.
                block.Manager = this;
            }
        }

        public void BeginPlay(Block startBlock, int inputIndex = 0)
        {
            PlayerBlock block = null;
            if (startBlock != null)
            {
                // A start block that is null or not found in the graph falls back to Graph.Start.
                block = Graph.AllPlayerBlocks.Find(b => b.Block == startBlock);
            }
            if (block == null)
            {
                block = Graph.Start;
            }

            // An input index out of range falls back to input 0.
            if (block != null && inputIndex >= block.Inputs.Length)
            {
                inputIndex = 0;
            }
            MoveToBlock(block, inputIndex);
        }

        private void Update()
        {
            _frameCount++;
            // A pending block keeps waiting while the scenario is paused.
            if (_delayedTarget != null && !_sim.Paused)
            {
                PlayerBlock block = _delayedTarget;
                // Cleared before the call; otherwise MoveToBlock would see a pending target and
                // defer the same block again.
                _delayedTarget = null;
                MoveToBlock(block, _delayedInputIndex);
            }

            if (Current != null)
            {
                Current.DoUpdate();
            }
        }

        public void TriggerOutput(PlayerBlock block, int outputIndex)
        {
            // Outputs triggered while the scenario is ending are dropped.
            if (_sim.Ending)
            {
                return;
            }

            if (Current != null)
            {
                Current.Exit();
                // Nulled so that MoveToBlock does not call Exit a second time.
                Current = null;
            }

            if (outputIndex < block.Outputs.Length)
            {
                ConnectorInfo sourceInfo = block.Outputs[outputIndex];
                if (sourceInfo.IsConnected)
                {
                    MoveToBlock(sourceInfo.block, sourceInfo.index);
                }
                else
                {
                    Utils.LogWarning("No linked block from block " + block.Block.Type + " at output " + outputIndex);
                    EndScenarioWithDelay();
                }
            }
            else
            {
                Utils.LogError("This block doesn't have enough outputs : " + block.Block.Type + " (" + outputIndex + ">" + block.Outputs.Length + ")");
                EndScenarioWithDelay();
            }
        }

        public void MoveToBlock(PlayerBlock block, int inputIndex)
        {
            if (block == null)
            {
                EndScenarioWithDelay();
            }
            else if (_delayedTarget != null || (block.LastExecutionFrame == _frameCount && block.ExecCount >= MaxBlockExecByFrame))
            {
                _delayedTarget = block;
                _delayedInputIndex = inputIndex;
            }
            else
            {
                if (Current != null)
                {
                    Current.Exit();
                }

                Current = block;

                if (ResetNextBlock)
                {
                    ResetNextBlock = false;
                    Current.Reset();
                }

                if (Current is PlayerSceneEndBlock se)
                {
                    _lastSceneEndBlock = se;
                }

                // ExecCount counts entries within the current frame only, so it restarts at the
                // first entry of a new frame.
                if (Current.LastExecutionFrame != _frameCount)
                {
                    Current.LastExecutionFrame = _frameCount;
                    Current.ExecCount = 0;
                }
                Current.ExecCount++;

                Current.TriggeredInput = inputIndex;

                // Switches scene in two cases. The first is when the block belongs to another
                // scene and either sits outside a function or no scene is loaded yet. The second
                // is whenever the block is a scene start block. Otherwise, blocks inside functions
                // run in the caller's scene.
                if (((Current.ParentScene != null && Current.ParentScene != _currentScene) && (!Current.IsInFunction || _currentScene == null)) || Current is PlayerSceneStartBlock)
                {
                    SceneTransition transition = null;
                    // The transition is picked by the input through which the last scene end block
                    // was entered, and only when that index exists in the current scene's
                    // transition list. Otherwise no transition is used.
                    if (_currentScene != null && _lastSceneEndBlock != null && _lastSceneEndBlock.TriggeredInput < _currentScene.Transitions.Count)
                    {
                        transition = _currentScene.Transitions[_lastSceneEndBlock.TriggeredInput];
                    }
                    StartCoroutine(Coroutine_SwitchScene(Current.ParentScene, inputIndex, transition));
                }
                else
                {
                    Current.DoExecute();
                }
            }
        }

        /// <summary>
        /// Interactive zones are disabled before the switch. Current executes only once the
        /// scenario's own scene-switch coroutine has finished.
        /// </summary>
        IEnumerator Coroutine_SwitchScene(Scene newScene, int inputIndex, SceneTransition transition)
        {
            if (PlayerInteractiveZoneManager.Exists)
            {
                PlayerInteractiveZoneManager.Get().DisableAllZones();
            }

            yield return _sim.StartCoroutine(_sim.SwitchScene_Coroutine(newScene, inputIndex, transition));

            _currentScene = newScene;
            Current.DoExecute();
        }

        /// <summary>
        /// Saves where the flow is: the current block with input 0, or if there is none, the
        /// pending block with its input, which then stops being pending.
        /// </summary>
        public void SaveCurrentBlockToTeleportStack()
        {
            if (Current != null)
            {
                _teleportStack.Push(new StackedBlock { Block = Current });
            }
            else if (_delayedTarget != null)
            {
                _teleportStack.Push(new StackedBlock { Block = _delayedTarget, InputIndex = _delayedInputIndex });
                _delayedTarget = null;
            }
        }

        /// <summary>
        /// Returns to the most recently saved block; with an empty stack the scenario ends.
        /// </summary>
        public void PopTeleportStack()
        {
            if (_teleportStack.Count > 0)
            {
                StackedBlock popped = _teleportStack.Pop();
                MoveToBlock(popped.Block, popped.InputIndex);
            }
            else
            {
                EndScenarioWithDelay();
            }
        }

        public Dictionary<string, PlayerGroupBlock> Functions { get; private set; } = new Dictionary<string, PlayerGroupBlock>();
        /// <summary>
        /// A known function receives the call block's parameters, the caller is pushed and recorded
        /// as LastCaller, and the flow enters the function's start block through the same input. An
        /// unknown name moves on through output 0 if the call block has one, and otherwise ends the
        /// scenario.
        /// </summary>
        public void CallFunction(PlayerFunctionCallBlock functionCall, int inputIndex)
        {
            string name = functionCall.Model.FunctionName.Value;
            if (Functions.TryGetValue(name, out PlayerGroupBlock function))
            {
                functionCall.ApplyParams(function.Model);
                _callStack.Push(functionCall);
                function.LastCaller = functionCall;
                MoveToBlock(function.StartBlock, inputIndex);
            }
            else if (functionCall.Outputs.Length > 0)
            {
                functionCall.TriggerOutput(0);
            }
            else
            {
                EndScenarioWithDelay();
            }
        }

        /// <summary>
        /// Plain groups continue from the end block's own outputs, which PlayerGraph rewired to the
        /// group's outside links. Functions return through the top caller when it is this group's
        /// LastCaller, popping it; otherwise through LastCaller without popping; otherwise the
        /// scenario ends.
        /// </summary>
        public void EndGroup(PlayerGroupEndBlock playerGroupEndBlock, int outputIndex)
        {
            if (!playerGroupEndBlock.GroupBlock.Model.IsFunction.Value)
            {
                playerGroupEndBlock.TriggerOutput(outputIndex);
            }
            else if (_callStack.Count > 0 && _callStack.Peek() == playerGroupEndBlock.GroupBlock.LastCaller)
            {
                _callStack.Pop().TriggerOutput(outputIndex);
            }
            else if (playerGroupEndBlock.GroupBlock.LastCaller != null)
            {
                playerGroupEndBlock.GroupBlock.LastCaller.TriggerOutput(outputIndex);
            }
            else
            {
                EndScenarioWithDelay();
            }
        }

        private class StackedBlock
        {
            public PlayerBlock Block { get; set; }
            public int InputIndex { get; set; }
        }

        private void EndScenarioWithDelay()
        {
            _sim.EndScenarioWithDelay();
        }
    }
}
