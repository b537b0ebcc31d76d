using System;
using System.Collections;
using System.Collections.Generic;
using Microsoft.ManagementConsole;

namespace Obvilix.Console.MMC
{
    /// <summary>
    /// Helpers that let MMC result-node collections and tags be used with LINQ and generics.
    /// </summary>
    public static class ResultNodeExtensions
    {
		/// <summary>
		/// Yields lazily, so changes to the collection during enumeration surface as the
		/// collection's own enumerator behaviour.
		/// </summary>
		public static IEnumerable<ResultNode> Enumerate(this ResultNodeCollection collection)
		{
			foreach (ResultNode node in collection)
			{
				yield return node;
			}
		}

        /// <summary>
        /// Entends the MMC Node class with a simple way to get the node's tag in generic way without casting.
        /// </summary>
        /// <typeparam name="T">The expected node tag type.</typeparam>
        /// <param name="node"></param>
        /// <returns></returns>
        public static T GetTag<T>(this ResultNode node)
        {
            // Throws InvalidCastException when the tag is of another type; a null tag yields null
            // only for reference or nullable T.
            return (T)node.Tag;
        }
       
    }
}
