/*
 * Singleton registry of environment prefabs, looked up by their base name.
 */
using System;
using System.Collections.Generic;
using GALMEZA.Patterns;
using GALMEZA.Reusable;
using UnityEngine;

public class EnvironmentManager : Singleton<EnvironmentManager>
{
    [SerializeField] private List<GameObject> _environmentObjects;

        /// <summary>
        /// Compares each prefab name, cut at its first space and bracket, with the query's first
        /// word; the first match wins, and null means none matched.
        /// </summary>
        public GameObject GetEnvironmentObject(string prefabName)
        {
            foreach (var obj in _environmentObjects)
            {
                var name = obj.name.Split(' ')[0];
                name = name.Split('(')[0];
                
                if (name == prefabName.Split(' ')[0])
                    return obj;
            }

            return null;
        }
}
