/*
 * Serializable character record whose HP and power, set through setters, scale by level.
 */
using UnityEngine;
using GameSecurity;
using System;

[Serializable]
public class CharacterData
{
	public SInt32 _id;
	public TEAM _team;
	public string _name;
	public bool _range;
	public int _ani;
	private SInt32 _hp;
	private SInt32 _power;
	private SFloat _speed;

	public WeaponData _weapon;
	public WeaponData _subWeapon;

	public CHAR_SPECIAL _special;

	public void SetHP(int hp)
	{
		_hp = hp;
	}
	public void SetPower(int power)
	{
		_power = power;
	}
	public void SetSpeed(float speed)
	{
		_speed = speed;
	}

	public int GetHP(int level)
	{
		// Scales base by (level² + 3) / 4: level 1 keeps the base, level 3 with base 100 gives
		// 12/4 × 100 = 300.
		return (int)(_hp * (level * level + 3) / 4f);
	}
	public int GetPower(int level)
	{
		return (int)(_power * (level * level + 3) / 4f);
	}
	public float GetSpeed(int level)
	{
		// Returns a constant 3 whatever the level or the stored speed.
		return 3;
	}
}
