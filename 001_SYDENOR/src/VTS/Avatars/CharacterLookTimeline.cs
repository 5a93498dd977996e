/*
 * Timeline of look commands; it adds no members of its own.
 */
using UnityEngine;

namespace SYDENOR.VTS.Avatars
{
	public class CharacterLookTimeline : Timeline<CharacterLookCommand>
	{
		
	}

}
