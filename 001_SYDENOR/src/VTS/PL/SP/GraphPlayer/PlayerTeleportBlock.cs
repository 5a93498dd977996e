/*
 * Adds a named teleport target to a shared teleport menu the first time the block runs, creating
 * the menu if none exists. It always continues on output 0. ForceAdd marks the block as added
 * without creating a menu entry.
 */
using SYDENOR.VTS.Graphs;
using UnityEngine;

namespace SYDENOR.VTS.PL.SP.GraphPlayer
{
    public class PlayerTeleportBlock : GenericPlayerBlock<TeleportBlock>
    {
        private bool _alreadyAdded = false;

        public override void OnExecute()
        {
            if (!_alreadyAdded)
            {
                _alreadyAdded = true;

                // Text variables in the point name are replaced before it is shown.
                string name = ScenarioMain.ReplaceTextVariables(Model.PointName.GetText(true).Value, true);

                if (!Singleton<UITeleportMenu>.Exists)
                {
                    UITeleportMenu uitp = Prefabs.Instantiate<UITeleportMenu>();
                    _sim.DisplayOverBlocksUI(uitp.transform, true);
                }

                Singleton<UITeleportMenu>.Instance.AddTPTarget(name, this);
            }
            TriggerOutput(0);
        }

        public void ForceAdd()
        {
            _alreadyAdded = true;
        }
    }
}
