/*
 * Polls the data centre's processing progress. On each QueryState call it asks the folder manager
 * to refresh state and progress with the ICCManager and ICContext currently set on it, then
 * returns the current folder's CurrentProgress. The handler passed to the constructor is
 * subscribed to Notify, and the delay is stored in _delay.
 */
using De.Torderel.CPWS.Framework.Utils.Threads;
using Torderel.CC.Interfaces;

namespace De.Torderel.CPWS.Framework.RZ
{
    public class RzPollingThread : PollingThread 
    {
        RzFolderMgr _rzfm;
        ICCManager _ccm;
        ICContext _ccc;
        ICCFolder _ccf;

        public RzPollingThread(ThreadAdapter.notifyChange progressHandler, RzFolderMgr rzfm, int delay)
        {
            _delay = delay;
            _rzfm = rzfm;
            this.Notify += progressHandler;  //wire up the event handler for the thread
        }

        public ICCManager ccm
        {
            get { return _ccm; }
            set { _ccm = value; }
        }

        public ICContext ccc
        {
            get { return _ccc; }
            set { _ccc = value; }
        }

        public ICCFolder ccf
        {
            get { return _ccf; }
            set { _ccf = value; }
        }

        public override object QueryState()
        {
            _rzfm.UpdateRzStateAndCurrentProgress(_ccm, _ccc);
            return _rzfm.CurrentRzFolder.CurrentProgress;

        }
    }  // end class RzPollingThread
}
