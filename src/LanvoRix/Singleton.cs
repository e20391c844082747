/*
 * Lazily creates one shared instance of T on first Instance access; IsAvailable reports whether
 * that has happened without creating it.
 */
using System;
using System.Reflection;
using IXBERO.Core;
using IXBERO.Core.Utilities;

namespace LanvoRix
{
	public abstract class Singleton<T> where T : Singleton<T>, new()
	{
		public Singleton()
		{
		}


		public static bool IsAvailable
		{
			get { return _instance != null; }
		}

		public static T Instance
		{
			get
			{
				if (_instance == null)
				{
                    try
                    {
                        // Activator wraps an exception thrown in T's constructor in
                        // TargetInvocationException; it is rethrown with the type's name and the
                        // inner exception's text.
                        _instance = Activator.CreateInstance<T>();
                    }
                    catch (TargetInvocationException ex)
                    {
                        throw new Exception("Exception in initializer: " + typeof(T).GetCompatibleTypeInfo().FullName + "\n" + ex.InnerException.ToString());
                    }
				}
				return _instance;
			}
		}

		private static T _instance;
	}
}
