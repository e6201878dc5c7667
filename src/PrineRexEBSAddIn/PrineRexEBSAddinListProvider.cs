/*
 * Supplies the console's list of backup jobs, which the base poller refreshes every ten seconds.
 * Each refresh gathers jobs from the management instance plus every registered instance, starting
 * one thread per enabled instance. Each thread appends its jobs to one shared list under a lock.
 * The caller polls until all threads have ended before returning that list. Icons, display names
 * and ids are then derived per job.
 */
using System;
using System.Collections.Generic;
using Microsoft.EssentialBusinessServer.Console.ObjectModel;
using System.Threading;
using WelmeVio.BA.EBS;
using System.Drawing;

namespace PrineRexEBSAddIn
{
    public class PrineRexEBSAddinListProvider : PollingListProvider<EBSBackupJob>
    {
        private PrineRexEBSAddinPage page;

        public PrineRexEBSAddinListProvider(PrineRexEBSAddinPage page, ListColumnCollection<EBSBackupJob> columns)
            : base(TimeSpan.FromSeconds(10), columns)
        {
            this.page = page;
        }

        protected override ICollection<EBSBackupJob> GetData()
        {
            List<EBSBackupJob> retList = new List<EBSBackupJob>();
            List<EBSServerInstance> instances = new List<EBSServerInstance>();
            instances.Add(EBSServerInstance.ManagementInstance);
            instances.AddRange(PrineRexEBSAddInServer.Instance.RegisteredInstances);

            List<Thread> grabThreads = new List<Thread>();
            foreach (EBSServerInstance instance in instances)
            {
                if (instance.IsEnabled)
                {
                    // Every grabber shares retList, and they add to it only while holding a lock
                    // on that list, so concurrent appends stay consistent.
                    SynchronizedJobGrabber grab = new SynchronizedJobGrabber(retList);
                    Thread grabThread = new Thread(new ParameterizedThreadStart(grab.Grab));
                    grabThread.Start(instance);
                    grabThreads.Add(grabThread);
                }
            }

            //wait for all grabbers to finish
            Thread.Sleep(10);
            // Returns only once every grab thread has ended, so the list is complete, but the
            // slowest instance sets the length of the whole refresh.
            while (!grabThreads.TrueForAll(delegate(Thread thread) { return !thread.IsAlive; }))
                Thread.Sleep(10);

            return retList;
        }

        protected override Icon GetObjectIcon(EBSBackupJob businessObj)
        {
            return IconEx.GetNewIconOrDefault(businessObj.EngineIcon, (Icon)base.GetObjectIcon(businessObj));
        }

        protected override string GetObjectDisplayName(EBSBackupJob job)
        {
            return job.FullDisplayName;
        }

        protected override string GetObjectId(EBSBackupJob job)
        {
            // Joins the computer name and the key, so "SRV1" and "42" give "SRV1.42", and equal
            // keys on different computers stay distinct.
            return job.ComputerName + "." + job.Key;
        }

        public class SynchronizedJobGrabber
        {
            private List<EBSBackupJob> list;

            public SynchronizedJobGrabber(List<EBSBackupJob> list)
            {
                this.list = list;
            }

            public void Grab(object instanceObject)
            {
                EBSServerInstance instance = instanceObject as EBSServerInstance;
                List<EBSBackupJob> jobList;
                try
                {
                    jobList = instance.FetchJobs();
                }
                catch (Exception)
                {
                    // An instance whose fetch throws adds no jobs, while the other instances' jobs
                    // still appear.
                    return;
                }
                lock (list)
                {
                    list.AddRange(jobList);
                }
            }
        }
    }
}
