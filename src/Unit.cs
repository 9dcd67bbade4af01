/*
 * Runs one combat character as a state machine over its NavMeshAgent and Animator. Initialize must
 * run before Update because SetStatus, SetAnimation and Update all use the agent, body, animator
 * and data that it assigns. Each frame, Update first checks that the current target is still valid
 * and then acts on the status. IDLE searches for a target, WAVE marches along +z, MOVE re-paths
 * toward the target, and ATTACK turns to face the target and fires. Hits go through EventHit,
 * which is called by the child EventReceiver's _hit callback or by UpdateAttack's timer: ranged
 * hits spawn Bullet objects and melee hits damage the target directly. When the unit dies, an ally
 * calls Release after three seconds, while an enemy grants food and may be passed to
 * ObjectManager.RegenAI.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Unit : MonoBehaviour
{
	/// <summary>
	/// Chooses the opposing team in GetTargetTeam and the MeleeType_int animation value, and
	/// decides which effects and death rewards apply.
	/// </summary>
	public TEAM _team;
	UNIT_STATUS	_status;
	/// <summary>
	/// A value of 1 selects the assault animation set and 2 the RPG set; any other value selects
	/// melee.
	/// </summary>
	int			_animationType;
	/// <summary>
	/// When true, CheckAttackDistance always passes and EventHit spawns a bullet instead of
	/// damaging the target directly.
	/// </summary>
	bool		_range;

	#region Components
	UnityEngine.AI.NavMeshAgent _agent;
	Animator _ani;
	EventReceiver _event;
	#endregion

	#region Temporary
	/// <summary>
	/// After FindEnemy, at most one of _targetUnit or _targetBuilding backs this object, and Update
	/// clears it when neither does.
	/// </summary>
	public GameObject	_target = null;
	public Unit			_targetUnit = null;
	public Building		_targetBuilding = null;
	/// <summary>
	/// Copy of _target taken when ATTACK starts; EventHit and Update compare the two to detect that
	/// the target has changed.
	/// </summary>
	public GameObject	_attackTarget = null;
	/// <summary>
	/// Added to _size to get the melee reach in CheckAttackDistance.
	/// </summary>
	public float		_targetSize = 0;
	#endregion

	#region Gameobjects
	public GameObject	_body = null;
	public GameObject	_shotPoint = null;
	public GameObject	_hpUI = null;
	public GameObject	_hpBar = null;
	/// <summary>
	/// Only loaded on the player object; used by RegenShot.
	/// </summary>
	public WeaponData	_regenWeapon = null;
	#endregion

	#region Data
	/// <summary>
	/// Search radius for FindEnemy, and also passed into Bullet.Initialize truncated to an int.
	/// </summary>
	float				_viewRadius = 15.0f;
	/// <summary>
	/// Other units copy this into their _targetSize when they target this unit.
	/// </summary>
	public float		_size = 1.5f;
	float				_maxHP = 3;
	float				_hp = 3;
	int					_power = 1;
	float				_speed = 1.0f;
	CharacterData		_data;

	// Character
	int		_id;
	/// <summary>
	/// Damage carried by sub-weapon bullets; only the id 0 branch of ResetStats updates it.
	/// </summary>
	int		_subPower = 1;

	// Player
	float	_waveSpeed = 5.0f;
	/// <summary>
	/// Set on the target by RegenShot, and cleared by Initialize and by an enemy's death.
	/// </summary>
	public bool	_regenReady = false;

	#endregion

	#region Effect
	GameObject	_berserkerEffect;
	GameObject	_hardSkinEffect;
	#endregion

	#region Thread
	/// <summary>
	/// Handle to the FindNearTarget loop. It is stopped in Initialize and on death so that a reused
	/// unit does not run two loops at once.
	/// </summary>
	Coroutine	_findThread;
	#endregion

	/// <summary>
	/// Written to _agent.speed at the end of each Update; the run animations also play at half this
	/// value.
	/// </summary>
	float _currentSpeed = 1.0f;
	/// <summary>
	/// Time counted toward the 5-second sub-weapon cooldown in UpdateSubAttack.
	/// </summary>
	float _currentSubTime = 0;
	/// <summary>
	/// Limits SetDestination calls in UpdatePath to about one every 0.5 s.
	/// </summary>
	float _currentPathTime = 0;

	/// <summary>
	/// While true, the next EventHit fires the sub weapon, and MOVE and ATTACK keep the unit
	/// attacking even when it is out of melee reach.
	/// </summary>
	bool _subAttack = false;

	// Use this for initialization
	void Start() {
	}

	/// <summary>
	/// Can be called again on a reused unit, which is why it first stops the search loop and
	/// removes effects. SetStatus(IDLE) comes last because it needs _agent, _body and _ani to be
	/// assigned.
	/// </summary>
	public void Initialize(int id, int hpLV, int powerLV, int speedLV, int subLV) {
		if(_findThread != null) {
			StopCoroutine(_findThread);
			_findThread = null;
		}

		RemoveEffect();

		_id = id;
		_data = DataManager.GetCharacterData (id);
		_regenReady = false;
		_agent = GetComponent<UnityEngine.AI.NavMeshAgent> ();
		_agent.enabled = true;

		_shotPoint = null;

		// The player object keeps its existing _body; every other unit releases its old body and
		// loads a new one from a folder chosen by team.
		if( ObjectManager.GetPlayer() != this) {
			if( _body != null ) {
				ResourceManager.Release( _body );
			}
			if (_data._team == TEAM.ENEMY) {
				_body = ResourceManager.Load ("Prefabs/Person/" + _data._name, transform);
			} else {
				_body = ResourceManager.Load ("Prefabs/Zombie/" + _data._name, transform);
			}

			if( _data._special == CHAR_SPECIAL.GIANT ) {
				_body.transform.localScale = new Vector3( 2.0f, 2.0f, 1.5f);
			} else {
				_body.transform.localScale = new Vector3( 1.0f, 1.0f, 1.0f);
			}

			// 애니메이션, 공격방법
			_animationType = _data._ani;
			_range = _data._range;

			// A weapon prefab attached to the right-hand joint becomes the shot point. Without
			// one, a SOC_Bullet child is used if it exists; otherwise _shotPoint stays null and
			// the callers fall back to positions based on the transform.
			if (_data._weapon._prefab != null) {
				Transform hand = Util.FindDepthChild (_body.transform, "Hand_Right_jnt");
				if (hand != null) {
					GameObject weapon = ResourceManager.Load (_data._weapon._prefab, hand);
					if (_range) {
						weapon.transform.localRotation = Quaternion.Euler (0, 90, 90);
					} else {
						weapon.transform.localRotation = Quaternion.Euler (0, 0, 90);
					}
					_shotPoint = weapon;
				}
			} else {
				Transform shot = Util.FindDepthChild (_body.transform, "SOC_Bullet");
				if (shot != null) {
					_shotPoint = shot.gameObject;
				}
			}
		} else {
			transform.rotation = Quaternion.identity;
			_animationType = 0;
			_range = false;
			_regenWeapon = DataManager.GetWeaponData ("Regen");

		}

		// ResetStats shifts _hp by the change in max HP, and the SetHP(_maxHP) below then fills HP
		// up completely.
		ResetStats (hpLV, powerLV, speedLV, subLV);

		_event = GetComponentInChildren<EventReceiver> ();
		_event._hit = EventHit;

		// For the player object, _body must already be set, since this branch never loads it.
		_ani = _body.GetComponent<Animator> ();
		_ani.SetBool ("Death_b", false);


		SetHP (_maxHP);
		SetStatus (UNIT_STATUS.IDLE);
	}

	/// <summary>
	/// Returns the body and effect instances to ResourceManager. Deactivating the GameObject also
	/// halts its coroutines.
	/// </summary>
	public void Release() {
		if( _body != null ) {
			ResourceManager.Release( _body );
			_body = null;
		}
		if( _berserkerEffect != null ) {
			ResourceManager.Release( _berserkerEffect );
			_berserkerEffect = null;
		}
		if( _hardSkinEffect != null ) {
			ResourceManager.Release( _hardSkinEffect );
			_hardSkinEffect = null;
		}
		gameObject.SetActive (false);
	}

	/// <summary>
	/// Keeps the damage already taken. For example, with old max 3, new max 5 and _hp 2, the gap is
	/// 2, so SetHP(4). Returns early if there is no _data yet.
	/// </summary>
	public void ResetStats(int hpLV, int powerLV, int speedLV, int subLV) {
		if (_data == null) {
			return;
		}

		float orgMaxHP = _maxHP;
		// Id 0 reads its stats from the player skill tables and always uses speed level 1,
		// whatever speedLV is.
		if (_id == 0) {
			SkillData hp = DataManager.GetSkillData ((int)SKILL.PLAYER_HP);
			SkillData power = DataManager.GetSkillData ((int)SKILL.PLAYER_POWER);
			SkillData sub = DataManager.GetSkillData ((int)SKILL.PLAYER_SUB);

			_maxHP = (int)hp.GetValue (hpLV);
			_power = (int)power.GetValue (powerLV);
			_subPower = (int)sub.GetValue (subLV);
			_speed = _data.GetSpeed (1);
		} else {
			_maxHP = _data.GetHP (hpLV);
			_power = _data.GetPower (powerLV);
			_speed = _data.GetSpeed (speedLV);
		}
		float add = _maxHP - orgMaxHP;
		SetHP (_hp + add);
	}

	public void SetPosition(Vector3 pos) {
		_agent.Warp (pos);
	}

	public float GetMaxHP() { return _maxHP; }
	public int GetPower() { return _power; }
	public float GetSpeed() { return _speed; }

	/// <summary>
	/// Does not clamp; callers clamp first. The bar is hidden at full or zero HP. Otherwise its x
	/// scale is the HP fraction, for example 1.5/3 gives 0.5.
	/// </summary>
	public void SetHP(float hp) {
		_hp = hp;
		if (_hp >= _maxHP || _hp <= 0.0f) {
			_hpUI.SetActive (false);
		} else {
			_hpUI.SetActive (true);
			_hpBar.transform.localScale = new Vector3 (_hp / _maxHP, 1, 1);
		}
	}

	/// <summary>
	/// Only writes Animator parameters, so these names must match the controller. The run states
	/// set playback to half of _currentSpeed (for example, 4 gives 2), so _currentSpeed must be set
	/// before calling.
	/// </summary>
	public void SetAnimation(UNIT_ANI ani) {
		if (ani == UNIT_ANI.IDLE_MELEE) {
			_ani.speed = 1.0f;
			_ani.SetFloat ("Speed_f", 0);
			_ani.SetFloat ("Body_Horizontal_f", 0);
			_ani.SetFloat ("Body_Vertical_f", 0);
			_ani.SetFloat ("Head_Horizontal_f", 0);
			_ani.SetFloat ("Head_Vertical_f", 0);
			_ani.SetInteger ("WeaponType_int", 12);
			if (_team == TEAM.PLAYER) {
				_ani.SetInteger ("MeleeType_int", 1);
			} else {
				_ani.SetInteger ("MeleeType_int", 2);
			}
			_ani.SetBool ("Shoot_b", false);
		} else if (ani == UNIT_ANI.RUN_MELEE) {
			_ani.speed = _currentSpeed/2.0f;
			_ani.SetFloat ("Speed_f", 1);
			_ani.SetFloat ("Body_Horizontal_f", 0);
			_ani.SetFloat ("Body_Vertical_f", 0);
			_ani.SetFloat ("Head_Horizontal_f", 0);
			_ani.SetFloat ("Head_Vertical_f", 0);
			_ani.SetInteger ("WeaponType_int", 12);
			if (_team == TEAM.PLAYER) {
				_ani.SetInteger ("MeleeType_int", 1);
			} else {
				_ani.SetInteger ("MeleeType_int", 2);
			}
			_ani.SetBool ("Shoot_b", false);
		} else if (ani == UNIT_ANI.ATTACK_MELEE) {
			// GIANT units play the melee attack at a fifth of normal speed.
			if (_data._special == CHAR_SPECIAL.GIANT) {
				_ani.speed = 0.2f;
			} else {
				_ani.speed = 1.0f;
			}
			_ani.SetFloat ("Speed_f", 0);
			_ani.SetFloat ("Body_Horizontal_f", 0);
			_ani.SetFloat ("Body_Vertical_f", 0);
			_ani.SetFloat ("Head_Horizontal_f", 0);
			_ani.SetFloat ("Head_Vertical_f", 0);
			_ani.SetInteger ("WeaponType_int", 12);
			if (_team == TEAM.PLAYER) {
				_ani.SetInteger ("MeleeType_int", 1);
			} else {
				_ani.SetInteger ("MeleeType_int", 2);
			}
			_ani.SetBool ("Shoot_b", true);
		} else if (ani == UNIT_ANI.IDLE_ASSULT) {
			_ani.speed = 1.0f;
			_ani.SetFloat ("Speed_f", 0);
			_ani.SetFloat ("Body_Horizontal_f", 0);
			_ani.SetFloat ("Body_Vertical_f", 0);
			_ani.SetFloat ("Head_Horizontal_f", 0);
			_ani.SetFloat ("Head_Vertical_f", 0);
			_ani.SetInteger ("WeaponType_int", 2);
			_ani.SetBool ("Shoot_b", false);
		} else if (ani == UNIT_ANI.RUN_ASSULT) {
			_ani.speed = _currentSpeed/2.0f;
			_ani.SetFloat ("Speed_f", 1);
			_ani.SetFloat ("Body_Horizontal_f", 0.6f);
			_ani.SetFloat ("Body_Vertical_f", 0.3f);
			_ani.SetFloat ("Head_Horizontal_f", -0.6f);
			_ani.SetFloat ("Head_Vertical_f", -0.3f);
			_ani.SetInteger ("WeaponType_int", 2);
			_ani.SetBool ("Shoot_b", false);
		} else if (ani == UNIT_ANI.ATTACK_ASSULT) {
			_ani.speed = 1.0f;
			_ani.SetFloat ("Speed_f", 0);
			_ani.SetFloat ("Body_Horizontal_f", 0.6f);
			_ani.SetFloat ("Body_Vertical_f", 0.3f);
			_ani.SetFloat ("Head_Horizontal_f", -0.6f);
			_ani.SetFloat ("Head_Vertical_f", -0.3f);
			_ani.SetInteger ("WeaponType_int", 2);
			_ani.SetBool ("Shoot_b", true);
		} else if (ani == UNIT_ANI.IDLE_RPG) {
			_ani.speed = 1.0f;
			_ani.SetFloat ("Speed_f", 0);
			_ani.SetFloat ("Body_Horizontal_f", 0);
			_ani.SetFloat ("Body_Vertical_f", 0);
			_ani.SetFloat ("Head_Horizontal_f", 0);
			_ani.SetFloat ("Head_Vertical_f", 0);
			_ani.SetInteger ("WeaponType_int", 8);
			_ani.SetBool ("Shoot_b", false);
		} else if (ani == UNIT_ANI.RUN_RPG) {
			_ani.speed = _currentSpeed/2.0f;
			_ani.SetFloat ("Speed_f", 1);
			_ani.SetFloat ("Body_Horizontal_f", 0.6f);
			_ani.SetFloat ("Body_Vertical_f", 0.3f);
			_ani.SetFloat ("Head_Horizontal_f", -0.6f);
			_ani.SetFloat ("Head_Vertical_f", -0.3f);
			_ani.SetInteger ("WeaponType_int", 8);
			_ani.SetBool ("Shoot_b", false);
		} else if (ani == UNIT_ANI.ATTACK_RPG) {
			_ani.speed = 1.0f;
			_ani.SetFloat ("Speed_f", 0);
			_ani.SetFloat ("Body_Horizontal_f", 0.6f);
			_ani.SetFloat ("Body_Vertical_f", 0.3f);
			_ani.SetFloat ("Head_Horizontal_f", -0.6f);
			_ani.SetFloat ("Head_Vertical_f", -0.3f);
			_ani.SetInteger ("WeaponType_int", 8);
			_ani.SetBool ("Shoot_b", true);
		} else if (ani == UNIT_ANI.DIE) {
			_ani.speed = 1.0f;
			_ani.SetFloat ("Speed_f", 0);
			_ani.SetFloat ("Body_Horizontal_f", 0);
			_ani.SetFloat ("Body_Vertical_f", 0);
			_ani.SetFloat ("Head_Horizontal_f", 0);
			_ani.SetFloat ("Head_Vertical_f", 0);
			_ani.SetInteger ("WeaponType_int", 0);
			_ani.SetBool ("Shoot_b", false);
			_ani.SetBool ("Death_b", true);
		}
	}

	/// <summary>
	/// Carries out the entry actions for a state; Update calls it on each transition.
	/// </summary>
	public void SetStatus(UNIT_STATUS s) {
		_status = s;

		if (_status == UNIT_STATUS.READY || _status == UNIT_STATUS.IDLE) {
			if(_agent.isActiveAndEnabled && _agent.isOnNavMesh) {
				_agent.Stop ();
			}
			// Moves the body back to the root's origin.
			_body.transform.localPosition = Vector3.zero;
			if (_animationType == 1) {
				SetAnimation (UNIT_ANI.IDLE_ASSULT);
			} else if (_animationType == 2) {
				SetAnimation (UNIT_ANI.IDLE_RPG);
			} else {
				SetAnimation (UNIT_ANI.IDLE_MELEE);
			}
		} else if (_status == UNIT_STATUS.WAVE) {
			// Aims 50 units ahead along z; UpdatePath keeps pushing this goal forward while the
			// unit has no target.
			_agent.SetDestination (transform.position + new Vector3(0, 0, 50));
			_agent.Resume ();
			_waveSpeed = UserManager.GetWaveSpeed ();
			_currentSpeed = _waveSpeed;
			SetAnimation (UNIT_ANI.RUN_MELEE);
			// Overrides the half-speed playback that SetAnimation just set.
			_ani.speed = 2;
			// A unit with a sub weapon starts the wave with a sub-shot ready.
			if (_data._subWeapon != null) {
				_subAttack = true;
				_currentSubTime = 0;
			}
		} else if (_status == UNIT_STATUS.MOVE) {
			if (ObjectManager.GetPlayer () == this) {
				_currentSpeed = _speed;
			} else if (_data._special == CHAR_SPECIAL.DASH) {
				// DASH units ignore their speed level and move at 25.
				_currentSpeed = 25.0f;
			} else {
				_currentSpeed = _speed;
			}
			// Needs _target to be non-null; Update only enters MOVE when a target is set.
			_agent.SetDestination (_target.transform.position);
			_agent.Resume ();
			if (_animationType == 1) {
				SetAnimation (UNIT_ANI.RUN_ASSULT);
			} else if (_animationType == 2) {
				SetAnimation (UNIT_ANI.RUN_RPG);
			} else {
				SetAnimation (UNIT_ANI.RUN_MELEE);
			}
		} else if (_status == UNIT_STATUS.ATTACK) {
			_attackTarget = _target;
			_agent.Stop ();
			if (_animationType == 1) {
				SetAnimation (UNIT_ANI.ATTACK_ASSULT);
			} else if (_animationType == 2) {
				SetAnimation (UNIT_ANI.ATTACK_RPG);
			} else {
				SetAnimation (UNIT_ANI.ATTACK_MELEE);
			}
		} else if (_status == UNIT_STATUS.DIE) {
			// Disabling the agent first makes the end of Update skip its speed and avoidance
			// changes.
			_agent.enabled = false;

			if (_findThread != null) {
				StopCoroutine (_findThread);
				_findThread = null;
			}

			RemoveEffect ();

			SetAnimation (UNIT_ANI.DIE);
			// Allies other than the player object award 10 and are released after three seconds.
			// The player object itself takes neither branch.
			if (_team == TEAM.PLAYER && ObjectManager.GetPlayer () != this) {
				UserManager.AddAd (10);
				StartCoroutine (DieProcess ());
			} else if (_team == TEAM.ENEMY) {
				_regenReady = false;

				// Food equals round plus one. For example, round 4 gives 5, and with a more-food
				// value of 50 it becomes 5 + (int)(5*50/100) = 7.
				int food = UserManager.GetRound () + 1;
				if( UserManager.GetMoreFoodTime() > 0) {
					food += (int)(food * UserManager.GetMoreFoodValue() / 100);
				}
                UserManager.AddFood(food);

				SkillData skill = DataManager.GetSkillData ((int)SKILL.AUTO_GEN);
				float prob = skill.GetValue (UserManager.GetSkillLevel (SKILL.AUTO_GEN));
				// Random.Range(0, 100) returns 0 to 99, so a skill value of 30 passes for 30 of
				// the 100 results, a 30% chance.
				int res = UnityEngine.Random.Range (0, 100);
				if (prob > res) {
					ObjectManager.RegenAI (this);
				}
			}
		}
	}

	/// <summary>
	/// Update calls this only for player-team units. Berserker applies only to id 0, while hard
	/// skin applies to every such unit. Each effect is loaded once and released when its timer
	/// ends.
	/// </summary>
	void UpdateEffect() {
		if (!IsLive ()) {
			return;
		}

		// 광전사
		if( _id == 0 && UserManager.GetBerserkerTime() > 0 ) {
			if( _berserkerEffect == null ) {
				_berserkerEffect = ResourceManager.Load (ObjectManager._berserkerEffect, transform);
			}
		} else {
			if (_berserkerEffect != null) {
				ResourceManager.Release (_berserkerEffect);
				_berserkerEffect = null;
			}
		}

		// 파워넥서스
		if (UserManager.GetHardSkinTime () > 0) {
			if (_hardSkinEffect == null) {
				_hardSkinEffect = ResourceManager.Load (ObjectManager._hardSkinEffect, transform);
			}
		} else {
			if (_hardSkinEffect != null) {
				ResourceManager.Release (_hardSkinEffect);
				_hardSkinEffect = null;
			}
		}
	}

	void RemoveEffect() {
		if (_berserkerEffect != null) {
			ResourceManager.Release (_berserkerEffect);
			_berserkerEffect = null;
		}
		if (_hardSkinEffect != null) {
			ResourceManager.Release (_hardSkinEffect);
			_hardSkinEffect = null;
		}
	}

	/// <summary>
	/// At 60 fps, the destination is refreshed roughly every 31 frames. Between refreshes, the
	/// agent keeps its previous goal.
	/// </summary>
	void UpdatePath(Vector3 dest) {
		_currentPathTime += Time.deltaTime;
		if (_currentPathTime > 0.5f) {
			_currentPathTime = 0;
			_agent.SetDestination (dest);
		}
	}

	/// <summary>
	/// Counts only while no sub-shot is pending. Subtracting 5 keeps the overshoot, so 5.02 leaves
	/// 0.02.
	/// </summary>
	void UpdateSubAttack() {
		if (_data._subWeapon == null) {
			return;
		}
		if (_subAttack) {
			return;
		}
		_currentSubTime += Time.deltaTime;
		if (_currentSubTime >= 5f) {
			_currentSubTime -= 5;
			_subAttack = true;
		}
	}

	void Update () {
		// An inactive object drops only _target. A dead unit clears all three fields, and a target
		// with no backing unit or building is dropped.
		if (_target != null) {
			if (!_target.activeInHierarchy) {
				_target = null;
			}
			if (_targetUnit != null && !_targetUnit.IsLive ()) {
				_target = null;
				_targetUnit = null;
				_targetBuilding = null;
			}
			if (_targetBuilding == null && _targetUnit == null) {
				_target = null;
			}
		}

		if (_team == TEAM.PLAYER) {
			UpdateEffect ();
		}

		#region Update Status
		if (_status == UNIT_STATUS.READY) { 

		} else if (_status == UNIT_STATUS.IDLE) {
			// StartCoroutine runs FindEnemy right away. On later IDLE frames, FindEnemy is called
			// every frame. The loop keeps running after IDLE ends, and it is what supplies targets
			// during WAVE.
			if (_findThread == null) {
				_findThread = StartCoroutine (FindNearTarget ());
			} else {
				FindEnemy ();
			}

			if (_target != null) {
				if (CheckAttackDistance ()) {
					SetStatus (UNIT_STATUS.ATTACK);
				} else {
					SetStatus (UNIT_STATUS.MOVE);
				}
			} else {
				// An enemy with no target stays IDLE, while a player-team unit starts marching.
				if (_team == TEAM.PLAYER) {
					SetStatus (UNIT_STATUS.WAVE);
				}
			}
		} else if (_status == UNIT_STATUS.WAVE) {
			if (_target != null) {
				if (CheckAttackDistance ()) {
					SetStatus (UNIT_STATUS.ATTACK);
				} else {
					SetStatus (UNIT_STATUS.MOVE);
				}
			} else {
				// 자신보다 뒤에 있는 유닛은 속도를 높여 붙게 만든다
				if (ObjectManager.GetPlayer () != this) {
					// Stragglers speed up in step with the gap to the player. With a wave speed of
					// 5, a unit 6 behind runs at 7, and a unit 3 ahead runs at 4.
					float differ = ObjectManager.GetPlayer ().transform.position.z - transform.position.z;
					_currentSpeed = _waveSpeed + differ / 3.0f;
				}
				UpdatePath (transform.position + new Vector3 (0, 0, 50));
			}
		} else if (_status == UNIT_STATUS.MOVE) {
			#region Move
			if (_target == null) {
				SetStatus (UNIT_STATUS.IDLE);
			} else if (CheckAttackDistance ()) {
				SetStatus (UNIT_STATUS.ATTACK);
			} else if (_subAttack) {
				SetStatus (UNIT_STATUS.ATTACK);
			} else {
				// 서브 공격 처리
				UpdateSubAttack ();

				UpdatePath (_target.transform.position);
			}
			#endregion
		} else if (_status == UNIT_STATUS.ATTACK) {
			#region Attack
			if (_target == null) {
				SetStatus (UNIT_STATUS.IDLE);
			} else if (_attackTarget != _target) {
				SetStatus (UNIT_STATUS.IDLE);
			} else if (!CheckAttackDistance() && !_subAttack) {
				SetStatus (UNIT_STATUS.IDLE);
			} else {
				// 타겟을 바라보도록 회전
				Vector3 shotPos;
				if (_shotPoint == null) {
					shotPos = transform.position;
				} else {
					shotPos = _shotPoint.transform.position;
				}

				Vector3 dir = (_target.transform.position - shotPos);
				dir.y = 0;
				// The check skips the rotation when the target is directly above or below the shot
				// point.
				if (dir.sqrMagnitude > 0) {
					transform.rotation = Quaternion.Slerp (transform.rotation,
						Quaternion.LookRotation (dir.normalized),
						Time.deltaTime * 3);
				}

				// 무기 특성에 맞는 공격
				if (_range && _data._weapon._time > 0) {
					UpdateAttack ();
				}

				// 서브무기
				UpdateSubAttack();
			}
			#endregion
		} else if (_status == UNIT_STATUS.DIE) {

		}
		#endregion
		if (_agent.enabled) {
			_agent.speed = _currentSpeed;

			// 자바기 회피 적용
			if (_target != null & _id != 0 && _team == TEAM.PLAYER) {
				Vector3 dir = (_target.transform.position - transform.position);
				// The value grows with squared distance and is clamped to 1 to 98. At distance 5
				// it is 7.5, giving priority 93; at distance 2 it is 1.2, giving 99. A lower value
				// is more important for Unity's avoidance, so farther allies push through.
				float pow = dir.sqrMagnitude * 0.3f;
				if (pow > 98) { 
					pow = 98; 
				} else if( pow < 1 ) {
					pow = 1;
				}
				_agent.avoidancePriority = 100 - (int)pow;
			}
		}
	}

	#region Update Attack
	float _currentAttackTime;
	/// <summary>
	/// Subtracting the interval keeps the remainder. With a _time of 0.5, a single 0.6 s frame
	/// fires once and leaves 0.1.
	/// </summary>
	void UpdateAttack() {
		_currentAttackTime += Time.deltaTime;
		if (_currentAttackTime > _data._weapon._time) {
			_currentAttackTime -= _data._weapon._time;
			EventHit ();
		}
	}

	public void EventHit() {
		// A hit callback that arrives after the target changed is ignored.
		if (_attackTarget != _target) {
			return;
		}

		if (_target != null) {
			// 주인공의 경우 추가 공격 계산
			int power = _power;
			if (_id == 0) {
				SkillData skill = DataManager.GetSkillData ((int)SKILL.READER);
				float addPower = skill.GetValue (UserManager.GetSkillLevel (SKILL.READER));
				power += (int)(_power * addPower * ObjectManager.GetAlliesCount()/ 100.0f);

				// 광전사일경우 추가 처리
				if( UserManager.GetBerserkerTime () > 0 ) {
					power += (int)(_power * UserManager.GetBerserkerValue ());
				}
			}


			if (_data._weapon._shotSound != null) {
				SoundManager.PlayEffect(_data._weapon._shotSound);
			}

			// The main shot passes _weapon and _power. The sub shot passes _subWeapon and
			// _subPower, and clears _subAttack so that the cooldown restarts.
			if (_range || _subAttack) { // 원거리
				Vector3 sp;
				if (_shotPoint == null) {
					sp = transform.position + new Vector3 (0, 0, 2.0f);
				} else {
					sp = _shotPoint.transform.position;
				}

				// Bullet 생성
				GameObject b = Instantiate (Resources.Load ("Prefabs/Bullet")) as GameObject;
				b.transform.position = sp;
				if (_subAttack == false) {
					b.GetComponent<Bullet> ().Initialize (_target, Vector3.zero, _team, _power, (int)_viewRadius, _data._weapon, false);
				} else {
					b.GetComponent<Bullet> ().Initialize (_target, Vector3.zero, _team, _subPower, (int)_viewRadius, _data._subWeapon, false);
					_subAttack = false;
				}
			} else {		// 근접
				// The effect appears 1.5 above the target and is released after 3 s. The damage
				// then goes to whichever of unit or building is set.
				GameObject hit = ResourceManager.Load (_data._weapon._damageEffect, null);
				hit.transform.position = _target.transform.position + new Vector3 (0, 1.5f, 0);

				ResourceManager.ReleaseAtTime (hit, 3.0f);

				if (_targetUnit != null) {
					_targetUnit.Damage (power);
				} else if(_targetBuilding != null) {
					_targetBuilding.Damage (power);
				}

				if (_data._weapon._damageSound != null) {
					SoundManager.PlayEffect(_data._weapon._damageSound);
				}
			}
		}
	}

	/// <summary>
	/// Marks u as awaiting regeneration, then fires a bullet with the regen weapon, zero power and
	/// zero radius at it.
	/// </summary>
	public void RegenShot(Unit u) {
		u._regenReady = true;

		GameObject b = Instantiate (Resources.Load ("Prefabs/Bullet")) as GameObject;
		b.transform.position = transform.position + new Vector3 (0, 0, 2.0f);
		b.GetComponent<Bullet> ().Initialize (u.gameObject, Vector3.zero, _team, 0, 0, _regenWeapon, true);
	}
	#endregion

	#region Util
	/// <summary>
	/// HP of zero or below counts as dead.
	/// </summary>
	public bool IsLive() {
		if (_hp <= 0) {
			return false;
		}
		return true;
	}
	/// <summary>
	/// Rescans every 2 s while a target is found and every 1 s otherwise, and stops once HP drops
	/// to zero or below.
	/// </summary>
	IEnumerator FindNearTarget() {
		while (IsLive()) {
			if (FindEnemy()) {
				yield return new WaitForSeconds (2);
			} else {
				yield return new WaitForSeconds (1);
			}
		}
	}

	IEnumerator DieProcess() {
		yield return new WaitForSeconds (3);
		Release ();
	}

	public TEAM GetTargetTeam() {
		if (_team == TEAM.PLAYER) {
			return TEAM.ENEMY;
		} else {
			return TEAM.PLAYER;
		}
	}
	/// <summary>
	/// All three target fields are cleared first, so a failed search leaves no target.
	/// </summary>
	public bool FindEnemy () {
		_targetUnit = null;
		_targetBuilding = null;
		_target = null;
		Unit u = ObjectManager.FindTarget (GetTargetTeam(), transform.position, _viewRadius, true);
		if (u != null) {
			_targetUnit = u;
			_targetBuilding = null;
			_target = u.gameObject;
			_targetSize = u._size;
		}

		// 플레이어 팀일경우 건물도 체크한다
		if (_team == TEAM.PLAYER) {
			Building b = ObjectManager.FindBuilding (transform.position, _viewRadius);
			if (b != null) {
				// A building wins only if it is more than 1 unit nearer. For example, a building
				// at 6 and a unit at 6.5 gives 7 < 6.5, which is false, so the unit stays the
				// target.
				if (u == null || Vector3.Distance (transform.position, b.transform.position) + 1 < Vector3.Distance (transform.position, u.transform.position)) {
					_targetUnit = null;
					_targetBuilding = b;
					_target = b.gameObject;
					_targetSize = b._size;
				}
			}
		}

		if (_target == null) {
			return false;
		}
		return true;
	}

	/// <summary>
	/// Needs _target to be non-null. Ranged units always pass; melee reach is _size + _targetSize,
	/// for example 1.5 + 1.5 = 3.
	/// </summary>
	public bool CheckAttackDistance() {
		Vector3 dir = (_target.transform.position - transform.position);
		if (!_range && dir.magnitude > this._size + _targetSize) {
			return false;
		}
		return true;
	}

	public void Damage(float damage) {
		// A dead unit takes no more damage, so a hit that lands on its body does not make it die again.
		if (!IsLive ()) {
			return;
		}
		// While hard skin is active, player-team units take no damage.
		if (_team == TEAM.PLAYER && UserManager.GetHardSkinTime () > 0.0f) {
			return;
		}

		_hp -= damage;
		// Overkill damage shows as 0 HP before death starts.
		if (_hp <= 0) {
			SetHP (0);
			SetStatus (UNIT_STATUS.DIE);
		} else {
			SetHP (_hp);
		}
	}

	/// <summary>
	/// HP is capped at _maxHP, so excess healing is lost.
	/// </summary>
	public void Heal(int hp) {
		_hp += hp;
		if (_hp >= _maxHP) {
			_hp = _maxHP;
		}
		SetHP (_hp);
	}
	#endregion
}
