/*
 * Gives a scene object hit points and, when its data marks it as a machine, makes it an enemy
 * turret. Initialize must run first, because it sets HP and power for a level and clears the
 * target. After that, Update drives machines each frame: it searches for a player unit, turns the
 * head toward it and fires on the weapon's interval. The shot is a staggered multi-target volley,
 * a flame or a single bullet. When Damage brings HP to zero, it grants food for machines, plays
 * the death effect and sound, then unregisters and releases the object.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Building : MonoBehaviour
{
	public GameObject _hpBar;
	
	/// <summary>
	/// Null until Initialize runs, so IsMachine and Update return early until then.
	/// </summary>
	BuildingData _data;
	/// <summary>
	/// HP values are stored as GameSecurity.SInt32 but are read and written as plain ints
	/// throughout.
	/// </summary>
	GameSecurity.SInt32 _hp;
	GameSecurity.SInt32 _maxHP;
	
	public int _type;	// 0:Enemy, 1:Player Machine, 2:Normal, 3:Cover
	public int _group;	// BuildingGroup
	
	public GameObject _head;
	/// <summary>
	/// Search radius for FindEnemy; it is also passed to bullets, truncated to int, as their range.
	/// </summary>
	float _viewRadius = 25f;
	float _currentFindTime;
	float _currentAttackTime;
	GameObject _target;
	Unit _targetUnit;
	int _power;
	public GameObject _shotPoint;
	public float _size = 2;
	
	/// <summary>
	/// Makes sure the boss UI is shown only the first time a target is found after Initialize.
	/// </summary>
	bool _bossAlert;
	
	// Use this for initialization
	void Start()
	{
	}
	
	public void Initialize(BuildingData data, int level)
	{
		_data = data;
		_size = data._size;
		
		_maxHP = _data.GetHP(level);
		// HP starts full, so the HP bar scale starts at 1.
		SetHP(_maxHP);
		_power = _data.GetPower(level);
		
		_target = null;
		_targetUnit = null;
		
		_bossAlert = false;
	}
	
	public bool IsBreakable()
	{
		return (_hp <= 0 ) ? false : true ;
	}
	
	public bool IsMachine()
	{
		if ( _data == null ) return false;
		return (_data._type == BUILDING.MACHINE ) ? true : false ;
	}
	
	public void SetHP(int hp)
	{
		_hp = hp;
		// The bar's x scale is the HP fraction, e.g. 30 of 120 HP gives 0.25.
		if ( _hpBar != null ) _hpBar.transform.localScale = new Vector3( (float)_hp/(float)_maxHP, 1, 1 );
	}
	
	public void Damage(int d)
	{
		// Only machines take the full damage; any other building loses exactly 1 HP per hit,
		// whatever its power.
		if (_data._type != BUILDING.MACHINE) { d = 1; }
		
		_hp -= d;
		if ( _hp < 0 ) _hp = 0;
		SetHP(_hp);
		
		if ( _hp <= 0 )
		{
			if (_data._type == BUILDING.MACHINE)
			{
				// Food reward grows with the round, e.g. round 2 gives (2+1)*50 = 150, and a 20
				// percent bonus while the bonus is active adds 30, for 180.
				int moreFood = (UserManager.GetRound()+1)*50;
				if (UserManager.GetMoreFoodTime() > 0f)
				{
					moreFood += (int)(moreFood * UserManager.GetMoreFoodValue()/100f);
				}
				UserManager.AddFood(moreFood);
			}
			
			if ( _data._dieEffect != null )
			{
				GameObject obj = ResourceManager.Load(_data._dieEffect);
				obj.transform.position = transform.position;
				ResourceManager.ReleaseAtTime(obj, 3f);
			}
			if ( _data._dieSound != null )
			{
				SoundManager.PlayEffect(_data._dieSound);
			}
			
			// Unregister before releasing so ObjectManager no longer returns this building.
			ObjectManager.RemoveBuilding(this);
			Release();
		}
	}
	
	void Update()
	{
		if ( _data == null ) return;
		if ( _data._type != BUILDING.MACHINE ) return;
		if ( _hp <= 0 ) return;
		
		// The search timer is not reset here, so once 0.5 s have built up, FindEnemy runs on every
		// later frame.
		_currentFindTime += Time.deltaTime;
		if ( _currentFindTime >= 0.5f )
		{
			FindEnemy();
		}
		
		if ( _target == null )
		{
			return;
		}
		if ( _data._weapon == null ) return;
		
		_currentAttackTime += Time.deltaTime;
		if ( _head != null )
		{
			Vector3 dist = _target.transform.position - _head.transform.position;
			// Flattening y limits the head to turning around the vertical axis.
			dist.y = 0;
			// Skips near-zero vectors, which LookRotation cannot turn into a direction.
			if ( dist.sqrMagnitude > 0.01f )
			{
				_head.transform.rotation = Quaternion.Slerp( _head.transform.rotation, Quaternion.LookRotation(dist.normalized), Time.deltaTime*10f );
			}
		}
		if ( _currentAttackTime >= _data._weapon._time )
		{
			// Subtracting instead of zeroing carries leftover time forward, so the average rate of
			// fire holds even when frames are long.
			_currentAttackTime -= _data._weapon._time;
			if (_data._weapon._special == WEAPON_SPECIAL.MULTI)	// MultiTarget
			{
				StartCoroutine(MultiAttack());
			}
			else if (_data._weapon._special == WEAPON_SPECIAL.FLAME)	// Flame
			{
				AttackFlame();
			}
			else
			{
				Attack();
			}
		}
	}
	
	public void Release()
	{
		ResourceManager.Release(gameObject);
	}
	
	public bool FindEnemy()
	{
		// The target is cleared first, so a failed search leaves the building with no target and
		// Update stops attacking.
		_targetUnit = null;
		_target = null;
		
		Unit unit = ObjectManager.FindTarget( TEAM.PLAYER, transform.position, _viewRadius, true );
		if ( unit != null )
		{
			if ( _bossAlert == false )
			{
				PlayScene.ViewBossUI();
				_bossAlert = true;
			}
			
			_targetUnit = unit;
			_target = unit.gameObject;
			return true;
		}
		
		return false;
	}
	
	public void Attack()
	{
		if ( _data._weapon._shotSound != null )
		{
			SoundManager.PlayEffect(_data._weapon._shotSound);
		}
		
		Vector3 shot;
		Vector3 forward;
		if ( _shotPoint == null )
		{
			// Without a shot point, bullets spawn 2 units along world z from the building and fly
			// along its forward.
			shot = transform.position + new Vector3( 0, 0, 2 );
			forward = transform.forward;
		}
		else
		{
			shot = _shotPoint.transform.position;
			forward = _shotPoint.transform.forward;
		}
		
		GameObject obj = Instantiate(Resources.Load("Prefabs/Bullet")) as GameObject;
		obj.transform.position = shot;
		obj.GetComponent<Bullet>().Initialize(_target, forward, TEAM.ENEMY, _power, (int)_viewRadius, _data._weapon);
	}
	
	void AttackFlame()
	{
		if ( _data._weapon._shotSound != null )
		{
			SoundManager.PlayEffect(_data._weapon._shotSound);
		}
		
		GameObject obj = ResourceManager.Load(_data._weapon._bullet);
		Flame flame = obj.GetComponent<Flame>();
		if ( flame != null )
		{
			// The flame lasts half the weapon interval.
			flame.Initialize(_data._weapon._time/2, TEAM.ENEMY, _power, _shotPoint);
		}
	}
	
	IEnumerator MultiAttack()
	{
		Vector3 shotPosition;
		if ( _shotPoint == null )
		{
			shotPosition = transform.position + new Vector3( 0, 0, 2 );
		}
		else
		{
			shotPosition = _shotPoint.transform.position;
		}
		
		// One bullet is fired for each returned player unit, up to the weapon count, and null
		// slots are skipped.
		Unit[] unitList = ObjectManager.FindPlayer(_data._weapon._count);
		for(int i=0; i<unitList.Length; ++i)
		{
			if ( unitList[i] == null ) continue;
			
			if ( _data._weapon._shotSound != null )
			{
				SoundManager.PlayEffect(_data._weapon._shotSound);
			}
			
			GameObject obj = Instantiate(Resources.Load("Prefabs/Bullet")) as GameObject;
			// Each spawn point is jittered by up to 1 unit on x and z so the bullets do not
			// overlap.
			obj.transform.position = shotPosition + new Vector3(Random.Range(-1f, 1f), 0, Random.Range(-1f, 1f));
			// A zero direction is passed because non-spear bullets home on their target.
			obj.GetComponent<Bullet>().Initialize(unitList[i].gameObject, Vector3.zero, TEAM.ENEMY, _power, (int)_viewRadius, _data._weapon);
			
			// Spaces the shots 0.2 s apart; the whole volley can outlast the attack interval.
			yield return new WaitForSeconds(0.2f);
		}
	}
}
