/*
 * Carries a call's outcome as an optional exception together with a value of type T.
 */
using System;

namespace b900Cam.SDK
{
    public class ReturnMethod<T>
    {
        private System.Exception error = null;
        private T parameter;

        public System.Exception Error
        {
            get { return error; }
            set { error = value; }
        }
        public T Parameter
        {
            get { return parameter; }
            set { parameter = value; }
        }

        /// <summary>
        /// Leaves Error null and Parameter at default(T), for example 0 for int or null for a
        /// reference type.
        /// </summary>
        public ReturnMethod()
        {
        }
        public ReturnMethod(System.Exception error)
        {
            this.Error = error;
        }
        public ReturnMethod(T parameter)
        {
            this.Parameter = parameter;
        }
        public ReturnMethod(System.Exception error, T parameter)
        {
            this.Error = error;
            this.Parameter = parameter;
        }
    }
}
