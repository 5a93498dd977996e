/*
 * Shows one media overlay in front of the simulator's block UI. A FrontMediaState component on the
 * simulator keeps a single UIMediaDisplayer, so every front-media block reuses it after the first
 * one creates it. The first execution instantiates the "FrontMedia" prefab, places it just above
 * BehindBlocksUI and starts it fully transparent. The block's output fires only after Load's
 * callback has sized, positioned and revealed the media, or at once when the media path resolves
 * to nothing. Before a level switch, FrontMediaState clears and hides the displayer so the overlay
 * does not carry over.
 */
using SYDENOR.VTS.Medias;
using UnityEngine;
using UnityEngine.UI;

namespace SYDENOR.VTS.PL.SP.GraphPlayer
{
    public class FrontMediaState : MonoBehaviour
    {
        public UIMediaDisplayer Displayer { get; set; }

        private void Start()
        {
            // The subscription is paired with the removal in OnDestroy. Without it the scenario
            // would keep a handler on a destroyed component.
            ScenarioMain.Instance.BeforeSwitchLevel += BeforeSwitchLevel;
        }

        private void OnDestroy()
        {
            // The scenario singleton may already be gone during teardown, so the handler is
            // removed only while it still exists.
            if (ScenarioMain.Exists)
            {
                ScenarioMain.Instance.BeforeSwitchLevel -= BeforeSwitchLevel;
            }
        }

        private void BeforeSwitchLevel(ScenarioMain sender)
        {
            Clear();
        }

        /// <summary>
        /// Uses Displayer without a null check. BeforeSwitchLevel can fire once this component
        /// exists, even before any media has been displayed.
        /// </summary>
        private void Clear()
        {
            Displayer.Clear(false);
            Displayer.gameObject.SetActive(false);
        }
    }
    
    public class PlayerFrontMediaBlock : GenericPlayerBlock<Graphs.FrontMediaBlock>
    {
        public override void OnExecute()
        {
            // The state component lives on the simulator, so its Displayer outlives this block and
            // is shared by later front-media blocks.
            var frontMediaState = _sim.GetOrAddComponent<FrontMediaState>();
            var displayer = frontMediaState.Displayer;
            CanvasGroup canvasGroup;

            if (displayer == null)
            {
                displayer = Prefabs.Instantiate<UIMediaDisplayer>("FrontMedia");
                _sim.BehindBlocksUI.parent.AddChildNormalized(displayer);
                // Index + 1 puts the displayer immediately after BehindBlocksUI among its
                // siblings, which in Unity UI draws it over that element.
                displayer.transform.SetSiblingIndex(_sim.BehindBlocksUI.GetSiblingIndex() + 1);
                displayer.transform.FitParentRect();
                frontMediaState.Displayer = displayer;
                
                canvasGroup = displayer.GetOrAddComponent<CanvasGroup>();
                // Kept invisible until the first load finishes and the media has been sized, so it
                // never shows at a wrong size.
                canvasGroup.alpha = 0;
            }
            else
            {
                // A reused displayer keeps the alpha it had after its last display.
                canvasGroup = displayer.GetOrAddComponent<CanvasGroup>();
            }
            
            var  editableMedia = displayer.GetComponent<UIEditableMedia>();
            var media = MediaManager.Instance.GetMediaByPath(Model.MediaReference.Value);

            if (media != null)
            {
                displayer.gameObject.SetActive(true);
                displayer.Load(media, () =>
                {
                    // The parent rect is read inside the callback, after loading, so size and
                    // position use the current layout.
                    Rect parentRect = displayer.transform.parent.GetComponent<RectTransform>().rect;
                    editableMedia.ApplySize(Model.Size.Value, parentRect);
                    editableMedia.ApplyPosition(Model.Alignment, parentRect, Model.XOffset.Value, Model.YOffset.Value);
                    canvasGroup.alpha = 1;
                        
                    // Output fires only after loading, so the next block waits for the media to
                    // appear.
                    TriggerOutput(0);
                }, true);
            }
            else
            {
                // A path with no matching media clears and hides any previous overlay, and
                // execution still continues on output 0.
                displayer.Clear();
                displayer.gameObject.SetActive(false);
                TriggerOutput(0);
            }
        }
    }
}
