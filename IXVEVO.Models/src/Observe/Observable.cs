/*
 * Keeps observers through weak references, so subscribing does not keep an observer alive, and
 * passes next, error and completion calls to each of them with this instance as the sender. Each
 * notification first calls GetObservers, which copies the live targets into a new list and drops
 * entries whose targets were collected.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using IXVEVO.Models.Core;
using IXVEVO.Models.Observe.Interfaces;

namespace IXVEVO.Models.Observe
{
  public class Observable<T> : IHPObservable<T>
  {
    private List<WeakReference<IHPObserver<T>>> _observers = null;

    public Observable()
    {
      _observers = new List<WeakReference<IHPObserver<T>>>();
    }

    public bool IsObservered
    {
      get { return _observers.Count > 0; }
    }

    public virtual void NotifyOnError(Exception ex)
    {
      foreach (var o in GetObservers())
        o.OnError(ex, this);
    }

    public virtual void NotifyOnNext(T value)
    {
      foreach (var o in GetObservers())
        o.OnNext(value, this);
    }

    public virtual void NotifyOnComplete()
    {
      foreach (var o in GetObservers())
        o.OnCompleted(this);
    }

    public virtual void Subscribe(IHPObserver<T> observer)
    {
      Validator.ThrowIfNull(observer, nameof(observer));

      // The duplicate check looks only at live targets, so one observer is stored once, and this
      // call also prunes dead entries.
      if (!GetObservers().Contains(observer))
        _observers.Add(new WeakReference<IHPObserver<T>>(observer));
    }

    public virtual void Unsubscribe(IHPObserver<T> observer)
    {
      Validator.ThrowIfNull(observer, nameof(observer));

      IHPObserver<T> tmp;
      foreach (var o in _observers)
      {
        tmp = null;
        if (o.TryGetTarget(out tmp) && tmp == observer)
        {
          // The break right after this is required, since going on with the foreach over the
          // changed list would throw InvalidOperationException.
          _observers.Remove(o);
          break;
        }
      }
    }

    protected List<IHPObserver<T>> GetObservers()
    {
      List<IHPObserver<T>> l = new List<IHPObserver<T>>();
      List<WeakReference<IHPObserver<T>>> lDead = null;

      IHPObserver<T> o;
      foreach (var obs in _observers)
      {
        o = null;
        if (obs.TryGetTarget(out o))
        {
          l.Add(o);
        }
        else
        {
          if (lDead == null)
            lDead = new List<WeakReference<IHPObserver<T>>>();
          lDead.Add(obs);
        }
      }

      // Dead entries are removed after the loop, because removing them inside the foreach over
      // _observers would throw.
      if (lDead != null)
      {
        foreach (var ddead in lDead)
          _observers.Remove(ddead);
        lDead.Clear();
        lDead = null;
      }
      return l;
    }
  }
}
