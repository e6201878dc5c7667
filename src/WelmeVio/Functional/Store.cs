/*
 * A store (costate) used as a lens: a lazily computed current value U together with a function
 * that builds a whole new state T from a new value. Get evaluates the Lazy once and then reuses
 * it; Set, Modify and their Get variants return new states and change nothing in place. Compose
 * focuses deeper through a Lens, Select maps the rebuilt state, and Extend and Duplicate give the
 * comonad operations. The static Store class supplies constructors, including ones over ICloneable
 * states that route each Set through With, a reflection-based MkStore for one field or read/write
 * property, and stores over KeyValuePair and Tuple parts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace WelmeVio.Functional
{
  public class Store<T /*state*/, U /*value*/ >
  {
    private readonly Lazy<U> getter;        //pure function that always returns the same value, i.e. lazy evaluation :-)
    private readonly Func<U, T> setter;     //pure function that returns new state given new value

    public Store(Lazy<U> getter, Func<U, T> setter)
    {
      this.getter = getter;
      this.setter = setter;
    }

    public U Get { get { return getter.Value; } }

    public T Set(U u) { return setter.Invoke(u); }

    /// <summary>
    /// Get is read before Set, so the pair holds the old value and the new state.
    /// </summary>
    public Tuple<U, T> GetAndSet(U u) { return Tuple.Create(Get, Set(u)); }

    public T Modify(Func<U, U> f) { return Set(f.Invoke(Get)); }

    public Tuple<U, T> GetAndModify(Func<U, U> f) { return Tuple.Create(Get, Modify(f)); }

    public static implicit operator U(Store<T, U> s)
    {
      return s.Get;
    }

    public override string ToString()
    {
      return Get.ToString();
    }

    public Store<T, V> Compose<V>(Lens<U, V> lens)
    {
      // lp is lazy, so the lens runs at most once and only when the composed store is read or set.
      // Set passes the inner store's new U to this store's own setter.
      var lp = Lazy.Create(() => lens(Get));
      return Store.Create(lp.Select(p => p.Get), v => Set(lp.Value.Set(v)));
    }

    //this one is easy
    public Store<S, U> Select<S>(Func<T, S> f)
    {
      return Store.Create(getter, u => f(Set(u)));
    }

    public T Extract()
    {
      return Set(Get);
    }

    public Store<Store<T, U>, U> Duplicate()
    {
      return Extend(x => x);
    }

    //this one is incredibly easy, but doesn't translate well to C#
    public Store<S, U> Extend<S>(Func<Store<T, U>, S> f)
    {
      // Each inner store holds the value b that was passed to Set, together with this store's
      // setter, so Duplicate().Set(b).Get returns b.
      return Store.Create(getter, b => f(Store.Create(Lazy.Create(() => b), Set)));
    }


  }

  public static class Store
  {

    //basic constructor functions
    public static Store<T, U> Create<T, U>(U get, Func<U, T> set)
    { return Create(() => get, set); }

    public static Store<T, U> Create<T, U>(Func<U> get, Func<U, T> set)
    { return Create(Lazy.Create(get), set); }

    public static Store<T, U> Create<T, U>(Lazy<U> get, Func<U, T> set)
    { return new Store<T, U>(get, set); }

    //a constructor function limited to immutable stores
    public static Store<T, U> Create<T, U>(this T imm, U get, Action<T, U> a) where T : ICloneable<T>
    {
      return Create(imm, () => get, a);
    }

    public static Store<T, U> Create<T, U>(this T imm, Func<U> get, Action<T, U> a) where T : ICloneable<T>
    {
      return Create(imm, Lazy.Create(get), a);
    }

    public static Store<T, U> Create<T, U>(this T imm, Lazy<U> get, Action<T, U> a) where T : ICloneable<T>
    {
      // Each Set passes With an action that writes u into the given state, and the result of With
      // becomes the new state.
      return new Store<T, U>(get, u => imm.With(t => a(t, u)));
    }

    public static Store<T, U> MkStore<T, U>(this T imm, Expression<Func<T, U>> expr) where T : ICloneable<T>
    {
      // Only a plain member access such as x => x.Field is accepted; the getter reads imm through
      // reflection the first time Get is evaluated.
      var body = expr.Body as MemberExpression;
      if (body == null) throw new InvalidOperationException("Body not MemberExpression");
      var field = body.Member as FieldInfo;
      if (field != null)
      {
        return Create<T, U>(imm, () => (U)field.GetValue(imm), (t, u) => field.SetValue(t, u));
      }
      var prop = body.Member as PropertyInfo;
      // A property needs both accessors, because the store both reads and writes it.
      if (prop != null && prop.CanRead && prop.CanWrite)
      {
        return Create<T, U>(imm, () => (U)prop.GetValue(imm, null), (t, u) => prop.SetValue(t, u, null));
      }
      throw new InvalidOperationException("MemberInfo not FieldInfo or read/write PropertyInfo");
    }

    //special case for extending lenses over Maybe
    public static Store<T, Maybe<V>> ComposeM<T, U, V>(this Store<T, Maybe<U>> s, Lens<U, V> lens)
    {
      Lens<Maybe<U>, Maybe<V>> ml = mu => {
        // The lens is applied inside the Maybe once per outer value, and both the getter and the
        // setter reuse that result through Select and SelectMany.
        Maybe<Store<U, V>> muv = mu.Select(u => lens(u));
        return Create<Maybe<U>, Maybe<V>>(
          () => muv.Select(uv => uv.Get),
          mv => muv.SelectMany(uv => mv, (uv, v) => uv.Set(v)));
      };
      return s.Compose(ml);
    }

    //helpful for composing with key values
    public static Store<KeyValuePair<K, V>, K> Key<K, V>(this KeyValuePair<K, V> p)
    {
      // Example: Key on the pair (1, "a") reads 1, and Set(2) returns (2, "a").
      return Create(p.Key, k => KeyValuePair.Create(k, p.Value));
    }

    //helpful for composing with values
    public static Store<KeyValuePair<K, V>, V> Value<K, V>(this KeyValuePair<K, V> p)
    {
      return Create(p.Value, v => KeyValuePair.Create(p.Key, v));
    }

    //some helper functions for composing with fst and snd of a tuple

    public static Store<Tuple<T1, T2>, T1> First<T1, T2>(this Tuple<T1, T2> p)
    {
      // Example: First on (1, 2) reads 1; Set(5) returns a new tuple (5, 2) and leaves p
      // unchanged.
      return Create(p.Item1, t1 => Tuple.Create(t1, p.Item2));
    }

    public static Store<Tuple<T1, T2>, T2> Second<T1, T2>(this Tuple<T1, T2> p)
    {
      return Create(p.Item2, t2 => Tuple.Create(p.Item1, t2));
    }

  }
}
