/*
 * Holds a callback delegate together with the arguments to pass to it, so that code can later fire
 * it through DoCallback without knowing how many parameters it takes. Each generic subclass adds
 * one more stored argument and its own delegate field. It overrides NumArguments and DoCallback so
 * that only that delegate is invoked. The constructors pass null up the chain, which leaves the
 * inherited delegate fields empty. A stored null delegate makes DoCallback do nothing.
 */
using UnityEngine;

namespace Jalvirel
{
    public class GenericCallbackHolder
    {

        public GenericDelegate zero;

        /// <summary>
        /// Used only by the one-argument subclass, which leaves zero null so the base delegate
        /// never fires for it.
        /// </summary>
        protected GenericCallbackHolder() { }

        public GenericCallbackHolder(GenericDelegate callback)
        {
            zero = callback;
        }

        public virtual int NumArguments { get { return 0; } }

        public virtual void DoCallback()
        {
            if (zero != null)
            {
                zero.Invoke();
            }
        }

        /// <summary>
        /// Lets callers fire an optional holder without a null check of their own; a null instance
        /// is ignored.
        /// </summary>
        public static void DoCallback(GenericCallbackHolder instance)
        {
            if (instance == null)
            {
                return;
            }
            instance.DoCallback();
        }
    }

    public class GenericCallbackHolder<T> : GenericCallbackHolder
    {
        public GenericDelegate<T> one;
        public T firstParam = default(T);

        public GenericCallbackHolder(GenericDelegate<T> callback, T value)
        {
            one = callback;
            this.firstParam = value;
        }

        public override int NumArguments { get { return 1; } }

        public override void DoCallback()
        {
            if (one != null)
            {
                one(firstParam);
            }
        }
    }

    public class GenericCallbackHolder<T, U> : GenericCallbackHolder<T>
    {

        public GenericDelegate<T, U> two;
        public U secondParam = default(U);

        /// <summary>
        /// Passing null to the base leaves one unset, so only two is invoked; the base constructor
        /// already stores value1 in firstParam.
        /// </summary>
        public GenericCallbackHolder(GenericDelegate<T, U> callback, T value1, U value2) : base(null, value1)
        {
            two = callback;
            this.firstParam = value1;
            this.secondParam = value2;
        }

        public override int NumArguments { get { return 2; } }

        public override void DoCallback()
        {
            if (two != null)
            {
                two(firstParam, secondParam);
            }
        }
    }

    public class GenericCallbackHolder<T, U, V> : GenericCallbackHolder<T, U>
    {

        public GenericDelegate<T, U, V> three;
        public V thirdParam = default(V);

        /// <summary>
        /// Like the two-argument case, the inherited delegate fields stay null and only three runs,
        /// with all three stored values.
        /// </summary>
        public GenericCallbackHolder(GenericDelegate<T, U, V> callback, T value1, U value2, V value3) : base(null, value1, value2)
        {
            three = callback;
            this.firstParam = value1;
            this.secondParam = value2;
            this.thirdParam = value3;
        }

        public override int NumArguments { get { return 3; } }

        public override void DoCallback()
        {
            if (three != null)
            {
                three(firstParam, secondParam, thirdParam);
            }
        }
    }
}
