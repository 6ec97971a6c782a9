/*
 * Holds three resource counters (gold, food and oil) whose target and max values are set from
 * outside one at a time. UpdateResources then hands each counter its label and slider. The setters
 * only store numbers, so nothing on the panel changes until UpdateResources runs.
 */
using UnityEngine;

/// <summary>
/// The training window's resource panel; Main sets targets and caps while it is open and
/// UpdateResources shows them.
/// </summary>
public class TrainNavWinController : MonoBehaviour
{
	public UILabel goldAmount;
	public UILabel foodAmount;
	public UILabel oilAmount;
	public UISlider goldBar;
	public UISlider foodBar;
	public UISlider oilBar;

	private readonly HudWinController.ResourceCounter m_gold = new HudWinController.ResourceCounter();
	private readonly HudWinController.ResourceCounter m_food = new HudWinController.ResourceCounter();
	private readonly HudWinController.ResourceCounter m_oil = new HudWinController.ResourceCounter();

	public void SetTargetGold(int amount) { m_gold.target = amount; }
	public void SetTargetFood(int amount) { m_food.target = amount; }
	public void SetTargetOil(int amount) { m_oil.target = amount; }
	public void SetMaxGold(int amount) { m_gold.max = amount; }
	public void SetMaxFood(int amount) { m_food.max = amount; }
	public void SetMaxOil(int amount) { m_oil.max = amount; }

	/// <summary>
	/// Each counter's shown value is set to its target before Show is called, so the panel takes
	/// the latest targets in one step rather than passing through any in-between value.
	/// </summary>
	public void UpdateResources()
	{
		m_gold.shown = m_gold.target;
		m_food.shown = m_food.target;
		m_oil.shown = m_oil.target;
		m_gold.Show(goldAmount, goldBar);
		m_food.Show(foodAmount, foodBar);
		m_oil.Show(oilAmount, oilBar);
	}
}
