using System;
using System.Collections.Generic;

namespace Obvilix.Console.SDK
{
    /// <summary>
    /// A product's help topics, one per kind of console node; a node without its own topic has
    /// an empty one.
    /// </summary>
    public class HelpContexts
    {
        private readonly Dictionary<ConsoleNode, string> m_contexts = new Dictionary<ConsoleNode, string>();

        public HelpContexts()
        {
            foreach (ConsoleNode node in Enum.GetValues(typeof(ConsoleNode)))
            {
                m_contexts[node] = String.Empty;
            }
        }

        /// <summary>The topic of each kind of node, for the product to fill in.</summary>
        public Dictionary<ConsoleNode, string> ContextMap
        {
            get { return m_contexts; }
        }

        public string GetHelpContext(ConsoleNode node)
        {
            return m_contexts[node];
        }
    }
}
