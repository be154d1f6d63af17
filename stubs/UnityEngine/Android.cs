// Stand-in for AndroidJavaClass / AndroidJavaObject and the phone behind them: each Java class the
// scripts call is a small C# class here, its methods named as in Java. Intent extras come from
// Phone.Extras (host/'s --extra KEY=VALUE, or a test).
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class AndroidJavaObject
    {
        readonly object target;
        readonly Type type;

        internal AndroidJavaObject(object target, Type type)
        {
            this.target = target;
            this.type = type;
        }

        public T Call<T>(string methodName, params object[] args) { return Wrap<T>(Invoke(target, methodName, args)); }

        protected object Invoke(object on, string methodName, object[] args)
        {
            for (int i = 0; i < args.Length; i++)
            {
                AndroidJavaObject ajo = args[i] as AndroidJavaObject;
                if (ajo != null) args[i] = ajo.target;
            }
            MethodInfo m = type.GetMethod(methodName, BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static);
            // A missing method throws a plain Exception here, while Unity throws
            // AndroidJavaException.
            if (m == null) throw new Exception("java.lang.NoSuchMethodError: " + methodName);
            return m.Invoke(on, args);
        }

        protected static T Wrap<T>(object value)
        {
            if (typeof(T) == typeof(AndroidJavaObject)) return (T)(object)(value == null ? null : new AndroidJavaObject(value, value.GetType()));
            return (T)value;
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        /// <summary>
        /// Only these two class names resolve here, and any other name throws, while on a device
        /// any class in the app can be loaded.
        /// </summary>
        static readonly Dictionary<string, Type> classes = new Dictionary<string, Type>
        {
            { "com.unity3d.player.UnityPlayer", typeof(Phone.UnityPlayer) },
            { "com.google.android.gms.common.GoogleApiAvailability", typeof(Phone.GoogleApiAvailability) },
        };

        readonly Type classType;

        public AndroidJavaClass(string className) : base(null, Lookup(className)) { classType = Lookup(className); }

        static Type Lookup(string className)
        {
            Type t;
            if (!classes.TryGetValue(className, out t)) throw new Exception("java.lang.ClassNotFoundException: " + className);
            return t;
        }

        public T GetStatic<T>(string fieldName) { return Wrap<T>(classType.GetField(fieldName).GetValue(null)); }

        public T CallStatic<T>(string methodName, params object[] args) { return Wrap<T>(Invoke(null, methodName, args)); }
    }

    /// <summary>The phone: the Java classes the scripts reach, as plain C#.</summary>
    public static class Phone
    {
        /// <summary>The extras of the intent that started the game.</summary>
        public static Dictionary<string, string> Extras = new Dictionary<string, string>();

        public class UnityPlayer
        {
            public static Activity currentActivity = new Activity();
        }

        public class Activity
        {
            public Intent getIntent() { return new Intent(); }
        }

        public class Intent
        {
            public bool hasExtra(string name) { return Extras.ContainsKey(name); }
            public Bundle getExtras() { return new Bundle(); }
        }

        public class Bundle
        {
            public string getString(string key)
            {
                string value;
                return Extras.TryGetValue(key, out value) ? value : null;
            }
        }

        public class GoogleApiAvailability
        {
            public const int SUCCESS = 0;
            public static GoogleApiAvailability getInstance() { return new GoogleApiAvailability(); }
            /// <summary>
            /// This always gives SUCCESS here, while on a device the result reflects whether the
            /// services are installed and up to date.
            /// </summary>
            public int isGooglePlayServicesAvailable(Activity context) { return SUCCESS; }
        }
    }
}
