/*
 * Observer that forwards log items to optional callbacks. When given a provider, it subscribes
 * itself on construction and keeps the token so Unsubscribe can detach it.
 */
namespace ObtaTro.Sinks
{
  public sealed class LogSinkSubscriber : IObserver<LogInfo>
  {
    private IDisposable? _unsubscriber;
    private readonly Action<LogInfo>? _onNext;
    private readonly Action? _onCompleted;
    private readonly Action? _onError;
    public LogSinkSubscriber(Action<LogInfo>? onNext = null, Action? onCompleted = null, Action? onError = null, IObservable<LogInfo>? provider = null)
    {
      _onNext = onNext;
      _onCompleted = onCompleted;
      _onError = onError;

      if (provider != null)
      {
        _unsubscriber = provider.Subscribe(this);
      }
    }

    /// <summary>
    /// Without a provider there is no token, so this does nothing.
    /// </summary>
    public void Unsubscribe()
    {
      _unsubscriber?.Dispose();
    }

    public void OnCompleted()
    {
      _onCompleted?.Invoke();
    }

    public void OnError(Exception error)
    {
      // The exception is not passed on, because the callback takes no arguments.
      _onError?.Invoke();
    }

    public void OnNext(LogInfo value)
    {
      _onNext?.Invoke(value);
    }
  }
}
