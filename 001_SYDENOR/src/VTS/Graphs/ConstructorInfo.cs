/*
 * Describes one way of constructing a block: its type strings, variant, category, library and menu
 * flags, color, icon, and the BlockConstructor to call. Apart from the onlyInListMenu flag and the
 * IsBlockAllowed predicate, every field is readonly and set once by the constructor.
 */
using UnityEngine;
using System;
using SYDENOR.VTS.PL.SP.GraphPlayer;

namespace SYDENOR.VTS.Graphs
{
	public class ConstructorInfo
	{
		// static values
		public readonly string blockType;
		public readonly string constructorType;
		public readonly bool isVariant;
		public readonly int variant;
		public bool onlyInListMenu; // not const because we can change it for the favorites
		public readonly bool inLibrary;
		public readonly bool showVariantsInLibrary;
		public readonly Color color;
		public readonly Sprite icon;
		public readonly BlockConstructor constructor;
		public readonly int category;

		public Func<bool> IsBlockAllowed { get; set; }
		/// <summary>
		/// When no predicate is set, the entry counts as allowed. Otherwise the predicate runs on
		/// every read, so the result can change from one read to the next.
		/// </summary>
		public bool Allowed { get { return IsBlockAllowed == null || IsBlockAllowed(); } }

		public ConstructorInfo(string blockType,
												 string constructorType,
												 bool isVariant,
												 int variant,
												 int category,
												 bool onlyInListMenu,
												 bool inLibrary,
												 bool showVariantsInLibrary,
												 Color color,
												 Sprite icon,
												 BlockConstructor constructor)
		{
			this.blockType = blockType;
			this.constructorType = constructorType;
			this.isVariant = isVariant;
			this.variant = variant;
			this.onlyInListMenu = onlyInListMenu;
			this.inLibrary = inLibrary;
			this.showVariantsInLibrary = showVariantsInLibrary;
			this.color = color;
			this.icon = icon;
			this.constructor = constructor;
			this.category = category;
		}
	}
}
