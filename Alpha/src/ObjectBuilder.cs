/*
 * Resolves a requested type T to an object of the concrete type named in the application settings.
 * The settings key is T's simple name, with any generic arguments written out by full name. The
 * value is either "TypeName|AssemblyFile", loaded from the web Bin folder or the current
 * directory, or a bare type name looked up in this assembly. Loaded assemblies and created objects
 * are kept in two static ThreadSafeDictionary caches, so after the first successful call for T,
 * later calls return the cached object.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Reflection;
using System.Web;
using Alpha.Generic;

namespace Alpha
{
    public class ObjectBuilder
    {
        /// <summary>
        /// Keyed by the assembly file name exactly as written in the setting, so settings that name
        /// the same file share one load.
        /// </summary>
        static ThreadSafeDictionary<string, Assembly> assemblyBuffer = new ThreadSafeDictionary<string, Assembly>();
        /// <summary>
        /// Keyed by the requested type T rather than the concrete type; nothing in this class
        /// removes entries.
        /// </summary>
        static ThreadSafeDictionary<Type, object> objBuffer = new ThreadSafeDictionary<Type, object>();

        /// <summary>
        /// 类型解析
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public static T Resolve<T>(params object[] constrcutorParameters)
        {
            Type t = typeof(T);

            // A cached object is returned as is, whatever constructor parameters this call passes.
            if (objBuffer.ContainsKey(t))
            {
                return (T)objBuffer[t];
            }

            Type targetType = null;
            string className = null;
            string classFullName = null;

            if (t.IsGenericType)
            {
                Type[] genericTypes = t.GetGenericArguments();
                // Repo`1 closed over App.User becomes "Repo<App.User>"; several arguments are
                // joined by commas without spaces.
                className = t.Name.Replace("`" + genericTypes.Length, "<{0}>");
                string typeArguments = genericTypes[0].FullName;

                for (int i = 1; i < genericTypes.Length; i++)
                {
                    typeArguments = typeArguments + "," + genericTypes[i].FullName;
                }

                className = string.Format(className, typeArguments);
            }
            else
            {
                className = t.Name;
                targetType = t;
            }

            // A missing key leaves classFullName null, so the method returns default(T) and caches
            // nothing.
            AlphaConfiguration.GetConfigInstance().AppSettings.TryGetValue(className, out classFullName);

            if (classFullName != null)
            {
                if (classFullName.Contains("|"))
                {
                    string typeName = classFullName.Substring(0, classFullName.IndexOf("|"));
                    string assemblyFile = classFullName.Substring(classFullName.IndexOf("|") + 1);
                    Assembly assembly = null;

                    if (assemblyBuffer.ContainsKey(assemblyFile))
                    {
                        assembly = assemblyBuffer[assemblyFile];
                    }
                    else
                    {
                        if (AlphaConfiguration.GetConfigInstance().IsWeb)
                        {
                            // Needs a request in progress, since the Bin path comes from the
                            // current HttpContext.
                            assembly = Assembly.LoadFrom(HttpContext.Current.Server.MapPath("~/Bin" + Path.DirectorySeparatorChar + assemblyFile));
                        }
                        else
                        {
                            assembly = Assembly.LoadFrom(Environment.CurrentDirectory + Path.DirectorySeparatorChar + assemblyFile);
                        }

                        assemblyBuffer[assemblyFile] = assembly;
                    }

                    targetType = assembly.GetType(typeName);

                    if (t.IsGenericType)
                    {
                        // The setting names the open definition, such as "App.Repo`1", which is
                        // closed here with T's own arguments.
                        targetType = targetType.MakeGenericType(t.GetGenericArguments());
                    }

                    // A call with no arguments passes an empty array, not null, so this branch
                    // runs and picks the public parameterless constructor; null arrives only when
                    // a caller passes it explicitly.
                    if (constrcutorParameters != null)
                    {
                        objBuffer[t] = Activator.CreateInstance(targetType, constrcutorParameters);

                    }
                    else
                    {
                        objBuffer[t] = Activator.CreateInstance(targetType, false);
                    }
                }
                else
                {
                    Assembly assembly = Assembly.GetExecutingAssembly();
                    targetType = assembly.GetType(classFullName);

                    if (constrcutorParameters != null)
                    {
                        objBuffer[t] = Activator.CreateInstance(targetType, constrcutorParameters);
                    }
                    else
                    {
                        objBuffer[t] = Activator.CreateInstance(targetType, false);
                    }
                }

                return (T)objBuffer[t];
            }
            else
            {
                return default(T);
            }
        }
    }
}
