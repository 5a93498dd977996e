/*
 * Applies the player's font to a TMP_Text. A user-chosen font other than OpenSans takes priority.
 * Otherwise the project font is used, if a project is loaded, and failing both OpenSans.
 * UpdateFont runs on Start and again whenever SetUnderlay changes the shadow.
 */
using SYDENOR.VTS.Account;
using SYDENOR.VTS.PL.SP.Scorm;
using TMPro;
using UnityEngine;

namespace SYDENOR.VTS.PL
{
	[RequireComponent(typeof(TMP_Text))]
	public class VTSPlayerTMPText : MonoBehaviour
	{
		private TMP_Text _text;
		private bool _useLightFont;

		[SerializeField]
		private bool _underlay;

		[SerializeField]
		private bool _light;

		private void Start()
		{
			this.UpdateFont();
		}

		public void UpdateFont()
		{
			// The component and the light flag are read only on the first call, from the prefab's
			// font asset, before that asset is replaced below.
			if(this._text == null)
			{
				this._text = this.GetComponent<TMP_Text>();

				if(this._text.font)
				{
					this._useLightFont = this._text.font.name.EndsWith("-Light");
				}
			}

			string fontName = "OpenSans";
			string userDefinedFont = PersistentSingleton<VTSPlayer>.Instance.UserOptions.FontData.Value;

			if(userDefinedFont != "OpenSans")
			{
				fontName = userDefinedFont;
			}
			else if(PersistentSingleton<VTSEngine>.Instance.Project != null)
			{
				fontName = PersistentSingleton<VTSEngine>.Instance.Project.Font.Value;

				// The light weight and the -Light suffix apply only in the project-font branch:
				// project font "Roboto" with an original asset ending in "-Light" asks for
				// "Roboto-Light".
				if(this._light)
				{
					this._text.fontWeight = FontWeight.Light;
				}

				if(this._useLightFont)
				{
					fontName += "-Light";
				}
			}

			TMP_FontAsset font = PersistentSingleton<EngineAssets>.Instance.GetTMPFont(fontName);

			// When no asset matches the name, the current font stays.
			if(font != null)
			{
				this._text.font = font;
			}

			if(this._underlay)
			{
				this._text.SetShadow(true);
			}
		}

		public void SetUnderlay(bool value)
		{
			this._underlay = value;
			this.UpdateFont();
			// UpdateFont only ever turns the shadow on, so turning it off has to happen here.
			if(!value)
			{
				this._text.SetShadow(false);
			}
		}
	}
}
