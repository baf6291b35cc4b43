// Stand-in for RoboRyanTron.Unite2017.Sets: a ScriptableObject list of the live things of a kind. src only imports the
// namespace (PinBall.cs); the set is here so the namespace holds what the package is for.
using System.Collections.Generic;
using UnityEngine;

namespace RoboRyanTron.Unite2017.Sets
{
    public abstract class RuntimeSet<T> : ScriptableObject
    {
        public List<T> Items = new List<T>();
        public void Add(T thing) { if (!Items.Contains(thing)) Items.Add(thing); }
        public void Remove(T thing) { Items.Remove(thing); }
    }
}
