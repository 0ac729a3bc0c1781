/*
 * Keeps the ordered list of playable scene paths and answers lookups by path: the position of a
 * scene and the path that follows it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Umbra
{
    /// <summary>Playable level order, looked up by scene path.</summary>
    public sealed class UmbraLevelSequence : ScriptableObject
    {
        [Serializable]
        public sealed class Entry { public string scenePath, sceneGuid; }
        public List<Entry> levels = new List<Entry>();

        public int IndexOf(string path)
        { return levels.FindIndex(e => e != null && e.scenePath == path); }
        public string Next(string path)
        {
            int i = IndexOf(path);
            // Null for an unknown path or the last level.
            return i >= 0 && i + 1 < levels.Count ? levels[i + 1].scenePath : null;
        }
    }
}
