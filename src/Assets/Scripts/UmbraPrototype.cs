using UnityEngine;

namespace Umbra
{
    /// <summary>The controller of a level scene: plays its level.</summary>
    public sealed class UmbraPrototype : MonoBehaviour
    {
        public UmbraLevel level;
    }
}
