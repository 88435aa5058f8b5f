/*
 * Maps command names to delegates in four separate tables, one per delegate shape, so one name can
 * have an action, a parameterized action, a func and a parameterized func at once. Registering a
 * name again replaces the earlier delegate of that shape. Execute raises CommandNotFound when its
 * table lacks the name; ExecuteFunc instead returns null, just as a func that returns null would.
 */
using System;
using Alpha.Generic;

namespace Alpha
{
    public class CommandMapper
    {
        ThreadSafeDictionary<string, Action<Object>> parameterdMapper = new ThreadSafeDictionary<string, Action<object>>();
        ThreadSafeDictionary<string, Action> actionMapper = new ThreadSafeDictionary<string, Action>();
        ThreadSafeDictionary<string, Func<Object>> funcMapper = new ThreadSafeDictionary<string, Func<object>>();
        ThreadSafeDictionary<string, Func<Object, Object>> parameterFunMapper = new ThreadSafeDictionary<string, Func<object, object>>();

        public void Add(string cmd,Action action)
        {
            actionMapper[cmd] = action;
        }

        public void Add(string cmd, Action<Object> action)
        {
            parameterdMapper[cmd] = action;
        }

        public void AddFunc(string cmd, Func<Object> func)
        {
            funcMapper[cmd] = func;
        }

        public void AddFunc(string cmd, Func<Object,Object> func)
        {
            parameterFunMapper[cmd] = func;
        }

        public void Execute(string cmd)
        {
            if (actionMapper.ContainsKey(cmd))
            {
                actionMapper[cmd]();
            }
            else
            {
                if (CommandNotFound != null)
                {
                    // The sender is this mapper and the arguments are empty, so handlers cannot
                    // tell which command was missing.
                    CommandNotFound(this, new EventArgs());
                }
            }
        }
        public void Execute(string cmd,Object parameter)
        {
            if (parameterdMapper.ContainsKey(cmd))
            {
                parameterdMapper[cmd](parameter);
            }
            else
            {
                if (CommandNotFound != null)
                {
                    CommandNotFound(this, new EventArgs());
                }
            }
        }

        /// <summary>
        /// A missing command raises no event here; the caller only sees null.
        /// </summary>
        public Object ExecuteFunc(string cmd)
        {
            if (funcMapper.ContainsKey(cmd))
            {
                return funcMapper[cmd]();
            }
            return null;
        }
        public Object ExecuteFunc(string cmd, object parameter)
        {
            if (parameterFunMapper.ContainsKey(cmd))
            {
                return parameterFunMapper[cmd](parameter);
            }
            return null;
        }
        public event EventHandler CommandNotFound;
    }
}
