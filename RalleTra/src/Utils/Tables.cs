/*
 * Offers one lazily created shared instance through Instance; the public constructor still lets
 * callers make others.
 */
namespace RalleTra.Utils
{
    public class Tables
    {
        private static Tables instance;

        public static Tables Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new Tables();
                }
                return instance;
            }
        }
        public Tables()
        {

        }
        
    }
}
