/*
 * Lazily builds one shared T on the first read of Instance, using a replaceable factory that
 * defaults to T's parameterless constructor.
 */
namespace Peldatro
{
    public class Singleton<T> where T : class, new()
    {
        /// <summary>
        /// Replace this before Instance is first read, because once instance is non-null the
        /// factory is no longer called.
        /// </summary>
        public static CreateInstance<T> createInstance = delegate { return new T(); };
        private static T instance = default(T);
        public static T Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = createInstance();
                }

                return instance;
            }
        }
    }
}
