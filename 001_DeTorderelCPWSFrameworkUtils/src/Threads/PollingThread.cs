/*
 * A background thread that asks QueryState every _delay milliseconds and raises Notify with the
 * answer, until Abort. ThreadAdapter holds the handler type.
 */
using System.Threading;

namespace De.Torderel.CPWS.Framework.Utils.Threads
{
  public static class ThreadAdapter
  {
    public delegate void notifyChange( object state );
  }

  public abstract class PollingThread
  {
    protected int _delay;
    private Thread _thread;
    private volatile bool _abort;

    public event ThreadAdapter.notifyChange Notify;

    public abstract object QueryState();

    public void Launch()
    {
      _abort = false;
      _thread = new Thread( Poll ) { IsBackground = true };
      _thread.Start();
    }

    public void Abort()
    {
      _abort = true;
    }

    private void Poll()
    {
      while( !_abort )
      {
        var state = QueryState();
        if( _abort )
        {
          break;
        }
        Notify?.Invoke( state );
        Thread.Sleep( _delay );
      }
    }
  }
}
