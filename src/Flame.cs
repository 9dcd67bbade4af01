/*
 * Turns a particle effect into a damage area that follows an optional parent, and every 0.2
 * seconds hurts each enemy unit touching a live particle. Initialize sets the lifetime, team,
 * power and parent; Update then runs the damage ticks and, once the lifetime ends, stops emission
 * and schedules release.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using GameSecurity;

public class Flame : MonoBehaviour
{
    private ParticleSystem _ps;
    private float _time;
    private TEAM _parentTeam;
    /// <summary>
    /// Damage per second: each tick deals _power * _damageDelay, so a power of 50 gives 10 per 0.2
    /// second tick.
    /// </summary>
    private SFloat _power;
    /// <summary>
    /// Reused buffer; GetParticles fills at most its 200 slots, so particles beyond that are not
    /// checked.
    /// </summary>
    private ParticleSystem.Particle[] _particleList;
    private float _damageTime;
    private float _damageDelay = 0.2f;
    private GameObject _parent;

    /// <summary>
    /// Units already hit in the current tick, so a unit touched by several particles is damaged
    /// once per tick.
    /// </summary>
    private List<Unit> _damagedUnit = new List<Unit>();

    void Start()
    {
        _ps = GetComponent<ParticleSystem>();

    }

    void Update()
    {
        if( _parent != null )
        {
            transform.position = _parent.transform.position;
            transform.rotation = _parent.transform.rotation;
        }

        _damageTime -= Time.deltaTime;

        if(_damageTime <= 0 )
        {
            _damageTime = _damageDelay;
            Damage();
        }


        // A non-positive _time means the lifetime is over, but the damage ticks above keep running
        // while particles linger.
        if( _time <= 0 )
        {
            return;
        }

        _time -= Time.deltaTime;

        if( _time <= 0 )
        {
            // Stopping only ends emission; remaining particles keep damaging until the object is
            // released after the delay.
            _ps.Stop();
            ResourceManager.ReleaseAtTime( gameObject , 3 );
        }
    }

    public void Initialize( float time , TEAM parentTeam , float power , GameObject parent )
    {
        _time = time;
        _parentTeam = parentTeam;
        _ps = GetComponent<ParticleSystem>();
        _ps.Play();

        if (_particleList == null)
        {
            _particleList = new ParticleSystem.Particle[200];
        }

        _damageTime = _damageDelay;
        _power = power;
        _parent = parent;
    }

    private void AddDamageUnit(Unit u)
    {
        if( u._team == _parentTeam )
        {
            return;
        }

        if( !u.IsLive() )
        {
            return;
        }

        if (_damagedUnit.Contains(u) == true)
        {
            return;
        }

        _damagedUnit.Add(u);
        u.Damage(_power * _damageDelay);
    }

    void Damage()
    {
        // Clearing each tick lets the same unit be damaged again on the next tick.
        _damagedUnit.Clear();

        int numParticlesAlive = _ps.GetParticles(_particleList);

        for (int i = 0; i < numParticlesAlive; i++)
        {
            ParticleSystem.Particle p = _particleList[i];

            // Any collider within radius 1 of a particle counts as touching it.
            Collider[] col = Physics.OverlapSphere(p.position, 1f );

            if (col.Length > 0)
            {
                for (int j = 0; j < col.Length; j++)
                {
                    Unit u = col[j].gameObject.GetComponent<Unit>();

                    if (u != null)
                    {
                        AddDamageUnit(u);
                    }
                }
            }

        }
    }
}
