/*
 * Moves one projectile from its spawn point to a target point and applies its effect on arrival.
 * Initialize sets team, power and weapon data, attaches the visual and trail, and runs one Update
 * at once. Each frame Update steers by weapon kind. A homing shot follows the live target, an
 * arcing shot rises on a sine curve, and a spear flies straight to a fixed point, hitting each
 * enemy unit once along the way. Finish cleans up the visuals, applies regen, area, or
 * single-target damage, and destroys the bullet.
 */
using UnityEngine;
using System.Collections.Generic;

public class Bullet : MonoBehaviour
{
	private GameObject _target;
	private Vector3 _targetPos;
	private WeaponData _weapon;
	private int _power;
	private GameObject _bullet;
	private GameObject _trail;
	private Vector3 _startPos;
	private bool _regen;
	private TEAM _team;
	/// <summary>
	/// Spear only: units already hit, so each takes damage at most once per flight.
	/// </summary>
	private List<Unit> _damagedList;
	
	// Use this for initialization
	void Start()
	{
	}
	
	// Update is called once per frame
	void Update()
	{
		if ( _target != null && _target.activeInHierarchy == true && _weapon._special != WEAPON_SPECIAL.SPEAR )
		{
			// Aims 1.5 units above the target's origin; spears keep the fixed endpoint from
			// Initialize.
			_targetPos = _target.transform.position + new Vector3( 0, 1.5f, 0 );
		}
		
		Vector3 dist = _targetPos - transform.position;
		if ( _weapon._curve > 0.01f )
		{
			// With a curve, only horizontal distance sets the step size; height is set separately
			// below.
			dist.y = 0;
		}
		Vector3 move = dist.normalized * _weapon._speed * Time.deltaTime;
		
		// Arrival means being within 0.1 units of the target point.
		if ( dist.sqrMagnitude < 0.01f )
		{
			Finish();
		}
		else if ( dist.sqrMagnitude < move.sqrMagnitude )
		{
			// When the next step would overshoot, the bullet snaps onto the point, and Finish runs
			// on the following frame.
			transform.position = _targetPos;
		}
		else if (_weapon._special == WEAPON_SPECIAL.SPEAR)
		{
			Ray r = new Ray(transform.position, move);
			// The ray reaches 0.5 beyond this frame's step so that units just ahead are not missed
			// between frames.
			RaycastHit[] list = Physics.RaycastAll(r, move.magnitude+0.5f);
			for(int i=0;i<list.Length;++i)
			{
				Unit u = list[i].collider.gameObject.GetComponent<Unit>();
				if ( u == null ) continue;
				if ( u._team == _team ) continue;
				
				if (_damagedList.Contains(u) == false)
				{
					_damagedList.Add(u);
					CreateDamageEffect( list[i].point, transform.rotation );
					u.Damage(_power);
				}
			}
			
			transform.position = transform.position + move;
			transform.LookAt(transform.position + move);
			
		}
		else
		{
			if ( _weapon._curve > 0.01f )
			{
				Vector3 distStart = _targetPos - _startPos;
				float distMag = distStart.magnitude+0.1f;
				// Progress ratio, where 1 means at the start and 0 means arrived; it is clamped
				// because a homing target can move farther away.
				float distRate = dist.magnitude / distMag;
				if ( distRate > 1 ) distRate = 1;
				
				// Height is a sine arc on top of a straight climb between start and target height,
				// e.g. at the halfway point, sin(90°) = 1 adds distMag*curve above the midpoint
				// height.
				float height = Mathf.Sin(Mathf.Deg2Rad*(1-distRate)*180) * distMag * _weapon._curve + Mathf.Lerp(_startPos.y, _targetPos.y, 1-distRate);
				move.y = height - transform.position.y;
			}
			
			transform.position = transform.position + move;
			transform.LookAt(transform.position + move);
		}
	}
	
	void CreateDamageEffect(Vector3 pos, Quaternion rot)
	{
		if ( _weapon._damageSound != null )
		{
			SoundManager.PlayEffect(_weapon._damageSound);
		}
		
		GameObject obj = ResourceManager.Load(_weapon._damageEffect);
		obj.transform.position = pos;
		obj.transform.rotation = rot;
		ResourceManager.ReleaseAtTime(obj, 3f);
	}
	
	void Finish()
	{
		if ( _weapon._special != WEAPON_SPECIAL.SPEAR )
		{
			CreateDamageEffect(_targetPos, transform.rotation);
		}
		
		if ( _bullet != null )
		{
			// Visuals are unparented before release so they survive the Destroy below.
			_bullet.transform.SetParent(null);
			ResourceManager.Release(_bullet);
			_bullet = null;
		}
		if ( _trail != null )
		{
			ParticleSystem ps = _trail.GetComponent<ParticleSystem>();
			if ( ps != null )
			{
				ps.Stop();
			}
			_trail.transform.SetParent(null);
			// The trail particles are stopped but kept 3 s so the emitted particles can fade.
			ResourceManager.ReleaseAtTime(_trail, 3f);
			_trail = null;
		}
		
		if ( _regen == true )
		{
			Unit unit = _target != null ? _target.GetComponent<Unit>() : null;
			if ( unit != null )
			{
				ObjectManager.RegenAI(unit);
			}
		}
		else if ( _weapon._radius > 0.01f )
		{
			// Area damage always hits TEAM.PLAYER, whatever team the bullet is on.
			ObjectManager.DamageToRadius(_targetPos, _weapon._radius, _power, TEAM.PLAYER);
		}
		else if ( _weapon._special != WEAPON_SPECIAL.SPEAR && _target != null && _target.activeInHierarchy == true )
		{
			Unit unit = _target.GetComponent<Unit>();
			if ( unit != null )
			{
				unit.Damage(_power);
			}
			else
			{
				Building build = _target.GetComponent<Building>();
				if ( build != null )
				{
					build.Damage(_power);
				}
			}
		}
		
		Destroy( gameObject );
	}
	
	public void Initialize(GameObject target, Vector3 targetDist, TEAM team, int power, int len, WeaponData weapon, bool regen = false )
	{
		_target = target;
		_power = power;
		_weapon = weapon;
		_regen = regen;
		_team = team;
		
		if (weapon._special == WEAPON_SPECIAL.SPEAR)
		{
			_startPos = transform.position;
			_startPos.y = 1.5f;
			transform.position = _startPos;
			// The spear's endpoint is len units along targetDist at height 1.5; a zero targetDist
			// puts it on the start point, so the first Update finishes the bullet.
			_targetPos = _startPos + targetDist.normalized * len;
			if ( _damagedList == null ) _damagedList = new List<Unit>();
			_damagedList.Clear();
		}
		
		if ( _weapon._curve > 0.01f )
		{
			_startPos = transform.position;
		}
		
		if ( _weapon._bullet != null )
		{
			_bullet = ResourceManager.Load(_weapon._bullet, transform);
		}
		if ( _weapon._trail != null )
		{
			_trail = ResourceManager.Load(_weapon._trail, transform);
		}
		
		// Running one step now places and orients the bullet before the start effect copies its
		// rotation.
		Update();
		
		if ( _weapon._startEffect != null )
		{
			GameObject obj = ResourceManager.Load(_weapon._startEffect);
			obj.transform.position = transform.position;
			obj.transform.rotation = transform.rotation;
			ResourceManager.ReleaseAtTime(obj, 3f);
		}
	}
	
}
