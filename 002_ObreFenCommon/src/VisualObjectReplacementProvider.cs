/*
 * Shows visual items one at a time, each for the same fixed duration, with the newest replacing
 * whatever is on screen. Add appends under a lock and starts a task. That task shows the last
 * item, sleeps, removes the item, and hides the container only once the list is empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace ObreFen.Common
{
    public class VisualObjectReplacementProvider
    {
        private class VisualObject
        {
            public DateTime StartDateTime { get; set; }
            public TimeSpan Duration { get; set; }
            public Action MainAction { get; set; }

            public Action<bool> UpdateContainerVisibilityAction { get; set; }

            public VisualObject(Action mainAction, Action<bool> updateContainerVisibilityAction, TimeSpan duration)
            {
                StartDateTime = DateTime.Now;
                Duration = duration;
                MainAction = mainAction;
                UpdateContainerVisibilityAction = updateContainerVisibilityAction;
            }
        }


        private int _showDurationMs;
        private object _lock = new object();

        private List<VisualObject> _visualObjects = new List<VisualObject>();

        public VisualObjectReplacementProvider(int showDurationMs)
        {
            _showDurationMs = showDurationMs;
        }

        public void Add(Action<bool> updateContainerVisibilityAction, Action mainAction)
        {
            lock (_lock)
            {
                _visualObjects.Add(new VisualObject(mainAction, updateContainerVisibilityAction,
                    TimeSpan.FromMilliseconds(_showDurationMs)));
                ShowNextVisual();
            }
        }

        private void ShowNextVisual()
        {
            Task.Factory.StartNew(() =>
            {
                // The newest entry wins, so an earlier item still sleeping in its own task stays
                // in the list but is no longer the one shown.
                VisualObject visualObj;
                lock (_lock)
                {
                    visualObj = _visualObjects.LastOrDefault(); //Get last item
                }
                if (visualObj == null)
                {
                    return;
                }
                visualObj.UpdateContainerVisibilityAction?.Invoke(true);
                visualObj.MainAction?.Invoke();
                Thread.Sleep(visualObj.Duration);

                lock (_lock)
                {
                    _visualObjects.Remove(visualObj);


                    // With 3000 ms, A is added at 0 s and B at 1 s. At 3 s A is removed while B is
                    // still listed, so nothing hides. At 4 s B is removed and B's callback hides the
                    // container.
                    if (_visualObjects.Count == 0)
                    {
                        visualObj.UpdateContainerVisibilityAction?.Invoke(false);
                    }
                }
            });
        }
    }
}
