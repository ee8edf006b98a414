/*
 * Serializable data for a purchasable power-up; the name and description are set separately
 * through SetStrings, not by the constructors.
 */
using UnityEngine;

[System.Serializable]
public class PowerUp {

	public PowerUp() { }

	public PowerUp(ForgeCraftEnumerations.PowerUpType type, double price, double value, int affectedIndex, bool isBought)
	{
		Type = type;
		Price = price;
		Value = value;
		AffectedIndex = affectedIndex;
		IsBought = isBought;
	}

	public ForgeCraftEnumerations.PowerUpType Type { get; set; }
	public string Name { get; set; }
	public string Description { get; set; }
	public double Price { get; set; }
	public double Value { get; set; }
	public int AffectedIndex { get; set; }
	public bool IsBought { get; set; }

	public void SetStrings(string name, string description)
	{
		this.Name = name;
		this.Description = description;
	}

	/// <summary>
	/// Assistant skill and price multipliers depend only on the matching assistant being hired;
	/// every other type depends only on the matching recipe being unlocked.
	/// </summary>
	public bool IsAvailable(bool correspondingAssistantHired, bool correspondingRecipeUnlocked)
	{
		if (Type == ForgeCraftEnumerations.PowerUpType.AssistantSkillMultiplier 
			|| Type == ForgeCraftEnumerations.PowerUpType.AssistantPriceMultiplier) 
		{
			return correspondingAssistantHired;
		} else {
			return correspondingRecipeUnlocked;
		}
	}
}
