/*
 * Main screen HUD. Each frame it mirrors energy and food from UserManager, and it also switches
 * among four tab panels, opens the shop and option panels, and spends energy to revive a unit.
 * Back lets an outside caller close whichever overlay panel is open, checking option before shop.
 */
using UnityEngine;
using UnityEngine.UI;

//! 메인 UI
public class MainUI : MonoBehaviour
{
    [SerializeField]
    private Text _round;
    [SerializeField]
    private GameObject _energyBar;
    [SerializeField]
    private Text _energyValue;
    [SerializeField]
    private Text _food;
    [SerializeField]
    private GameObject _ad;
    [SerializeField]
    private GameObject _tutorial;
    public ShopUI _shopUI;
    public OptionUI _optionUI;
    private MAIN_TAB _currentTab;
    [SerializeField]
    private GameObject[] _tabUI = new GameObject[4];
    [SerializeField]
    private GameObject[] _onUI = new GameObject[4];
    [SerializeField]
    private GameObject[] _offUI = new GameObject[4];

    /// <summary>
    /// Starts at -1 so the first Update writes the food text for any non-negative amount; later
    /// frames rewrite it only when the value changes.
    /// </summary>
    private long _currentFood = -1;

    // Use this for initialization
    void Start()
    {
        _shopUI.gameObject.SetActive(false);
        _optionUI.gameObject.SetActive(false);

        SetTab(0);
    }

    public void ResetInfo()
    {
        _round.font = StringManager.GetFont();
        string s = StringManager.GetString("day");
        // The round number replaces the "[a]" marker in the localized "day" string.
        _round.text = s.Replace("[a]", UserManager.GetRound().ToString());
    }

    public void SetTab(int tab)
    {
        _currentTab = (MAIN_TAB)tab;
        // Exactly one slot shows as active for tabs 0 to 3; any other value hides every panel and
        // on marker and shows every off marker.
        for (int i = 0; i < 4; i++)
        {
            _tabUI[i].SetActive((tab == i));
            _onUI[i].SetActive((tab == i));
            _offUI[i].SetActive((tab != i));
        }
    }

    /// <summary>
    /// Returns true when it closed a panel and false when neither panel was open.
    /// </summary>
    public bool Back()
    {
        if (_optionUI.gameObject.activeInHierarchy)
        {
            _optionUI.Close();
            return true;
        }
        if (_shopUI.gameObject.activeInHierarchy)
        {
            _shopUI.Close();
            return true;
        }

        return false;
    }

	// Update is called once per frame
	void Update()
    {
        _energyBar.transform.localScale = new Vector3(UserManager.GetEnergy() / UserManager.GetEnergyMax(), 1.0f, 1.0f);
        _energyValue.text = string.Format("{0:0.0}/{1:0.0}", UserManager.GetEnergy(), UserManager.GetEnergyMax());

        if (_currentFood != UserManager.GetFood())
        {
            _currentFood = UserManager.GetFood();
            _food.text = Util.IntToCommaString(_currentFood);
        }
    }

    public void EnableTutorial(bool enable)
    {
        _tutorial.SetActive(enable);
    }

    public void CreateAI()
    {
        // At least one energy is required, but it is spent only when a unit to revive is found;
        // the sound is one of clips 1 to 10.
        if (UserManager.GetEnergy() < 1)
            return;
        Unit unit = ObjectManager.FindRegenAI();
        if (unit != null)
        {
            ObjectManager.GetPlayer().RegenShot(unit);
            SoundManager.PlayEffect("Sound/zs" + Random.Range(1, 11));

            UserManager.UseEnergy(1);
        }

    }

    public void ShowShop()
    {
        _shopUI.gameObject.SetActive(true);
        _shopUI.Initialize();
    }

    public void ShowOption()
    {
        _optionUI.gameObject.SetActive(true);
    }

}
