using UnityEngine;

/// <summary>
/// The vault's window: what the vault holds (with its interest once due) and its interest rate.
/// While the vault is empty it deposits as much of the player's gold, food or oil as the vault
/// holds; once the vault can be harvested it withdraws.
/// </summary>
public class VaultWinController : MonoBehaviour
{
	public UILabel storedLabel;
	public UILabel interestLabel;
	public GameObject depositGoldButton;
	public GameObject depositFoodButton;
	public GameObject depositOilButton;
	public GameObject withdrawButton;
	public GameObject closeButton;

	private EntityController m_vault;

	public void Init()
	{
		UIEventListener.Get(depositGoldButton).onClick = go => Deposit(TagEnum.GOLD);
		UIEventListener.Get(depositFoodButton).onClick = go => Deposit(TagEnum.FOOD);
		UIEventListener.Get(depositOilButton).onClick = go => Deposit(TagEnum.OIL);
		UIEventListener.Get(withdrawButton).onClick = go =>
		{
			m_vault.GetVaultHelper().Withdraw();
			UpdateUI();
		};
		UIEventListener.Get(closeButton).onClick = go => WinMgr.GetInstance().HideVaultWin();
	}

	public void Show(EntityController vault)
	{
		m_vault = vault;
		UpdateUI();
	}

	private void Deposit(TagEnum resource)
	{
		VaultHelper vh = m_vault.GetVaultHelper();
		int capacity = (resource == TagEnum.OIL) ? vh.GetOilCapacity() : vh.GetFoodGoldCapacity();
		int amount = Mathf.Min(m_vault.pm.GetTotalStat(resource), capacity);
		if (amount > 0)
		{
			vh.Deposit(resource, amount);
		}
		UpdateUI();
	}

	private void UpdateUI()
	{
		VaultHelper vh = m_vault.GetVaultHelper();
		int amount = vh.GetAmountAfterInterest();
		storedLabel.text = (amount < 1) ? Main.GetInstance().miscMessagesMgr.GetWithLoc("vault_empty") : NumericFormatter.ToDelimitedString(amount) + UIMarkup.GetResourceTextIcon(vh.GetStoredKey());
		int interest = m_vault.pm.GetTotalStat(TagEnum.TECH_VAULT_INTEREST) + m_vault.pm.GetTotalStat(TagEnum.artifactMod_IncreasedInterest_Vault);
		interestLabel.text = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("vault_interest"), interest);
		depositGoldButton.SetActive(vh.CanDepositFoodGold());
		depositFoodButton.SetActive(vh.CanDepositFoodGold());
		depositOilButton.SetActive(vh.CanDepositOil());
		withdrawButton.SetActive(vh.CanHarvest());
	}

	void OnEnable()
	{
		WinMgr.GetInstance().AddOpenedWindow(gameObject);
	}

	void OnDisable()
	{
		WinMgr.GetInstance().RemoveOpenedWindow(gameObject);
	}
}
