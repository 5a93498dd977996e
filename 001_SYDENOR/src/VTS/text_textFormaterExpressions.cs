/*
 * Callback type receiving a text-format expression that failed and its exception.
 */
using UnityEngine;
using System;
using System.Linq.Expressions;
using SYDENOR.VTS.PL.SP.GraphPlayer;

namespace SYDENOR.VTS
{
	public delegate void TextFormatExceptionDelegate(string expression, Exception exception);
}
