/*
 * Serilog sink that turns each Information-level event into a LogInfo holding the rendered message
 * and pushes it to every subscribed observer; events at other levels are dropped. Subscribing adds
 * an observer once and returns a token whose disposal removes it. All list access locks on the
 * list itself.
 */
using Serilog.Events;
using System;
using System.Collections.Generic;
using System.Linq;
using Serilog.Core;

namespace ObtaTro.Sinks
{
  public sealed class LogEmitterSink : ILogEventSink, IObservable<LogInfo>
  {
    /// <summary>
    /// The list is shared with each Unsubscriber, which locks the same instance, so adds, removes
    /// and copies are serialized.
    /// </summary>
    private List<IObserver<LogInfo>> _observers;

    public LogEmitterSink()
    {
      _observers = new List<IObserver<LogInfo>>();
    }

    public void Emit(LogEvent logEvent)
    {
      if (logEvent.Level != LogEventLevel.Information)
      {
        return;
      }

      var message = logEvent.RenderMessage();
      var info = new LogInfo(message);

      // Iterate over a copy so observers may unsubscribe while being notified
      List<IObserver<LogInfo>> observers;
      lock (_observers) observers = _observers.ToList();
      foreach (var observer in observers)
      {
        observer.OnNext(info);
      }
    }

    public IDisposable Subscribe(IObserver<LogInfo> observer)
    {
      lock (_observers)
      {
        // Subscribing the same observer twice leaves one entry but still returns a new token.
        if (!_observers.Contains(observer)) 
        {
          _observers.Add(observer);
        }
      }

      return new Unsubscriber<LogInfo>(_observers, observer);
    }

    internal sealed class Unsubscriber<EventInfo> : IDisposable
    {
      private List<IObserver<EventInfo>> _observers;
      private IObserver<EventInfo> _observer;

      internal Unsubscriber(List<IObserver<EventInfo>> observers, IObserver<EventInfo> observer)
      {
        _observers = observers;
        _observer = observer;
      }

      public void Dispose()
      {
        lock (_observers)
        {
          if (_observers.Contains(_observer))
          {
            _observers.Remove(_observer);
          }
        }
      }
    }
  }

}
