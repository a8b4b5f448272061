/*
 * Wraps SMO Agent jobs as rows for a checkable list, and AgentJobCollection creates one unchecked
 * AgentJob for each job in the collection it is given.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Microsoft.SqlServer.Management.Smo;
using Microsoft.SqlServer.Management.Smo.Agent;

namespace RaltaRa.AGSync.Library
{
    class AgentJob
    {
        Job _job;
        public Job BaseJob { get { return _job; } }

        bool _isChecked = false;
        
        public AgentJob(Job j)
        {
            _job = j;
        }

        public string JobName {  get { return this._job.Name; } }
        /// <summary>
        /// Format "G" gives the current culture's general date and time pattern, which is the short
        /// date followed by the long time.
        /// </summary>
        public string LastModified { get { return _job.DateLastModified.ToString("G"); } }
        /// <summary>
        /// Inverts IsEnabled so that the value reads as "disabled".
        /// </summary>
        public bool IsDisabled { get { return !_job.IsEnabled; } }
        public string JobCategory { get { return _job.Category; } }

        public bool IsChecked { get { return _isChecked; } set { _isChecked = value; }  }
    }

    class AgentJobCollection : List<AgentJob>
    {
        public AgentJobCollection(JobCollection jobs)
        {
            foreach (Job job in jobs)
            {
                this.Add(new AgentJob(job));
            }
        }
    }
}
