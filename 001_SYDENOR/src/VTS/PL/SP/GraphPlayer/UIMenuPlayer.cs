/*
 * Plays a menu block. OnInit builds a UIMenu from the block's template, fits it under this object,
 * and initialises it with the choices to display and those already picked. When the menu reports
 * the end of init, the panel fades in and enables raycasts. A selection disables input and records
 * the choice and a "menu" game event. After a delay it fades out and fires the block output.
 */
using UnityEngine;
using UnityEngine.UI;
using SYDENOR.VTS;
using SYDENOR.VTS.Graphs;
using SYDENOR.VTS.Medias;
using SYDENOR.VTS.PL.Medias;

namespace SYDENOR.VTS.PL.SP.GraphPlayer
{
    public class UIMenuPlayer : UIPlayerBlock<PlayerMenuBlock, MenuBlock>
	{
		[SerializeField]
		private UIBackgroundMedia _backgroundMedia;

		public const float ANIM_DURATION = 0.25f;

        protected override void OnInit()
		{
			MenuTemplate template = Model.TemplateInfo; ;
			gameObject.SetVisible(false);

			UIMenu menu = UIMenu.CreateFromTemplate(template);
			transform.Fit(menu.transform);
			menu.transform.localRotation = Quaternion.identity;

			menu.OnInitEnd = OnInitEnd;
			menu.OnChoiceSelected = OnChoiceSelected;

			menu.Init(Model, template, Block.ChoicesToDisplay, _backgroundMedia, Block.AlreadySelectedChoices);
		}
		void OnInitEnd()
		{
			Tweener.Begin(gameObject, ANIM_DURATION).Visible().Smooth(true).SetCallback(OnOpenAnimEnd);
		}
		void OnOpenAnimEnd()
		{
			gameObject.SetBlocksRaycasts(true);
		}
		void OnChoiceSelected(int choiceIndex)
		{
			gameObject.SetBlocksRaycasts(false);
			Block.AlreadySelectedChoices.Add(choiceIndex);
			_sim.AddGameEvent(new GameEvent(Block, "menu", choiceIndex));
			Tweener.Begin(gameObject, ANIM_DURATION).Hidden().Smooth(true).SetDelay(ANIM_DURATION).SetCallback(()=>
			{
				OnCloseAnimationEnd(choiceIndex);
			}); ;
		}
		void OnCloseAnimationEnd(int choiceIndex)
		{
			// Unity defers Destroy to the end of the frame, so the output below still fires.
			Destroy(gameObject);
			if (!Model.PreviousChoicesAvailable.Value)
				choiceIndex++;
			Block.TriggerOutput(choiceIndex);
		}

	}
}
