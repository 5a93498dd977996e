using UnityEngine;
using SYDENOR.VTS.Graphs;

namespace SYDENOR.VTS.PL.SP.GraphPlayer
{
	public class PlayerUrlBlock : GenericPlayerBlock<UrlBlock>
	{
		public override void OnExecute()
		{
			string siteUrl = Model.BaseURL.GetText().Value;

			var url = new FormattedVariableText(siteUrl, _sim.VariablesManager, ScenarioMain.GetTextFormatExceptionDelegate());

			// Correction du cas suivant
			// Sur les projets Mac, le script ne peut pas lancer un site ne commençant pas par http(s)
			// sans afficher un message d'erreur. Cela concerne uniquement un site commençant par "www..."
			if (AppInfos.OSX && siteUrl.StartsWith("www"))
				siteUrl = "http://" + siteUrl;

			string urlToOpen;

			if (!url.ContainsVariables)
				urlToOpen = siteUrl; // extra optimization
			else
				urlToOpen = url.GetText();

			if (!string.IsNullOrEmpty(urlToOpen))
			{
				if (Model.SendScore)
				{
					// The raw score is added as a query parameter, e.g. "site.com/page?a=1"
					// becomes "site.com/page?a=1&score=42".
					string scoreText = "score=" + _sim.CurrentGame.ScoreRaw.Value;

					if (!urlToOpen.EndsWith("?"))
					{
						if (urlToOpen.Contains("?"))
							urlToOpen += "&";
						else
							urlToOpen += "?";
					}

					urlToOpen += scoreText;
				}

				Utils.OpenURL(urlToOpen);
			}

			TriggerOutput(0);
		}
	}
}
