/*
 * Runtime base for a graph block. It holds the model, its parent scene, the connector slots that
 * PlayerGraph wires, and the timing and per-frame counters that GraphManager reads. Subclasses
 * implement OnExecute and may override the empty lifecycle hooks. GraphManager calls DoExecute,
 * DoUpdate and Exit, and a block leaves through TriggerOutput, which hands control back to the
 * manager. PlayerBlockDisplayable adds a prefab UI, created on execute and interrupted on exit.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using SYDENOR.VTS.Graphs;

namespace SYDENOR.VTS.PL.SP.GraphPlayer
{
    public abstract class PlayerBlock
    {
        public Block Block { get; private set; }
        public GraphManager Manager { get; set; }

        /// <summary>
        /// Each input keeps a list because many outputs can link to one input, while each output
        /// links to a single target.
        /// </summary>
        public List<ConnectorInfo>[] Inputs { get; private set; }
        public ConnectorInfo[] Outputs { get; private set; }

        public int TriggeredInput { get; set; }

        public long TimestampStart { get; private set; }
        public float StartTime { get; private set; }
        public float TimeElapsed { get; private set; }

        public Scene ParentScene { get; private set; }

        public int LastExecutionFrame { get; set; }
        public int ExecCount { get; set; }

        public bool IsInFunction => OwnerFunction != null;
        public PlayerGroupBlock OwnerFunction { get; set; }

        public void Init(Block block, Scene scene)
        {
            Block = block;
            ParentScene = scene;
            // Connector counts mirror the model. OnInit runs last, so overrides see Block,
            // ParentScene, the connectors and _sim already set.
            SetInputs(Block.Inputs.Count);
            SetOutputs(Block.Outputs.Count);
            _sim = Singleton<ScenarioMain>.Instance;
            OnInit();
        }

        /// <summary>
        /// Replaces the whole array and drops existing links; PlayerGraph uses this to size group
        /// start and end blocks to match their container.
        /// </summary>
        public void SetInputs(int count)
        {
            Inputs = new List<ConnectorInfo>[count];
            for (int i = 0; i < count; i++)
            {
                Inputs[i] = new List<ConnectorInfo>(1);
            }
        }

        public void SetOutputs(int count)
        {
            Outputs = new ConnectorInfo[count];
            for (int i = 0; i < count; i++)
            {
                Outputs[i] = new ConnectorInfo();
            }
        }

        protected ScenarioMain _sim;

        public abstract void OnExecute();

        /// <summary>
        /// Needs Manager, which GraphManager.Init assigns.
        /// </summary>
        public void TriggerOutput(int outputIndex)
        {
            Manager.TriggerOutput(this, outputIndex);
        }

        public virtual void OnInit()
        {
        }

        public virtual void OnGlobalScenarioStart()
        {
        }

        public virtual void OnScenarioStart()
        {
        }

        public void DoExecute()
        {
            // Whole seconds since the Unix epoch, taken from UTC.
            TimestampStart = (long)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0)).TotalSeconds;
            StartTime = Time.time;

            OnExecute();
        }

        public void DoUpdate()
        {
            // Adds each frame's time while the block is current.
            TimeElapsed += Time.deltaTime;
            OnUpdate();
        }

        public virtual void OnUpdate()
        {
        }

        public virtual void Exit()
        {
        }

        public virtual void DoDestroy()
        {
        }

        public virtual void OnScenarioEnd()
        {
        }

        public virtual void OnGlobalScenarioEnd()
        {
        }

        public virtual void Reset()
        {
        }

        /// <summary>
        /// A block with no outputs stays where it is when skipped.
        /// </summary>
        public void Skip()
        {
            if (Block.HasOutputs)
            {
                TriggerOutput(0);
            }
        }
    }

    public class PlayerBlockDisplayable<PB, B> : GenericPlayerBlock<B> where PB : GenericPlayerBlock<B> where B : Block
    {
        public UIPlayerBlock<PB, B> UIPlayerBlock { get; private set; }

        public override void OnExecute()
        {
            // The prefab name is built from the block type; for example, type Quiz loads
            // UIQuizPlayer.
            UIPlayerBlock = Prefabs.Instantiate<UIPlayerBlock<PB, B>>("UI" + Block.Type + "Player");
            UIPlayerBlock.Init(this);
            // In preview recording, the new UI's GameObject is also passed to the scenario.
            if (PersistentSingleton<VTSPlayer>.Instance.LaunchInfo.PreviewRecord)
            {
                _sim.OnPopUIElement(UIPlayerBlock.gameObject);
            }
        }

        public override void Exit()
        {
            _sim.Update360Display();
            // Only interrupts a UI that this block created.
            if (UIPlayerBlock != null)
            {
                UIPlayerBlock.Interrupt();
            }
        }
    }

    /// <summary>
    /// Shortcut for when the player block type is GenericPlayerBlock&lt;B&gt; itself.
    /// </summary>
    public class PlayerBlockDisplayable<B> : PlayerBlockDisplayable<GenericPlayerBlock<B>, B> where B : Block
    {
    }
}
