/*
 * Lets one thread cancel work that another thread is doing. Cancel sets a manual-reset event that
 * stays set, and Check throws CancelledException once it is set.
 */
using System;
using AldeLin.Common;
using AldeLin.Utils;

namespace AldeLin.Synchronization {
    public class BackgroundSyncCancellation {
        public void Cancel(){
            this._CancelledEvent.Set();
        }
        public void Check(){
            if(MNPlatform.Inst.WaitOne(this._CancelledEvent, 0))
                throw new CancelledException();
        }
        public String CallSoap(Func<String> f){
            return this.CallSoap<String>(f);
        }
        public R CallSoap<R>(Func<R> f){
            // The call is never interrupted. Cancellation is noticed only after it returns, and
            // its result is then discarded.
            R result = ((Func<R>)f)();
            this.Check();
            return result;
        }
        public void CallSoap(Action a){
            ((Action)a)();
            this.Check();
        }
        private System.Threading.ManualResetEvent _CancelledEvent = new System.Threading.ManualResetEvent(false);
    }
}
