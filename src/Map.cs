/*
 * Holds scene object groups set in the Inspector, one per listed time.
 */
using UnityEngine;

public class Map : MonoBehaviour
{
    public GameObject   _group6AM;
    public GameObject   _group10AM;
    public GameObject   _group2PM;
    public GameObject   _group6PM;
    public GameObject   _group10PM;
}
