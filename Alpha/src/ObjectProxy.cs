/*
 * Keeps one shared instance of T per closed generic type, built on first use by
 * ObjectBuilder.Resolve under double-checked locking on a per-type lock. GetInstance and Instance
 * share the same field, so whichever runs first decides how the instance is built; later calls to
 * GetInstance ignore their constructor arguments. If Resolve returns null, the field stays null
 * and the next call tries again.
 */
using System;

namespace Alpha
{
    public class ObjectProxy<T>
    {
        static T instance = default(T);
        static object syncRoot = new object();

        public static T GetInstance(params Object[] ctorParam)
        {
            if (instance == null)
            {
                lock (syncRoot)
                {
                    if (instance == null)
                    {
                        instance = ObjectBuilder.Resolve<T>(ctorParam);
                    }
                }
            }
            return instance;
        }

        public static T Instance
        {
            get
            {
                if (instance == null)
                {
                    lock (syncRoot)
                    {
                        if (instance == null)
                        {
                            instance = ObjectBuilder.Resolve<T>();
                        }
                    }
                }
                return instance;
            }
        }
    }
}
