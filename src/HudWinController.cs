using UnityEngine;

/// <summary>
/// The home HUD. Main sets each resource's target and cap; the shown amount and its bar then
/// move toward the target a little every frame.
/// </summary>
public class HudWinController : MonoBehaviour
{
	/// <summary>
	/// Part of the remaining distance covered per second, so a change settles in about a second.
	/// </summary>
	public const float COUNT_RATE = 5f;

	public UILabel usernameLabel;
	public UILabel nationLabel;
	public UILabel buildersAmount;
	public UILabel xpAmount;
	public UISlider xpProgressBar;
	public UILabel levelAmount;
	public UILabel curGemAmount;
	public UILabel curTrophiesAmount;
	public UISprite leagueSprite;
	public UILabel goldAmount;
	public UILabel foodAmount;
	public UILabel oilAmount;
	public UILabel maxGoldAmount;
	public UILabel maxFoodAmount;
	public UILabel maxOilAmount;
	public UISlider goldBar;
	public UISlider foodBar;
	public UISlider oilBar;
	public UILabel shieldLabel;
	public GameObject shieldContainer;
	public GameObject victoryStarContainer;
	public GameObject advisorButton;
	public GameObject addCitizensButton;
	public GameObject addCrownsButton;
	public UILabel debugTextLabel;

	private readonly ResourceCounter m_gold = new ResourceCounter();
	private readonly ResourceCounter m_food = new ResourceCounter();
	private readonly ResourceCounter m_oil = new ResourceCounter();
	private double m_shieldEndTime;

	/// <summary>
	/// One resource's shown amount moving toward its target, under its cap.
	/// </summary>
	public class ResourceCounter
	{
		public int target;
		public int max;
		public float shown;

		public void Tick(float deltaTime)
		{
			float step = (target - shown) * Mathf.Clamp01(COUNT_RATE * deltaTime);
			shown = (Mathf.Abs(target - shown) <= 1f) ? target : shown + step;
		}

		public void Show(UILabel amount, UISlider bar)
		{
			if (amount != null)
			{
				amount.text = NumericFormatter.ToDelimitedString(Mathf.RoundToInt(shown));
			}
			if (bar != null)
			{
				bar.value = (max > 0) ? shown / max : 0f;
			}
		}
	}

	public void SetTargetGold(int amount) { m_gold.target = amount; }
	public void SetTargetFood(int amount) { m_food.target = amount; }
	public void SetTargetOil(int amount) { m_oil.target = amount; }
	public void SetMaxGold(int amount) { m_gold.max = amount; }
	public void SetMaxFood(int amount) { m_food.max = amount; }
	public void SetMaxOil(int amount) { m_oil.max = amount; }

	/// <summary>
	/// 0 hides the shield; otherwise the time left until endTime (game time, seconds) is shown.
	/// </summary>
	public void SetShieldEndTime(double endTime)
	{
		m_shieldEndTime = endTime;
		UpdateShield();
	}

	public void CheckEnableAdvisor()
	{
		if (advisorButton != null)
		{
			advisorButton.SetActive(GlobalVars.AdvisorEnabled);
		}
	}

	/// <summary>
	/// The victory stars show while the star bonus can be earned, not during its cooldown.
	/// </summary>
	public void UpdateVictoryStarDisplay()
	{
		if (victoryStarContainer != null && Main.GetInstance().pm != null)
		{
			victoryStarContainer.SetActive(!Main.GetInstance().pm.IsStarBonusOnCooldown());
		}
	}

	private void UpdateShield()
	{
		double left = m_shieldEndTime - Main.getTime();
		if (shieldContainer != null)
		{
			shieldContainer.SetActive(m_shieldEndTime > 0 && left > 0);
		}
		if (shieldLabel != null && left > 0)
		{
			shieldLabel.text = UIMarkup.GetTimeString(left, false);
		}
	}

	private void Update()
	{
		m_gold.Tick(Time.deltaTime);
		m_food.Tick(Time.deltaTime);
		m_oil.Tick(Time.deltaTime);
		m_gold.Show(goldAmount, goldBar);
		m_food.Show(foodAmount, foodBar);
		m_oil.Show(oilAmount, oilBar);
		if (m_shieldEndTime > 0)
		{
			UpdateShield();
		}
	}
}
