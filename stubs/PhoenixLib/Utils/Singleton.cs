// Stand-in for the maker's utility library (PhoenixLib.Utils), written from its callers.
namespace PhoenixLib.Utils
{
    /// <summary>
    /// A plain C# singleton: reading Instance creates the one instance, assigns it, then initializes
    /// it, so code run by Initialize already sees Instance.
    /// </summary>
    public class Singleton<T> where T : Singleton<T>, new()
    {
        private static T _instance;

        public static T Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new T();
                    _instance.Initialize();
                }
                return _instance;
            }
        }

        protected virtual void Initialize()
        {
        }
    }
}
