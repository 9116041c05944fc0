/*
 * Three detail levels backed by Int32, numbered from Low as 0 to High as 2.
 */
using System;

namespace Layui.Core.UI
{
	public enum LevelOfDetail : Int32
	{
		Low,
		Medium,
		High
	}
}
