/*
 * Exposes a static exception handler whose empty body leaves any exception it receives unused.
 */
using System;

namespace Steamworks
{
	public static class CallbackDispatcher
	{
		/// <summary>
		/// Returns at once; passing null or any exception has no effect.
		/// </summary>
		public static void ExceptionHandler(Exception e)
		{
		}
	}
}
