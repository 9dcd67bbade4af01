/*
 * Data record for a weapon's attack settings, prefabs, effects and sounds, held by building and
 * character data.
 */
using UnityEngine;

public class WeaponData
{
	public string _name;
	public bool _throw;
	public float _time;
	public float _radius;
	public float _curve;
	public WEAPON_SPECIAL _special;
	public int _count;
	public int _speed = 10;
	public Object _prefab;
	public Object _bullet;
	public Object _startEffect;
	public Object _trail;
	public Object _damageEffect;
	public AudioClip _shotSound;
	public AudioClip _damageSound;
}
