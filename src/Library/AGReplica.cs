/*
 * Wraps SMO availability replicas so they can be shown in a checkable list. Each AGReplica exposes
 * a replica's name, modes and synchronization state, plus a selection flag. AGReplicaCollection
 * builds one wrapper per replica and can look a wrapper up by server name.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.SqlServer.Management.Smo;

namespace RaltaRa.AGSync.Library
{
    class AGReplica
    {
        AvailabilityReplica _ar;
        public AvailabilityReplica AvailabilityReplica { get { return _ar; } }

        bool _isChecked = false;
        
        public AGReplica(AvailabilityReplica ar)
        {
            _ar = ar;
            // Synchronous-commit replicas start out selected, and every other availability mode
            // starts out unchecked.
            if (ar.AvailabilityMode == AvailabilityReplicaAvailabilityMode.SynchronousCommit) _isChecked = true;
        }

        public string ServerName {  get { return this._ar.Name; } }
        public AvailabilityReplicaAvailabilityMode AvailabilityMode { get { return _ar.AvailabilityMode; } }
        public AvailabilityReplicaFailoverMode FailoverMode { get { return _ar.FailoverMode; } }
        public AvailabilityReplicaRollupSynchronizationState RollupSynchronizationState { get { return _ar.RollupSynchronizationState; } }

        public bool IsChecked { get { return _isChecked; } set { _isChecked = value; }  }
    }

    class AGReplicaCollection : List<AGReplica>
    {
        public AGReplicaCollection(AvailabilityReplicaCollection replicas)
        {
            foreach (AvailabilityReplica replica in replicas)
            {
                this.Add(new AGReplica(replica));
            }
        }

        /// <summary>
        /// Builds a new name-keyed dictionary on every lookup. A name that is not present throws
        /// KeyNotFoundException, and two replicas with the same name throw ArgumentException.
        /// </summary>
        public AGReplica this[string name] { get { return this.ToDictionary(n => n.ServerName, n => n)[name]; } }
    }
}
