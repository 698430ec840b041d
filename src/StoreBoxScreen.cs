using System;
using UnityEngine;

/// <summary>
/// The shop: a coins page and a packages page, one shown at a time. Their cards sell through
/// App.Store; a bought package raises EventBoughtPlanePack.
/// </summary>
public class StoreBoxScreen : UIScreen
{
	public Action EventBackPressed;

	public Action EventBoughtPlanePack;

	[SerializeField]
	private GameObject _coinsPage;

	[SerializeField]
	private GameObject _packagesPage;

	[SerializeField]
	private PackageCard[] _packageCards;

	private TopBarController _topBar;

	private void Awake()
	{
		_topBar = FindObjectOfType<TopBarController>();
		foreach (PackageCard card in _packageCards)
		{
			card.EventBoughtItem += BoughtPack;
		}
	}

	private void OnEnable()
	{
		_topBar.RegisterBack(BackPressed);
	}

	private void OnDisable()
	{
		_topBar.UnregisterBack(BackPressed);
	}

	public void ShowCoins()
	{
		_coinsPage.SetActive(true);
		_packagesPage.SetActive(false);
	}

	public void ShowPackages()
	{
		_coinsPage.SetActive(false);
		_packagesPage.SetActive(true);
	}

	public void BackPressed()
	{
		if (EventBackPressed != null)
		{
			EventBackPressed();
		}
	}

	private void BoughtPack()
	{
		if (EventBoughtPlanePack != null)
		{
			EventBoughtPlanePack();
		}
	}
}
