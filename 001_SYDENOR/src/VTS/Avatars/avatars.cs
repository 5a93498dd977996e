using System;
using UnityEngine;

namespace SYDENOR.VTS.Avatars
{
    [Flags]
    public enum EBaseModel
    {
        /// <summary>
        /// Flag values are powers of two so several base models can be combined in one value.
        /// </summary>
        V2015 = 1,
        V2016 = 2,
        V2018 = 4,
    }

    /// <summary>
    /// The mood to convey with various model 
    /// </summary>
	public enum EMood
	{
		/// <summary>
		/// NULL is zero so an unset mood differs from Neutral; later members count on from 1.
		/// </summary>
		NULL = 0, Neutral = 1, Happy, Hesitant, Angry, Sad , Afraid }
}
