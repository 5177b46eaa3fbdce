/*
 * Holds one callback in one of three shapes, plus flags saying how to run it; each delegate-taking
 * constructor sets one delegate and leaves the others null.
 */
using System;

namespace AldeLin.Pages
{
    public class LoadedActionParams
    {
        public Action ActionWithoutBackgroundWorker { get; private set; }

        public Action<IProgressView> Action { get; private set; }

        public Action<Action> ActionWithoutProgress { get; private set; }

        public bool IsInvokeNeeded { get; private set; }

        public bool WithoutBGWorkerThread { get; private set; }

        /// <summary>
        /// Every other constructor chains here; called directly, it leaves all three delegates
        /// null.
        /// </summary>
        public LoadedActionParams(bool isInvokeNeeded)
        {
            this.IsInvokeNeeded = isInvokeNeeded;
        }

        public LoadedActionParams(Action action)
            : this(false)
        {
            // Only this constructor sets the flag, pairing it with the plain Action.
            this.WithoutBGWorkerThread = true;
            this.ActionWithoutBackgroundWorker = action;
        }

        public LoadedActionParams(Action<IProgressView> action)
            : this(false)
        {
            this.Action = action;
        }

        public LoadedActionParams(Action<Action> actionWithoutProgress, bool isInvokeNeeded)
            : this(isInvokeNeeded)
        {
            this.ActionWithoutProgress = actionWithoutProgress;
        }

        /// <summary>
        /// Clears two delegates; the plain action and both flags keep their values.
        /// </summary>
        public void Destroy()
        {
            this.Action = null;
            this.ActionWithoutProgress = null;
        }
    }
}
