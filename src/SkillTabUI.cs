/*
 * Builds one cell per skill whose _tab matches this panel's tab, under the child ScrollRect's
 * content; Close only hides the panel.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SkillTabUI : MonoBehaviour
{
	[SerializeField]
	Object _cell;
	[SerializeField]
	SKILL_TAB _tab;
	ScrollRect _scroll;
	// Use this for initialization
	void Start ()
	{
		_scroll = GetComponentInChildren<ScrollRect>();
		Dictionary<int, SkillData> pairs = DataManager.GetSkillDic();
		// Cells appear in dictionary enumeration order, which is not sorted by key.
		foreach(SkillData data in pairs.Values)
		{
			if(data==null) continue;
			if(data._tab!=_tab) continue;

			GameObject obj = Instantiate(_cell, _scroll.content) as GameObject;
			SkillCellUI ui = obj.GetComponent<SkillCellUI>();
			ui.Initialize(data);
		}
	}

	public void Close()
	{
		this.gameObject.SetActive(false);
	}
}
