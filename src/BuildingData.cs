/*
 * Serializable stat record for a building type, with HP and power scaled by level.
 */
using UnityEngine;
using GameSecurity;
using System;

[Serializable]
public class BuildingData
{
	public SInt32 _id;
	public string _name;
	public BUILDING _type;
	public int _round;
	public float _size;
	public SInt32 _hp;
	public SInt32 _power;
	public WeaponData _weapon;
	public UnityEngine.Object _dieEffect;
	public AudioClip _dieSound;

	public int GetHP(int level)
	{
		if(_type == BUILDING.MACHINE)
		{
			// Machines scale HP as level^2.04 times base; level 2 with base 100 gives 2.056 × 2 ×
			// 100 ≈ 411. Other types keep base HP.
			return (int)(Mathf.Pow(level, 1.04f) * level * _hp);
		}
		return (int)_hp;
	}
	public int GetPower(int level)
	{
		return (int)(Mathf.Pow(level, 1.04f) * level * _power);
	}
}
