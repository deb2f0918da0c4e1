using System.Collections.Generic;

namespace AlvoVio
{
public static class ListExtensions
{
    /// <summary>
    /// Shuffles a list or an array in place (Fisher-Yates).
    /// </summary>
    public static void Shuffle<T>(this IList<T> list)
    {
        for (int i = list.Count - 1; i > 0; i--)
        {
            int j = UnityEngine.Random.Range(0, i + 1);
            (list[i], list[j]) = (list[j], list[i]);
        }
    }
}
}

// Namespaces the scripts import without using anything of them.
namespace AlvoVio.Utilities { }
namespace Assets.Scripts.Level { }
namespace QuirkyCircuitsAstar.ScriptableObjects { }
