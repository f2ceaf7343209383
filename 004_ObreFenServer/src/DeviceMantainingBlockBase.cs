/*
 * Base for maintaining blocks: it holds a priority, an on/off switch and a Process entry point
 * that runs the subclass's ProcessInner only while the block is on. On, Off and Process share one
 * lock, so Off waits for a running ProcessInner to finish, and no ProcessInner starts after Off
 * has returned.
 */
using System;
using ObreFen.Common;

namespace ObreFen.Server
{
    public abstract class DeviceMantainingBlockBase : IDeviceMantainingBlock
    {
        public int Priority { get; protected set; }
        public DateTime LastStart { get; protected set; }
        public bool IsOn { get; protected set; } = true;

        private object _lock = new object();

        protected DeviceMantainingBlockBase()
        {
        }

        public void On()
        {
            lock (_lock)
            {
                IsOn = true;
            }
        }

        public void Off()
        {
            lock (_lock)
            {
                IsOn = false;
            }
        }

        public void Process()
        {
            lock (_lock)
            {
                if (!IsOn)
                    return;

                ProcessInner();
            }
        }

        /// <summary>
        /// Runs while the base lock is held, so it blocks On and Off for as long as it takes.
        /// </summary>
        protected abstract void ProcessInner();
    }
}
