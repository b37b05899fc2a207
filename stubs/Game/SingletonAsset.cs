/* Stand-in for the game library's singleton asset: one shared instance per asset type, set when
   the game loads that asset. */
namespace Zorro.Core
{
    public class SingletonAsset<T> where T : class
    {
        public static T Instance { get; set; }
    }
}
