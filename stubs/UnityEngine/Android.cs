// Stand-in for Unity's UnityEngine: the Android bridge classes; no Java here, so calls do nothing and return defaults.
using System;

namespace UnityEngine
{
    public delegate void AndroidJavaRunnable();

    public class AndroidJavaObject
    {
        public AndroidJavaObject(string className, params object[] args)
        {
        }

        public void Call(string methodName, params object[] args)
        {
        }

        public ReturnType Call<ReturnType>(string methodName, params object[] args)
        {
            return Default<ReturnType>();
        }

        public ReturnType CallStatic<ReturnType>(string methodName, params object[] args)
        {
            return Default<ReturnType>();
        }

        public FieldType GetStatic<FieldType>(string fieldName)
        {
            return Default<FieldType>();
        }

        /// <summary>
        /// Calls reach no Java code here: every Call, CallStatic and GetStatic returns the default
        /// value, or a new empty object for AndroidJavaObject.
        /// </summary>
        static T Default<T>()
        {
            if (typeof(T) == typeof(AndroidJavaObject))
                return (T)(object)new AndroidJavaObject("java.lang.Object");
            return default(T);
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className)
        {
        }
    }
}
