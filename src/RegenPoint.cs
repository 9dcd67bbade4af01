/*
 * Spawns an enemy prefab at this object's position under a given parent, immediately and then
 * every 3 to 5 seconds, until stopped.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class RegenPoint : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    public void StartRegen( GameObject parent )
    {
        StartCoroutine(Regen( parent ));
    }

    public void StopRegen()
    {
        // Stops every coroutine on this component, including each Regen loop started by repeated
        // StartRegen calls.
        StopAllCoroutines();
    }

    private IEnumerator Regen( GameObject parent )
    {
        while (true)
        {
            GameObject enemy = Instantiate(Resources.Load("Prefabs/Zombie/Enemy1"), parent.transform) as GameObject;

            enemy.transform.position = transform.position;

            yield return new WaitForSeconds( UnityEngine.Random.Range( 3f , 5f ) );
        }

    }

}
