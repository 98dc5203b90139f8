using System;
using System.Collections.Generic;

namespace GalteLio.InstrumentManagement
{
    /// <summary>
    /// Hands out the instance numbers of the instruments: per plug-in (Guid) each instrument gets a number
    /// that no other instrument of the same plug-in has, counting from 1
    /// </summary>
    public static class InstanceManager
    {
        /// <summary>
        /// Static, so the reservations are shared by the whole process. The dictionary also serves
        /// as the lock for every method.
        /// </summary>
        private static readonly Dictionary<Guid, SortedSet<int>> usedInstances = new Dictionary<Guid, SortedSet<int>>();

        /// <summary>
        /// Reserves and returns the smallest free instance number of the plug-in
        /// </summary>
        /// <param name="guid">Guid of the plug-in as written in its metadata</param>
        public static int NextInstance(string guid)
        {
            lock (usedInstances)
            {
                // Guid.Parse throws on a null or malformed string, and in that case nothing is
                // reserved.
                var instances = GetInstances(Guid.Parse(guid));
                int instance = 1;
                // Example: with {1, 2, 4} reserved, the result is 3, and 3 is added to the set.
                while (instances.Contains(instance))
                {
                    instance++;
                }

                instances.Add(instance);
                return instance;
            }
        }

        /// <summary>
        /// Reserves the instance number of an instrument loaded from an experiment setup
        /// </summary>
        public static void AddInstance(Guid guid, int instance)
        {
            lock (usedInstances)
            {
                // Reserving a number that is already taken has no effect, because it is a set.
                GetInstances(guid).Add(instance);
            }
        }

        /// <summary>
        /// Frees the instance number of a removed instrument
        /// </summary>
        public static void RemoveInstance(Guid guid, int instance)
        {
            lock (usedInstances)
            {
                // Removing an unknown number has no effect. The Guid entry stays, even when empty.
                GetInstances(guid).Remove(instance);
            }
        }

        private static SortedSet<int> GetInstances(Guid guid)
        {
            if (!usedInstances.TryGetValue(guid, out var instances))
            {
                instances = new SortedSet<int>();
                usedInstances[guid] = instances;
            }

            return instances;
        }
    }
}
