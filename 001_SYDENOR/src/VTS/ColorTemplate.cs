/*
 * Holds four colors: a main color and a background color, each paired with a color for content
 * drawn on it. They are given directly or as hex strings converted by HexaToColor.
 */
using UnityEngine;

namespace SYDENOR.VTS
{
	public class ColorTemplate
	{
		public Color main;
		public Color mainContent;
		public Color background;
		public Color backgroundContent;

		public ColorTemplate(Color main, Color mainContent, Color background, Color backgroundContent)
		{
			this.main = main;
			this.mainContent = mainContent;
			this.background = background;
			this.backgroundContent = backgroundContent;
		}

		public ColorTemplate(string mainHexa, string mainContentHexa, string backgroundHexa, string backgroundContentHexa)
		{
			main = mainHexa.HexaToColor();
			mainContent = mainContentHexa.HexaToColor();
			background = backgroundHexa.HexaToColor();
			backgroundContent = backgroundContentHexa.HexaToColor();
		}
	}
}
