/*
 * Keeps fixed pools of enemy and ally units and a table of building slots, and lays out each stage
 * from them: map pieces, player, allies, ten enemy waves, building groups, optional bosses and
 * lighting. One scene instance stored in a static field backs every static method, so Awake must
 * run before any of them, and Start must fill the pools before InitStage runs. A pooled unit
 * counts as free while its GameObject is inactive in the hierarchy; taking one means activating
 * it, and the caller then calls Initialize. Queries, area damage, healing and skills all scan
 * these arrays linearly, skipping null, inactive and dead entries. Each frame the camera eases
 * toward the player along z.
 */
using UnityEngine;


//유닛과 빌딩 풀을 유지하면서 게임 시작시 미리 생성을 진행하고 필요한 때 꺼내쓰는 용도로 제작
//맵 생성도 이 스크립트에서 진행
public class ObjectManager : MonoBehaviour 
{
    /// <summary>
    /// Assigned in Awake and read by every static method, so calling any of them before this
    /// component wakes throws a null reference.
    /// </summary>
    private static ObjectManager _instance;

    [SerializeField]
	private Unit _player;
	[SerializeField]
	private GameObject _camera;
    [SerializeField]
    private GameObject _mapRoot;

    /// <summary>
    /// Fixed capacity: once all 400 enemies are active, CreateEnemy returns null and further spawns
    /// are dropped.
    /// </summary>
    private Unit[] _enemyList = new Unit[400];
	private Unit[] _aiList = new Unit[200];
    /// <summary>
    /// A null entry is a free slot; AddBuilding fills the first one and RemoveBuilding or InitStage
    /// clears it.
    /// </summary>
    private Building[] _buildingList = new Building[200];
    private int _currentStageType = 1;
    /// <summary>
    /// Holds whatever SetTime last chose; until the first InitStage finishes it keeps the initial
    /// AM_10.
    /// </summary>
    public static DAY_TIME _currentTime = DAY_TIME.AM_10;

	[SerializeField]
	private GameObject _light6AM = null;
    [SerializeField]
    private GameObject _light10AM = null;
    [SerializeField]
    private GameObject _light2PM = null;
    [SerializeField]
    private GameObject _light6PM = null;
    [SerializeField]
    private GameObject _light10PM = null;

    /// <summary>
    /// These effect prefabs are loaded in Start, so they stay null until Start has run; HealAll
    /// spawns _healEffect on each healed unit.
    /// </summary>
    public static Object _healEffect;
    public static Object _berserkerEffect;
    public static Object _hardSkinEffect;

    /// <summary>
    /// 초기화
    /// </summary>
    void Awake()
    {
        _instance = this;       
    }

    /// <summary>
    /// 오브젝트 생성
    /// </summary>
    void Start () 
	{
        // Every pooled unit is instantiated as a child of this object up front, so later spawns
        // only activate existing objects instead of instantiating.
        for( int i = 0; i < _enemyList.Length; i++ )
        {
            GameObject obj = Instantiate(Resources.Load("Prefabs/Enemy"), transform ) as GameObject;

            _enemyList[i] = obj.GetComponent<Unit>();
        }

        for (int i = 0; i < _aiList.Length; i++)
        {
            GameObject obj = Instantiate(Resources.Load("Prefabs/AI"), transform) as GameObject;

            _aiList[i] = obj.GetComponent<Unit>();
        }

        for (int i = 0; i < _buildingList.Length; i++)
        {
            _buildingList[i] = null;
        }

        // Effects are loaded before InitStage so that any skill used once the stage exists finds
        // them ready.
        _healEffect = ResourceManager.LoadObject( "Prefabs/Effect/FX_Skill_Heal" );
        _berserkerEffect = ResourceManager.LoadObject("Prefabs/Effect/FX_Skill_Berserker");
        _hardSkinEffect = ResourceManager.LoadObject("Prefabs/Effect/FX_Skill_Skin");

        //맵, 플레이어 생성
        InitStage();
    }

    /// <summary>
    /// 업데이트
    /// </summary>
    void Update () 
	{
		//스크롤
		float playerZ = _player.transform.position.z;
		// The interpolation factor scales with frame time: at 60 fps it is about 0.05, so the
		// camera closes roughly 5% of the remaining z gap each frame, while x and y stay fixed at
		// 0.
		playerZ = Mathf.Lerp(_camera.transform.position.z, playerZ, Time.deltaTime * 3f );
		_camera.transform.position = new Vector3(0f, 0f, playerZ);
	}

	/// <summary>
	/// 플레이어 정보 받아오기
	/// </summary>
	public static Unit GetPlayer()
	{
		// Returns the scene's player reference; it is never swapped at runtime, and InitStage
		// re-initializes it on every stage.
		return _instance._player;
	}

    /// <summary>
    /// 모든 AI를 제거
    /// </summary>
    public static void RemoveAllAI()
    {
        for (int i = 0; i < _instance._aiList.Length; i++)
        {
            // Each ally slot is released whatever its state, so this also touches slots that are
            // already inactive.
            _instance._aiList[i].Release();
        }
    }

    /// <summary>
    /// 스테이지 초기화
    /// </summary>
    public static void InitStage()
    {
        //라운드에 따라 맵 타입 설정
        //라운드의 나머지값에 따라 지형 타입을 설정
		int stageType = ( UserManager.GetRound()-1 ) % 4 + 1;
        Debug.Log("stage type" + stageType);

        // The type cycles 1 to 4 with the round: round 1 gives 1, round 4 gives 4, round 5 gives 1
        // again. It selects the Map{type}_{n} prefab family below.
        _instance._currentStageType = stageType;


        //기존 건물 삭제
        for (int i = 0; i < _instance._buildingList.Length; i++)
        {
            if (_instance._buildingList[i] == null)
            {
                continue;
            }

            // Entries whose GameObject no longer exists are skipped without calling Release on
            // them.
            if (_instance._buildingList[i].gameObject == null)
            {
                continue;
            }

            _instance._buildingList[i].Release();
            _instance._buildingList[i] = null;
        }


        //기존 맵 삭제
        while( _instance._mapRoot.transform.childCount > 0 )
        {
            // The loop always takes child 0, so it ends only if ResourceManager.Release removes
            // that child from _mapRoot at once; otherwise childCount never drops.
            Transform child = _instance._mapRoot.transform.GetChild(0);
            ResourceManager.Release( child.gameObject );
        }

        //새로운 맵 생성
        for ( int i = 0; i < 5; i++)
        {
            // The integer Random.Range excludes its upper bound, so index is 1 to 10. The five
            // pieces land at local z 0, 100, 200, 300 and 400.
            int index = Random.Range(1, 11);

            GameObject mapItem = ResourceManager.Load(string.Format("Prefabs/Map/Map{0}_{1}", stageType, index), _instance._mapRoot.transform);
            
			if (mapItem == null)
			{
                // A missing prefab is only logged, which leaves a 100-unit gap in the track at
                // that position.
                Debug.Log("Error : Map_" + stageType + "_" + index);
            }
            else
            {
                mapItem.transform.localPosition = new Vector3(0f, 0f, i * 100);
            }
        }


		// Player, camera and the ally line are all placed relative to this z of 25.
		Vector3 startPos = new Vector3( 0f, 0f, 25f );

		//플레이어 생성
		int playerHp = UserManager.GetSkillLevel(SKILL.PLAYER_HP);
		int playerPower = UserManager.GetSkillLevel(SKILL.PLAYER_POWER);
		int playerSub = UserManager.GetSkillLevel(SKILL.PLAYER_SUB);
		_instance._player.Initialize(0, playerHp, playerPower, 1, playerSub);
		_instance._player.SetPosition( startPos );
		// Snapping the camera here keeps Update's smoothing from sweeping it along the track after
		// a restart.
		_instance._camera.transform.position = startPos;

        //기존의 AI를 제거
        for (int i = 0; i < _instance._aiList.Length; i++)
        {
            _instance._aiList[i].Release();
        }

        //새로 AI 생성
        SkillData data = DataManager.GetSkillData((int)SKILL.STARTING_ALLIES);
		// The skill value comes back as a float and is truncated, so two allies always start, plus
		// the upgrade bonus.
		int maxAI = 2 + (int)data.GetValue(UserManager.GetSkillLevel(SKILL.STARTING_ALLIES));

        Vector3 pos = startPos;
        // Sets the x of the first ally in a line spaced 2 apart. For 4 allies it is -4, giving x
        // -4, -2, 0, 2; for 3 it is -2 - 1 = -3, giving -3, -1, 1.
        float left = (maxAI / 2) * -2 + (maxAI % 2) * -1;
        for (int i=0;i<maxAI;i++)
        {
			// Allies start a little ahead of the player, between z 27 and 32.
			pos.z = startPos.z + Random.Range(2f, 7f);
			pos.x = left + i * 2;
            
            CreateAI(pos);
        }

        //기존의 적을 제거
		for (int i = 0; i < _instance._enemyList.Length; i++)
        {
            _instance._enemyList[i].Release();
        }

        //새로 적 생성
        pos = Vector3.zero;
        // Round 1 gives upper 1 and lower 0, round 2 gives 1 and 1, round 3 gives 2 and 0. So
        // enemy HP rises every round while power rises every other round.
        int upper = (UserManager.GetRound() + 1) / 2;
		int lower = (UserManager.GetRound() + 1) % 2;
        Debug.Log("Enemy : " + upper + "-" + lower);
        
        int enemyHp = upper + lower;
        int enemyPower = upper;

        // The wave size range is upper ± 1, clamped to at least 2 and at most 30. Round 1 gives 2
        // to 2, round 7 gives 3 to 5.
        int min = upper - 1;
        int max = upper + 1;
        
        if ( min <= 1 )
        {
            min = 2;
        }

        if (max >= 30)
        {
            max = 30;
        }

        // Only the 30 cap can push min above max, once upper reaches 32, and then both become 30.
        if ( min > max )
        {
            min = max;
        }

        // Waves start at z 50 and are 35 apart, so they sit at 50, 85 up to 365, and enemyZ ends
        // at 400 for the boss placement below.
        float enemyZ = 50;
        for( int stage=1; stage <= 10; stage++ )
        {
            // The max + 1 makes the upper bound inclusive, since the integer Random.Range excludes
            // it.
            maxAI = Random.Range(min, max + 1);
            if (stage == 10)
            {
                // Only the tenth wave gets two extra units and +1 HP and power; the loop ends
                // right after it, so nothing else sees the raised stats.
                maxAI += 2;
                enemyHp += 1;
                enemyPower += 1;
            }

            for (int i = 0; i < maxAI; i++)
            {
                pos.z = enemyZ + Random.Range(0f, 7f);
                pos.x = Random.Range(-8f, 8f);

                // When the pool is exhausted this is null and the wave is silently smaller.
                Unit u = CreateEnemy();
                
                if (u != null )
                {
                    // Each enemy gets a random unit id from 1 to 22, with the round-based HP and
                    // power computed above.
                    u.Initialize(Random.Range(1, 23), enemyHp, enemyPower, 1, 1);
                    
                    u.SetPosition(pos);
                    // Enemies face roughly back toward the player: 180 degrees plus an integer
                    // offset from -45 to 44.
                    u.transform.localRotation = Quaternion.Euler(0f, 180 + Random.Range(-45, 45), 0f);
                }                
            }


            // Rolls 0 to round/2 inclusive; for round 5 that is 0, 1 or 2. Then count % 7 + 1 maps
            // it onto layout types 1 to 7, so a count of 7 wraps to type 1.
            int count = Random.Range(0, UserManager.GetRound() / 2 + 1 );
            if ( count > 0)
			{
                AddBuildingGroup(count % 7 +1, enemyZ );
            }
            
            enemyZ += 35;
        }

        //보스 생성
        if ( ( UserManager.GetRound() % 5 == 0 ) )
        {
            // Bosses appear only on rounds divisible by 5. Boss data index is round/5, and with
            // enemyZ at 400 the side bosses stand at z 380 and the middle one at 375.
            int bossIndex = UserManager.GetRound() / 5;
            BossData bossData = DataManager.GetBossData(bossIndex);
            if (bossData != null)
            {
                if (bossData._boss[0] > 0)
                {
                    AddBoss(-5, enemyZ - 20, bossData._boss[0]);
                }

                if (bossData._boss[1] > 0)
                {
                    AddBoss( 0, enemyZ - 25, bossData._boss[1]);
                }

                if (bossData._boss[2] > 0)
                {
                    AddBoss(5, enemyZ - 20, bossData._boss[2]);
                }
            }
        }

        // Picks one of the first five DAY_TIME values, 0 to 4, and turns on the matching lights on
        // the freshly built maps.
        SetTime((DAY_TIME)Random.Range(0, 5));
    }


	/// <summary>
	/// 보스를 생성합니다.
	/// </summary>
	public static void AddBoss( float x, float z, int id)
	{
		// A boss is a building whose id is looked up in the building data table; an unknown id is
		// logged and nothing spawns.
		BuildingData data = DataManager.GetBuildingData(id);
        if (data == null)
        {
            Debug.Log("Error : Boss ID error - " + id);
            return;
        }
		
        GameObject newObj = ResourceManager.Load("Prefabs/" + data._name, _instance.transform);
		
		if( newObj != null )
		{
			newObj.transform.position = new Vector3(x, 0f, z);

            Building buildingComponent = newObj.GetComponent<Building>();
			
			if( buildingComponent != null )
			{
				buildingComponent.Initialize(data, UserManager.GetRound() );
				
				buildingComponent.transform.localRotation = Quaternion.Euler(0f, 180 + Random.Range(-45, 45), 0f);

                // Registered in the building table like any building, so FindBuilding and
                // CheckFinish see it too.
                AddBuilding(buildingComponent);

                // Type and group 0 set boss buildings apart from group buildings, which get a type
                // from 1 to 7 and their row z as group.
                buildingComponent._type = 0;
                buildingComponent._group = 0;
			}
		}
	}
    /// <summary>
    /// 건물 그룹을 생성합니다.
    /// </summary>
    public static void AddBuildingGroup( int type, float z )
    {
        Vector3[] list;
        // Each case is a fixed layout around x 0 at row z. Cases 4 to 7 pull some slots 3.5 toward
        // the player to form a wedge or two staggered rows.
        switch( type )
        {
            case 1:
                list = new Vector3[1];
                list[0] = new Vector3(0, 0, z);
                break;
            case 2:
                list = new Vector3[2];
                list[0] = new Vector3(-3f, 0f, z);
                list[1] = new Vector3(3f, 0f, z);
                break;
            case 3:
                list = new Vector3[3];
                list[0] = new Vector3(-5.5f, 0f, z);
                list[1] = new Vector3(0, 0, z);
                list[2] = new Vector3(5.5f, 0f, z);
                break;
            case 4:
                list = new Vector3[3];
                list[0] = new Vector3(-5.5f, 0f, z);
                list[1] = new Vector3(0, 0, z - 3.5f);
                list[2] = new Vector3(5.5f, 0f, z);
                break;
            case 5:
                list = new Vector3[3];
                list[0] = new Vector3(-5.5f, 0f, z - 3.5f);
                list[1] = new Vector3(0f, 0f, z);
                list[2] = new Vector3(5.5f, 0f, z - 3.5f);
                break;
            case 6:
                list = new Vector3[5];
                list[0] = new Vector3(-5.5f, 0f, z);
                list[1] = new Vector3(0, 0, z);
                list[2] = new Vector3(5.5f, 0f, z);
                list[3] = new Vector3(-2.5f, 0f, z - 3.5f);
                list[4] = new Vector3(2.5f, 0f, z - 3.5f);
                break;
            case 7:
                list = new Vector3[5];
                list[0] = new Vector3(-5.5f, 0f, z - 3.5f);
                list[1] = new Vector3(0, 0, z - 3.5f);
                list[2] = new Vector3(5.5f, 0f, z - 3.5f);
                list[3] = new Vector3(-2.5f, 0f, z);
                list[4] = new Vector3(2.5f, 0f, z);
                break;
            default:
                Debug.Log("Error : building group type error");
                return;
        }


        //그룹 생성
        for( int i=0; i<list.Length; i++)
        {
            GameObject newObj = null;

			// Each slot rolls a building id from 0 to 9; if the data is missing or unlocks in a
			// later round, the slot stays empty rather than rerolling.
			int id = Random.Range (0, 10);

			BuildingData data = DataManager.GetBuildingData(id);
			if( data == null || data._round > UserManager.GetRound() )
			{
				id = 0;
			}
			else
			{
				newObj = ResourceManager.Load("Prefabs/" + data._name, _instance.transform);

				if( newObj!= null )
				{
					// Group buildings get world positions directly, even though they are parented
					// to this object.
					newObj.transform.position = list[i];

	                Building buildingComponent = newObj.GetComponent<Building>();                
	                if( buildingComponent != null )
	                {
	                    buildingComponent.Initialize(data, UserManager.GetRound());

	                    AddBuilding(buildingComponent);

	                    buildingComponent._type = type;
	                    // The row z is truncated to an int to tag the group, e.g. the wave at z 85
	                    // gives group 85.
	                    buildingComponent._group = (int)z;
	                }    
				}
			}
        }
    }

    /// <summary>
    /// 특정 건물을 풀에 추가합니다.
    /// </summary>
    public static void AddBuilding( Building b )
    {
        // Takes the first free slot. With all 200 slots full the building still exists in the
        // scene but is never tracked, so searches and CheckFinish never see it.
        for( int i=0; i<_instance._buildingList.Length; i++)
        {
            if( _instance._buildingList [i] != null )
            {
                continue;
            }
            
            _instance._buildingList[i] = b;
            return;
        }

        Debug.Log("Error : building is full");
    }

    /// <summary>
    /// 특정 건물을 풀에서 제거합니다.
    /// </summary>
    public static void RemoveBuilding(Building b)
    {
        // Clears only the first slot holding b; does nothing if b is not in the table.
        for (int i = 0; i < _instance._buildingList.Length; i++)
        {
            if (_instance._buildingList[i] != b)
            {
                continue;
            }
            
            _instance._buildingList[i] = null;
            return;
        }
    }

	/// <summary>
	/// 시작한 유닛을 풀에서 꺼내옵니다.
	/// </summary>
	public static Unit CreateEnemy()
	{
		// Returns the first inactive unit after activating it; its previous state is not reset, so
		// the caller must Initialize it.
		for( int i = 0; i<_instance._enemyList.Length; i++ )
		{
			Unit u = _instance._enemyList[i];

			if( !u.gameObject.activeInHierarchy )
			{
				u.gameObject.SetActive(true);
				return u;
			}
		}

		Debug.Log("Error : Enemy is full");

		return null;
	}
    
	/// <summary>
	/// 모든 활성화된 적을 검색해서 상태를 변경하는 함수
	/// </summary>
	public static void ChangeAllUnitStatus( UNIT_STATUS s )
	{
		// Applies only to active, living enemies and allies; the player at the end gets the status
		// whether alive or not.
		for (int i = 0; i < _instance._enemyList.Length; i++)
		{
			Unit u = _instance._enemyList[i];
			if( u == null )
			{
				continue;
			}

			if (!u.gameObject.activeInHierarchy)
			{
				continue;
			}

            if ( !u.IsLive() )
            {
                continue;
            }

            u.SetStatus( s );
		}

		for (int i = 0; i < _instance._aiList.Length; i++)
		{
			Unit u = _instance._aiList[i];
			if( u== null )
			{
				continue;
			}

			if (!u.gameObject.activeInHierarchy )
			{
				continue;
			}

            if (!u.IsLive())
            {
                continue;
            }
            
			u.SetStatus( s );
		}

		_instance._player.SetStatus( s );
	}

    /// <summary>
    /// 살아있는 유닛을 검색해서 반환
    /// </summary>
    public static int GetAlliesCount()
    {
        // Counts active, living pooled allies only; the player is not included.
        int count = 0;
        for (int i = 0; i < _instance._aiList.Length; i++)
        {
            Unit u = _instance._aiList[i];
            if (u == null)
            {
                continue;
            }

            if (!u.gameObject.activeInHierarchy)
            {
                continue;
            }

            if (!u.IsLive())
            {
                continue;
            }

            count++;
        }

        return count;
    }

    /// <summary>
    /// 시간 설정
    /// </summary>
    public static void SetTime(DAY_TIME t)
    {
		_currentTime = t;

        // Exactly one of the five global lights stays on for the chosen time.
        _instance._light6AM.SetActive(t == DAY_TIME.AM_6);
        _instance._light10AM.SetActive(t == DAY_TIME.AM_10);
        _instance._light2PM.SetActive(t == DAY_TIME.PM_2);
        _instance._light6PM.SetActive(t == DAY_TIME.PM_6);
        _instance._light10PM.SetActive(t == DAY_TIME.PM_10);
        

        // Without arguments this finds only Map components on active objects, so it covers the
        // maps currently under _mapRoot, which is why InitStage calls it after building the maps.
        Map[] maps = _instance._mapRoot.GetComponentsInChildren<Map>();

        for( int i=0; i<maps.Length; i++ )
        {
            if( maps[i] == null )
            {
                continue;
            }

            maps[i]._group6AM.SetActive(t == DAY_TIME.AM_6);
            maps[i]._group10AM.SetActive(t == DAY_TIME.AM_10);
            maps[i]._group2PM.SetActive(t == DAY_TIME.PM_2);
            maps[i]._group6PM.SetActive(t == DAY_TIME.PM_6);
            maps[i]._group10PM.SetActive(t == DAY_TIME.PM_10);
        }
    }

    /// <summary>
    /// 해당 수치만큼 플레이어에 가까운 대상을 검색해서 배열로 반환
    /// 검색 수치만큼 반환해줌
    /// </summary>
    public static Unit [] FindPlayer( int count )
    {
        // Slots that never get filled stay null, so callers must check each entry.
        Unit [] result = new Unit[count];
        for (int i = 0; i < result.Length; i++)
        {
            result[i] = null;
        }

        int index = 0;
        // Allies are taken in pool order, not sorted by distance, until count are found. Only when
        // fewer than count living allies exist does the player fill the next slot, if alive.
        for ( int i = 0; i < _instance._aiList.Length; i++ )
        {
            Unit u = _instance._aiList[i];
            if( u== null )
            {
                continue;
            }

            if (!u.gameObject.activeInHierarchy)
            {
                continue;
            }

            if (!u.IsLive())
            {
                continue;
            }

            result[index] = u;
            ++index;
            if ( index >= count )
            {
                return result;
            }
        }

        if (_instance._player.IsLive())
        {
            result[index] = _instance._player;
        }

        return result;
    }

    /// <summary>
    /// 가장 가까운 상대 유닛을 찾아주는 함수
    /// </summary>
    public static Unit FindTarget(TEAM team, Vector3 pos, float radius, bool live = true)
    {
        //ai가 찾을 때는 적
        //적이 찾을 때는 아군과 플레이어

        Unit [] list;
        // TEAM.ENEMY searches the enemy pool; any other team searches the ally pool and then the
        // player too.
        if (team == TEAM.ENEMY)
        {
            list = _instance._enemyList;
        }
        else
        {
			list = _instance._aiList;
        }

        // The -1 start is never compared, because result == null forces the first candidate in.
        float distance = -1;
        Unit result = null;

        for (int i = 0; i < list.Length; i++)
        {
            Unit u = list[i];
            if ( u == null )
            {
                continue;
            }

            if (!u.gameObject.activeInHierarchy)
            {
                continue;
            }

            //살아있는 상태로 검색
            if (u.IsLive() != live)
            {
                continue;
            }

            // When looking for dead units, those already marked _regenReady are skipped, so one
            // corpse is not picked twice.
            if(!live && u._regenReady )
            {
                continue;
            }

            // Squared distance is enough for picking the nearest and avoids a square root.
            float d = (u.transform.position - pos).sqrMagnitude;
			if ( result == null || distance > d )
			{
                result = u;
                distance = d;
            }
        }

        if ( team == TEAM.PLAYER )
        {
            if ( _instance._player.IsLive() == live )
            {
                float d = (_instance._player.transform.position - pos).sqrMagnitude;
                // The player replaces a pooled unit only when strictly nearer.
                if (result == null || distance > d )
                {
                    result = _instance._player;
                }
            }
        }

        // The radius limits only the z gap, not full distance. A target 10 to the side at the same
        // z passes even with radius 1.
        if (result == null || Mathf.Abs(result.transform.position.z - pos.z) > radius)
        {
            return null;
        }

        return result;
    }

    /// <summary>
    /// 가장 가까운 건물을 찾아주는 함수
    /// </summary>
    public static Building FindBuilding( Vector3 pos, float radius)
    {
        Building result = null;
        float distance = 0f;

		for ( int i = 0; i < _instance._buildingList.Length; i++ )
		{
			Building b = _instance._buildingList[i];
            if( b == null )
            {
                continue;
            }

            // Only breakable buildings count as targets; otherwise it picks the nearest active
            // one, with the same z-only radius test as FindTarget.
            if (!b.IsBreakable() )
            {
                continue;
            }

			if( b.gameObject == null )
			{
				continue;
			}

            if (!b.gameObject.activeInHierarchy)
            {
                continue;
            }

			float d = (b.transform.position - pos).sqrMagnitude;
			if ( result == null || distance > d )
			{
                result = b;
                distance = d;
            }
        }

        if (result == null || Mathf.Abs(result.transform.position.z - pos.z) > radius)
        {
            return null;
        }

        return result;
    }

    /// <summary>
    /// 범위 데미지를 입힙니다.
    /// </summary>
    public static void DamageToRadius(Vector3 pos, float radius, int damage, TEAM target)
    {
        Unit[] list;
        if (target == TEAM.ENEMY)
        {
            list = _instance._enemyList;
        }
        else
        {
            list = _instance._aiList;
        }

        for (int i = 0; i < list.Length; i++)
        {
            Unit u = list[i];
            if (u == null)
            {
                continue;
            }

            if (!u.gameObject.activeInHierarchy)
            {
                continue;
            }

            //살아있는 상태로 검색
            if (!u.IsLive())
            {
                continue;
            }

            // Unlike the searches, this uses full 3D distance, so a unit exactly radius away is
            // still hit.
            float d = (u.transform.position - pos).magnitude;
            if( d <= radius )
            {
                u.Damage( damage );
            }
        }

        // The player is damaged only when allies are targeted, checked after all pooled allies.
        if (target == TEAM.PLAYER)
        {
            if (_instance._player.IsLive())
            {
                float d = (_instance._player.transform.position - pos).magnitude;
                if ( d <= radius )
                {
                    _instance._player.Damage( damage );
                }
            }
        }        
    }

    /// <summary>
    /// AI regen 오브젝트를 찾아주는 함수
    /// </summary>
    public static Unit FindRegenAI()
    {
        // Finds the nearest dead enemy within 50 z of the player that is not marked _regenReady,
        // without converting it.
        return FindTarget(TEAM.ENEMY, _instance._player.transform.position, 50f, false);
    }

    /// <summary>
    /// AI의 리젠스킬을 사용하려고 할 때 사용
    /// 리젠을 시도합니다.
    /// </summary>
    public static bool RegenAI()
    {
        // Same search as FindRegenAI; a found corpse is converted right away.
        Unit find = FindTarget(TEAM.ENEMY, _instance._player.transform.position, 50f, false);

        if ( find != null )
        {
            RegenAI(find);
            return true;
        }

        return false;
    }

    /// <summary>
    /// 지정한 유닛을 리젠시킵니다.
    /// </summary>
    public static void RegenAI( Unit u )
    {
        Vector3 pos = u.transform.position;
        // The enemy slot is deactivated, which frees it for CreateEnemy, and a fresh ally spawns
        // at the same spot.
        u.gameObject.SetActive(false);

        CreateAI(pos);
    }

    /// <summary>
    /// 이미 보유한 배열에서 꺼냅니다.
    /// </summary>
    public static Unit CreateAI()
	{
        for (int i = 0; i < _instance._aiList.Length; i++)
        {
            Unit u = _instance._aiList[i];

            // Mirrors CreateEnemy for the ally pool: the first inactive unit is activated and
            // returned, or null when all 200 are in use.
            if (!u.gameObject.activeInHierarchy)
            {
                u.gameObject.SetActive(true);
                return u;
            }
        }

        Debug.Log("AI is full");

        return null;
    }

    /// <summary>
    /// 입력한 위치에 생성합니다.
    /// </summary>
    public static void CreateAI(Vector3 pos)
    {
        //AI 변신 확률 결정
        int id = Random.Range(101, 106);

        //변신
        int changeType = Random.Range(0, 4);
        // The base id is 101 to 105. changeType 0 keeps it; 1 to 3 picks dash, range or giant,
        // each a separate chance roll.
        if (changeType > 0)
        {
            SKILL find = SKILL.TYPE_DASH;
            int item = 0;

            switch (changeType)
            {
                case 1:
                    find = SKILL.TYPE_DASH;
                    item = 202;
                    break;
                case 2:
                    find = SKILL.TYPE_RANGE;
                    item = 201;
                    break;
                case 3:
                    find = SKILL.TYPE_GIANT;
                    item = 203;
                    break;
            }

            int level = UserManager.GetSkillLevel(find);
            SkillData data = DataManager.GetSkillData((int)find);
            // The skill value is read as tenths: a value of 3 gives per 0.3, so the roll succeeds
            // about 30% of the time and id becomes 202, 201 or 203.
            float per = data.GetValue(level) * 0.1f;

            float v = Random.Range(0f, 1f);
            if (v <= per)
            {
                id = item;
            }
        }

        //유닛 타입은 배열에서 꺼낸다.
        int enemyHp = UserManager.GetSkillLevel(SKILL.AI_HP);
        int enemyPower = UserManager.GetSkillLevel(SKILL.AI_POWER);

        Unit u = CreateAI();
        if (u == null)
            return;

        // Initialize runs after CreateAI has activated the unit, so setup happens on a live
        // object.
        u.Initialize(id, enemyHp, enemyPower, 1, 1);
        u.SetPosition(pos);
    }

    /// <summary>
    /// 모든 아군 AI의 스탯을 갱신
    /// 스킬을 구매하는 경우 강화하기 위해 사용
    /// </summary>
    public static void ResetStatsAllies()
    {
        // Reapplies current AI skill levels to active, living allies only; dead or pooled ones get
        // the new stats when next created.
        int hp = UserManager.GetSkillLevel(SKILL.AI_HP);
        int damage = UserManager.GetSkillLevel(SKILL.AI_POWER);

        for (int i = 0; i < _instance._aiList.Length; i++)
        {
            Unit u = _instance._aiList[i];
            if (u == null)
            {
                continue;
            }

            if (!u.gameObject.activeInHierarchy)
            {
                continue;
            }

            if (!u.IsLive())
            {
                continue;
            }

            u.ResetStats(hp, damage, 1, 1);
        }
    }

    /// <summary>
    /// 종료 검색
    /// 적이 생존중이거나 비석이 생존중인 경우 false 반환
    /// </summary>
    public static bool CheckFinish()
	{
		// Returns false while any active enemy is alive or any active building reports IsMachine;
		// otherwise the stage is finished.
		for( int i=0; i<_instance._enemyList.Length; i++ )
		{
			Unit u = _instance._enemyList[i];
			if( u == null )
			{
				continue;
			}

			if( !u.gameObject.activeInHierarchy )
			{
				continue;
			}

			if( u.IsLive() )
			{
				return false;
			}
		}

        for ( int i = 0; i < _instance._buildingList.Length; i++ )
        {
            Building u = _instance._buildingList[i];
            if (u == null)
            {
                continue;
            }

            if (!u.gameObject.activeInHierarchy)
            {
                continue;
            }

            if (!u.IsMachine())
            {
                continue;
            }

            return false;
        }

        return true;
    }

    /// <summary>
    /// 전부 치료 스킬
    /// </summary>
    public static void HealAll( float per )
    {
        GameObject effect;
        for (int i = 0; i < _instance._aiList.Length; i++)
        {
            Unit u = _instance._aiList[i];
            if (u == null)
            {
                continue;
            }

            if (!u.gameObject.activeInHierarchy)
            {
                continue;
            }

            if (!u.IsLive())
            {
                continue;
            }

            // per is a percentage: max HP 250 with per 20 heals 50. The cast truncates, so small
            // values can round down to 0.
            u.Heal( (int)( u.GetMaxHP() * per / 100f ) );

            //힐 이펙트 호출
            effect = ResourceManager.Load( _healEffect,u.transform );
            // Each heal effect is attached to its unit and released after 5 seconds.
            ResourceManager.ReleaseAtTime(effect, 5f );
        }

        // The player is healed without a live check here; UseSkill's HEAL case performs that check
        // before calling.
        _instance._player.Heal( (int)( _instance._player.GetMaxHP() * per / 100f ) );

        effect = ResourceManager.Load(_healEffect, _instance._player.transform);
        ResourceManager.ReleaseAtTime(effect, 5f );
    }

    /// <summary>
    /// 스킬 사용 시도
    /// </summary>
    public static void UseSkill( SKILL s )
    {
        SkillData data = DataManager.GetSkillData((int)s);
        int level = UserManager.GetSkillLevel(s);
        // value is the skill's strength at the current level; its meaning depends on the case,
        // e.g. heal percent, ally count or hard-skin duration.
        float value = data.GetValue(level);

        switch (s)
        {
            case SKILL.HEAL:
                if (!_instance._player.IsLive())
                {
                    // With a dead player this returns before the skill is counted or saved, so the
                    // use is not spent.
                    return;
                }

                HealAll(value);
                SoundManager.PlayEffect("Sound/skill_heal");
                break;

            case SKILL.BERSERKER:
                UserManager.SetBerserkerTime(30);
                SoundManager.PlayEffect("Sound/skill_berserker");
                break;

            case SKILL.MORE_FOOD:
                UserManager.SetMoreFoodTime(30);
                SoundManager.PlayEffect("Sound/skill_more_food");
                break;

            case SKILL.CALL_ALLIES:
                // Compares an int with a float value: 3 gives three allies, and 2.5 also gives
                // three, for i = 0, 1, 2.
                for (int i = 0; i < value; i++)
                {
                    Vector3 pos = _instance._player.transform.position;
                    // The integer Random.Range gives -5 to 4; reinforcements appear 25 behind the
                    // player.
                    pos.x += Random.Range(-5, 5);
                    pos.z -= 25;

                    CreateAI(pos);
                }
                SoundManager.PlayEffect("Sound/skill_call_allies");
                break;

            case SKILL.HARD_SKIN:
                UserManager.SetHardSkinTime(value);
                SoundManager.PlayEffect("Sound/skill_hard_skin");
                break;
        }

        //스킬 카운트를 증가시켜준다.
        UserManager.UseSkill( s );
        // Every case that reaches here records the use and saves at once, so the count survives a
        // crash.
        UserManager.Save();
    }
}
