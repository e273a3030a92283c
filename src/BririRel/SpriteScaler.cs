using UnityEngine;

namespace BririRel
{
    /// <remarks>
    /// <seealso cref="SpriteRenderer"/>
    /// </remarks>
    [ExecuteInEditMode]
    public class SpriteScaler : MonoBehaviour
    {
    }
}
