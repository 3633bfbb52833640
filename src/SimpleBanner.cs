/*
 * Singleton that exposes a banner GameObject to other code.
 */
using GALMEZA.Patterns;
using UnityEngine;

public class SimpleBanner : Singleton<SimpleBanner>
{
    public GameObject banner; 
}
