/*
 * Keeps the behaviour settings for each product action, saves them to a binary file under the
 * server config path, and reconciles them with the actions the loadins declare. FromFile reads the
 * file under a lock shared by all instances, then rebuilds the action catalogue and then syncs the
 * behaviour map, in that order. ToFile writes only the behaviour map back. Both dictionaries are
 * exchanged with the WCF collection type through the converting constructor and ToWcfCollection.
 */
using System;
using System.Collections.Generic;
using Obvilix.Console.SDK.Datastore;
using Obvilix.Console.Common;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using Obvilix.Common.Services;
using Obvilix.Console.SDK;
using Obvilix.Server.Common;

namespace Obvilix.Server.TaskProcessor
{
    [Serializable]
    public class ProductActionBehaviourCollection
    {
        /// <summary>
        /// Behaviour for each action, and the only data ToFile writes. The ActionBehaviour property
        /// creates it lazily, but the grouping property and the indexer read the field directly, so
        /// it must be set before they are used.
        /// </summary>
        Dictionary<ActionId, ActionBehaviour> m_actionBehaviours;

        /// <summary>
        /// Static, so every instance in the process takes the same lock before touching the single
        /// file.
        /// </summary>
        [NonSerialized]
        static readonly object m_fileAccessLock = new object();

        [NonSerialized]
        static readonly string m_persistFileName = ServerConstants.ServerConfigPath + "ActionBehaviour.bin";

        Dictionary<ActionId, ActionInfo> m_actions;

        public Dictionary<ProductId, Dictionary<ActionId, ActionBehaviour>> ActionBehavioursByProduct
        {
            // Builds a fresh grouping on each call, keyed by the ProductId inside each ActionId:
            // actions A1 and A2 of product P and B1 of product Q give {P: {A1, A2}, Q: {B1}}.
            // Because the result is a copy, callers can remove entries from the live map while
            // enumerating it.
            get
            {
                Dictionary<ProductId, Dictionary<ActionId, ActionBehaviour>> dic = new
                    Dictionary<ProductId, Dictionary<ActionId, ActionBehaviour>>();

                foreach (KeyValuePair<ActionId, ActionBehaviour> kvPair in m_actionBehaviours)
                {
                    if (!dic.ContainsKey(kvPair.Key.ProductId))
                    {
                        dic.Add(kvPair.Key.ProductId, new Dictionary<ActionId, ActionBehaviour>());
                     }
                    dic[kvPair.Key.ProductId].Add(kvPair.Key, kvPair.Value);
                }
                return dic;
            }
        }

        public Dictionary<ActionId, ActionInfo> ActionInfo
        {
            get
            {
                if (m_actions == null)
                {
                    m_actions = new Dictionary<ActionId, ActionInfo>();
                }
                return m_actions;
            }
        }

        public Dictionary<ActionId, ActionBehaviour> ActionBehaviour
        {
            get
            {
                if (m_actionBehaviours == null)
                {
                    m_actionBehaviours = new Dictionary<ActionId, ActionBehaviour>();
                }
                return m_actionBehaviours;
            }
        }

        public ActionBehaviour this[ActionId index]
        {
            // Throws KeyNotFoundException when the action has no behaviour entry.
            get { return m_actionBehaviours[index]; }
        }

        public ProductActionBehaviourCollection()
        {
        }

        public ProductActionBehaviourCollection(WcfActionBehaviourCollection actionBehaviours)
        {
            this.m_actionBehaviours = actionBehaviours.ActionBehaviours;
            m_actions = actionBehaviours.Actions;
        }
        public WcfActionBehaviourCollection ToWcfCollection()
        {
            WcfActionBehaviourCollection wcfCol = new WcfActionBehaviourCollection(m_actions, m_actionBehaviours);
            return wcfCol;
        }


        public void UpdateWolParallelWorkstations(int value)
        {
            // Acts only when the wake-up action has a behaviour entry. Its recommended parallel
            // workstation count is then taken from the task processor's maximum simultaneous
            // wake-up thread setting.
            bool containsKey = ActionBehaviour.ContainsKey(CoreLoadinConstants.wakeupActionId);

            if (containsKey)
            {
                ActionBehaviour[CoreLoadinConstants.wakeupActionId].RecommendedParallelWorkstations = ServerConfig.Instance.TaskProcessor.MaxSimultWakeupTaskThreads;
            }
        }

        public void ToFile()
        {
            Stream stream = null;
            try
            {
                lock (m_fileAccessLock)
                {
                    // FileMode.Create truncates an existing file, so each save replaces the whole
                    // previous content.
                    stream = new FileStream(m_persistFileName, FileMode.Create,
                            FileAccess.Write, FileShare.None);

                    IFormatter formatter = new BinaryFormatter();
                    formatter.Serialize(stream, m_actionBehaviours);
                    stream.Close();
                }
            }
            catch (Exception)
            {
                if (stream != null)
                {
                    stream.Close();
                }
                throw;
            }
        }
        
        /// <summary>
        /// Loads the persisted action behaviours and synchronizes them with the loadins.
        /// </summary>
        /// <param name="loadins">The loadins that drive the sync operation.</param>
        public void FromFile(List<Obvilix.Console.SDK.Loadin> loadins)
        {
            FileStream stream = null;
            try
            {
                lock (m_fileAccessLock)
                {
                    // OpenOrCreate creates an empty file when none exists. A zero length then
                    // skips deserialisation and keeps the current map.
                    stream = new FileStream(m_persistFileName,
                                            FileMode.OpenOrCreate,
                                            FileAccess.Read, FileShare.None);
                    if (stream.Length != 0)
                    {
                        IFormatter formatter = new BinaryFormatter();

                        m_actionBehaviours = (Dictionary<ActionId, ActionBehaviour>)
                            formatter.Deserialize(stream);
                    }
                }

                if (stream != null)
                {
                    stream.Close();
                }
            }
            catch (Exception)
            {
                // A file that cannot be read or deserialised is not reported. The map restarts
                // empty, and the sync below fills it again from the loadin defaults.
                m_actionBehaviours = new Dictionary<ActionId, ActionBehaviour>();
                if (stream != null)
                {
                    stream.Close();
                }
            }
            // The catalogue must be rebuilt before the sync, because the sync removes pruned
            // actions from it and a later rebuild would bring them back. If an action id appears
            // in two loadins, Add throws here, outside the try.
            InitializeActions(loadins);
            SynchronizeWithLoadins(loadins);
        }

        /// <summary>
        /// Ensures that the default values are the same in all cases
        /// so that the saved file is always up to date.
        /// </summary>
        private void SynchronizeWithLoadins(List<Obvilix.Console.SDK.Loadin> loadins)
        {
            // Rebuilt from scratch, so behaviours for actions that no loadin declares any more are
            // dropped. Only actions whose default enables custom behaviour get an entry. A saved
            // behaviour is kept when present; otherwise a new one is built from the default.
            Dictionary<ActionId, ActionBehaviour> loadedCustomBehaviours = new Dictionary<ActionId, ActionBehaviour>();
 
            List<ProductId> productIds = new List<ProductId>();
            foreach (Loadin loadin in loadins)
            {
                productIds.Add(loadin.ProductInfo.ProductId);

                foreach (ActionInfo actInfo in loadin.GetAllActionInfo())
                {
                    if (ActionBehaviour.ContainsKey(actInfo.ActionId) && actInfo.DefaultBehaviour.EnableCustomActionBehaviour)
                    {
                        loadedCustomBehaviours.Add(actInfo.ActionId, ActionBehaviour[actInfo.ActionId]);
                    }
                    else if (actInfo.DefaultBehaviour.EnableCustomActionBehaviour)
                    {
                        loadedCustomBehaviours.Add(actInfo.ActionId, new ActionBehaviour(actInfo.DefaultBehaviour));
                    }
                }
            }
            m_actionBehaviours = loadedCustomBehaviours;

            // Enumerates the grouped copy rather than the live map, so removing entries inside the
            // loop does not invalidate the enumerator. Actions of products with no loaded loadin
            // are dropped from both dictionaries.
            foreach (KeyValuePair<ProductId, Dictionary<ActionId, ActionBehaviour>> productPair in ActionBehavioursByProduct)
            {
                if (!productIds.Contains(productPair.Key))
                {
                    foreach (ActionId actionId in productPair.Value.Keys)
                    {
                        ActionBehaviour.Remove(actionId);
                        ActionInfo.Remove(actionId);
                    }
                }
            }
        }

        private void InitializeActions(List<Obvilix.Console.SDK.Loadin> loadins)
        {
            // Replaces the catalogue instead of merging into it, so it holds exactly the actions
            // of the given loadins.
            m_actions = new Dictionary<ActionId, ActionInfo>();
            foreach (Loadin loadin in loadins)
            {
                foreach (ActionInfo actInfo in loadin.GetAllActionInfo())
                {
                    m_actions.Add(actInfo.ActionId, actInfo);
                }
            }
        }

    }
}
