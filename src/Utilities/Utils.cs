/*
 * Debug-only assertions that throw a plain Exception when a condition is false, with an optional
 * message; in builds without DEBUG, UNITY_EDITOR or MODEL_EDITOR_MODE defined, the compiler drops
 * every call.
 */
using UnityEngine;
using System;
using System.Diagnostics;

namespace Utilities
{
	public class Utils
	{
		#region Constructors
		public Utils()
		{
		}
		#endregion

        #region Public Methods
        /// <summary>
        /// Because calls are dropped when none of these symbols are defined, argument expressions
        /// are not evaluated then either, so they must not carry side effects.
        /// </summary>
        [Conditional("DEBUG"), Conditional("UNITY_EDITOR"), Conditional("MODEL_EDITOR_MODE")]
        public static void Assert(bool iCondition)
		{
			if(false == iCondition)
			{
			    throw new Exception();
			}
		}
		
		[Conditional("DEBUG"), Conditional("UNITY_EDITOR"), Conditional("MODEL_EDITOR_MODE")]
		public static void Assert(bool iCondition, string iMessage)
		{
			if(false == iCondition)
			{
				// Unlike the overload above, this one puts the caller's message into the thrown
				// exception.
				throw new Exception(iMessage);
			}
		}
		#endregion
    }
}
