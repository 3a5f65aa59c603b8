/*
 * Applies a hit to one pixel of a two-layer sprite, where topD and botD hold parallel colors per
 * index and each alpha is that layer's remaining health. The compute overloads scale the raw
 * damage by hull, material, shield and armor rules, split off an explosive share, drain top alpha
 * before bottom alpha and return the explosive share. The miningCompute overloads use a simpler
 * armor rule, and when a Diggable bottom pixel is emptied they repaint it to the fixed color
 * (45,27,16); the first of them may also return ore items. The overloads that take a SpriteUpdate
 * pass each alpha change to it, while the others only mutate the arrays.
 */
using System;

namespace CoOpSpRpG
{
public static class DAMAGE
{
	/// <summary>
	/// The first divide, floor and subtract set applies to armor1 hits and grey 51 pixels, and the
	/// second set to armor2 hits and grey 52 pixels.
	/// </summary>
	private const float shieldDivide = 2f;

	private const float armorDivide = 2f;

	private const int armorMin = 8;

	private const int armorSubtract = 40;

	private const float armor2Divide = 3f;

	private const int armor2Min = 4;

	private const int armor2Subtract = 65;

	/// <summary>
	/// Steps run in this order: hull scale (unibody keeps 70%), material scale, then either shield
	/// scaling or the armor floor and explosive split, then draining. Example: 100 damage with
	/// totalHardness 1, no unibody, armor1, bulletArmorMulti 1 and armorHardness 1 gives 100 / 2 =
	/// 50.
	/// </summary>
	public static int compute(ref Microsoft.Xna.Framework.Color[] topD, ref Microsoft.Xna.Framework.Color[] botD, int index, int damageAmount, float armorHardness, float shieldHardness, float totalHardness, SpriteUpdate update, bool unibody, bool fortified, DamageImpactedMaterialType materialImpacted, float bulletShieldMUlti, float bulletArmorMulti, bool integrity, float explosivePercent)
	{
		int explosive = 0;
		int damage;
		if (unibody)
		{
			damage = (int)(damageAmount * 0.7 * totalHardness);
		}
		else
		{
			damage = (int)(damageAmount * totalHardness);
		}
		switch (materialImpacted)
		{
		case DamageImpactedMaterialType.armor1:
			damage = (int)((float)damage * bulletArmorMulti / armorDivide * armorHardness);
			break;
		case DamageImpactedMaterialType.armor2:
			damage = (int)((float)damage * bulletArmorMulti / armor2Divide * armorHardness);
			break;
		}
		Microsoft.Xna.Framework.Color topColor = topD[index];
		Microsoft.Xna.Framework.Color botColor = botD[index];
		// A bottom color of (10,116,255) marks a shield pixel, which is only scaled. No explosive
		// share is split off for it, so the method returns 0.
		if (botColor.R == 10 && botColor.G == 116 && botColor.B == byte.MaxValue)
		{
			damage = (int)(bulletShieldMUlti * (float)damage / shieldDivide * shieldHardness);
		}
		else
		{
			// A shield-only hit on a non-shield pixel changes nothing and returns 0 before any
			// alpha is touched.
			if (materialImpacted == DamageImpactedMaterialType.shield)
			{
				return 0;
			}
			// Grey 51 armor subtracts a flat amount but never goes below a floor, and damage
			// already at or under the floor is left alone. For a plain hull, 60 becomes max(8, 20)
			// = 20, 20 becomes max(8, -20) = 8, and 5 stays 5.
			if (botColor.R == 51 && botColor.B == 51 && botColor.G == 51)
			{
				if (unibody)
				{
					if (damage > 16)
					{
						damage = Math.Max(16, damage - 10);
					}
				}
				else if (fortified)
				{
					if (damage > 2)
					{
						damage = Math.Max(2, damage - 80);
					}
				}
				else if (damage > armorMin)
				{
					damage = Math.Max(armorMin, damage - armorSubtract);
				}
			}
			// Grey 52 follows the same pattern with its own floors and subtractions. The two
			// colors differ, so at most one of these blocks runs.
			if (botColor.R == 52 && botColor.B == 52 && botColor.G == 52)
			{
				if (unibody)
				{
					if (damage > 8)
					{
						damage = Math.Max(8, damage - 16);
					}
				}
				else if (fortified)
				{
					if (damage > 1)
					{
						damage = Math.Max(1, damage - 130);
					}
				}
				else if (damage > armor2Min)
				{
					damage = Math.Max(armor2Min, damage - armor2Subtract);
				}
			}
			// Part of the damage becomes the returned explosive share, and without integrity only
			// 60% of explosivePercent is used. Example: damage 50, explosivePercent 0.5 and no
			// integrity give (int)(50*0.5*0.6) = 15, leaving 35 for the pixel.
			if (integrity)
			{
				int explosivePart = (int)((float)damage * explosivePercent);
				damage -= explosivePart;
				explosive = explosivePart;
			}
			else
			{
				int explosivePart = (int)(damage * explosivePercent * 0.6);
				damage -= explosivePart;
				explosive = explosivePart;
			}
		}
		// Top alpha absorbs damage first, and when it is enough the bottom layer is not touched.
		if (topColor.A >= damage)
		{
			byte taken = (byte)damage;
			topColor.A -= taken;
			update.add(index, true, true, taken);
			topD[index] = topColor;
			return explosive;
		}
		// Damage beyond top alpha empties the top layer, and the rest drains bottom alpha, which
		// is clamped at 0. Example: top 30, bottom 100 and damage 50 leave top 0 and bottom 80.
		// update gets the index, true for the top layer or false for the bottom, and the amount
		// removed.
		if (topColor.A > 0)
		{
			damage -= topColor.A;
			update.add(index, true, true, topColor.A);
			topColor.A = 0;
			topD[index] = topColor;
		}
		if (botColor.A >= damage)
		{
			byte taken = (byte)damage;
			botColor.A -= taken;
			update.add(index, false, true, taken);
			botD[index] = botColor;
		}
		else
		{
			update.add(index, false, true, botColor.A);
			botColor.A = 0;
			botD[index] = botColor;
		}
		return explosive;
	}

	/// <summary>
	/// Follows the same rules as the overload above, but without the bullet multipliers and without
	/// passing changes to a SpriteUpdate.
	/// </summary>
	public static int compute(ref Microsoft.Xna.Framework.Color[] topD, ref Microsoft.Xna.Framework.Color[] botD, int index, int damageAmount, float armorHardness, float shieldHardness, float totalHardness, bool unibody, bool fortified, DamageImpactedMaterialType materialImpacted, bool integrity, float explosivePercent)
	{
		int explosive = 0;
		int damage;
		if (unibody)
		{
			damage = (int)(damageAmount * 0.7 * totalHardness);
		}
		else
		{
			damage = (int)(damageAmount * totalHardness);
		}
		switch (materialImpacted)
		{
		case DamageImpactedMaterialType.armor1:
			damage = (int)((float)damage / armorDivide * armorHardness);
			break;
		case DamageImpactedMaterialType.armor2:
			damage = (int)((float)damage / armor2Divide * armorHardness);
			break;
		}
		Microsoft.Xna.Framework.Color topColor = topD[index];
		Microsoft.Xna.Framework.Color botColor = botD[index];
		if (botColor.R == 10 && botColor.G == 116 && botColor.B == byte.MaxValue)
		{
			damage = (int)((float)damage / shieldDivide * shieldHardness);
		}
		else
		{
			if (materialImpacted == DamageImpactedMaterialType.shield)
			{
				return 0;
			}
			if (botColor.R == 51 && botColor.B == 51 && botColor.G == 51)
			{
				if (unibody)
				{
					if (damage > 16)
					{
						damage = Math.Max(16, damage - 10);
					}
				}
				else if (fortified)
				{
					if (damage > 2)
					{
						damage = Math.Max(2, damage - 80);
					}
				}
				else if (damage > armorMin)
				{
					damage = Math.Max(armorMin, damage - armorSubtract);
				}
			}
			if (botColor.R == 52 && botColor.B == 52 && botColor.G == 52)
			{
				if (unibody)
				{
					if (damage > 8)
					{
						damage = Math.Max(8, damage - 16);
					}
				}
				else if (fortified)
				{
					if (damage > 1)
					{
						damage = Math.Max(1, damage - 130);
					}
				}
				else if (damage > armor2Min)
				{
					damage = Math.Max(armor2Min, damage - armor2Subtract);
				}
			}
			if (integrity)
			{
				int explosivePart = (int)((float)damage * explosivePercent);
				damage -= explosivePart;
				explosive = explosivePart;
			}
			else
			{
				int explosivePart = (int)(damage * explosivePercent * 0.6);
				damage -= explosivePart;
				explosive = explosivePart;
			}
		}
		if (topColor.A >= damage)
		{
			topColor.A -= (byte)damage;
			topD[index] = topColor;
			return explosive;
		}
		if (topColor.A > 0)
		{
			damage -= topColor.A;
			topColor.A = 0;
			topD[index] = topColor;
		}
		if (botColor.A >= damage)
		{
			botColor.A -= (byte)damage;
			botD[index] = botColor;
		}
		else
		{
			botColor.A = 0;
			botD[index] = botColor;
		}
		return explosive;
	}

	/// <summary>
	/// The armor rule is chosen by the bottom pixel's grey color instead of a material type, and
	/// there are no hull or shield rules. Unlike compute, bottom alpha is kept only when it is
	/// strictly greater than the remaining damage. An exact match therefore empties the pixel and
	/// can yield loot.
	/// </summary>
	public static InventoryItem miningCompute(ref Microsoft.Xna.Framework.Color[] topD, ref Microsoft.Xna.Framework.Color[] botD, int index, int damageAmount, float armorHardness, float totalHardness, float yeildBonus, float handling, SpriteUpdate update)
	{
		int damage = (int)((float)damageAmount * totalHardness);
		Microsoft.Xna.Framework.Color topColor = topD[index];
		Microsoft.Xna.Framework.Color botColor = botD[index];
		if (botColor.R == 51 && botColor.B == 51 && botColor.G == 51)
		{
			damage = (int)((float)damage / armorDivide * armorHardness);
			if (damage > armorMin)
			{
				damage = Math.Max(armorMin, damage - armorSubtract);
			}
		}
		if (botColor.R == 52 && botColor.B == 52 && botColor.G == 52)
		{
			damage = (int)((float)damage / armor2Divide * armorHardness);
			if (damage > armor2Min)
			{
				damage = Math.Max(armor2Min, damage - armor2Subtract);
			}
		}
		if (topColor.A >= damage)
		{
			byte taken = (byte)damage;
			topColor.A -= taken;
			update.add(index, true, true, taken);
			topD[index] = topColor;
		}
		else
		{
			if (topColor.A > 0)
			{
				damage -= topColor.A;
				update.add(index, true, true, topColor.A);
				topColor.A = 0;
				topD[index] = topColor;
			}
			if (botColor.A > damage)
			{
				byte taken = (byte)damage;
				botColor.A -= taken;
				update.add(index, false, true, taken);
				botD[index] = botColor;
			}
			else if (botColor.A != 0)
			{
				update.add(index, false, true, botColor.A);
				Microsoft.Xna.Framework.Color key = botColor;
				botColor.A = 0;
				botD[index] = botColor;
				key.A = byte.MaxValue;
				// The pixel's own color with alpha 255 is the ore lookup key. Bottom pixels of
				// color (45,27,16) are skipped, because that is the color an emptied Diggable
				// pixel is repainted to.
				if (botColor.R != 45 || botColor.G != 27 || botColor.B != 16)
				{
					Module module = TILEBAG.getModule(botColor);
					// The GetType equality matches only exact Diggable modules, not subclasses.
					// The key must also have an oreYeild entry.
					if (module != null && module.GetType() == typeof(Diggable) && ORE_BAG.oreYeild.ContainsKey(key))
					{
						botColor = new Microsoft.Xna.Framework.Color(45, 27, 16, 0);
						botD[index] = botColor;
						InventoryItemType lootType = (module as Diggable).lootType;
						// Yield is capped at 1. Its whole part is a guaranteed count and its
						// fraction is the chance of one more item. Example: a yield of 0.7 gives 0
						// items plus a 70% chance of one, and a yield at or below 0 returns null.
						float yieldAmount = Microsoft.Xna.Framework.MathHelper.Min(ORE_BAG.oreYeild[key] + yeildBonus, 1f);
						_ = ORE_BAG.oreThreshold[key];
						if (yieldAmount <= 0f)
						{
							return null;
						}
						InventoryItem inventoryItem = null;
						int itemCount = (int)Math.Floor(yieldAmount);
						yieldAmount -= (float)itemCount;
						if (RANDOM.chance(yieldAmount))
						{
							itemCount++;
						}
						if (itemCount > 0)
						{
							inventoryItem = new InventoryItem(lootType);
							inventoryItem.stackSize = (uint)itemCount;
						}
						return inventoryItem;
					}
				}
			}
		}
		return null;
	}

	/// <summary>
	/// Uses the same armor and draining rules as the loot overload, including the strict bottom
	/// comparison, but it only repaints emptied Diggable pixels. It returns no loot and makes no
	/// update calls.
	/// </summary>
	public static void miningCompute(ref Microsoft.Xna.Framework.Color[] topD, ref Microsoft.Xna.Framework.Color[] botD, int index, int damageAmount, float armorHardness, float totalHardness)
	{
		int damage = (int)((float)damageAmount * totalHardness);
		Microsoft.Xna.Framework.Color topColor = topD[index];
		Microsoft.Xna.Framework.Color botColor = botD[index];
		if (botColor.R == 51 && botColor.B == 51 && botColor.G == 51)
		{
			damage = (int)((float)damage / armorDivide * armorHardness);
			if (damage > armorMin)
			{
				damage = Math.Max(armorMin, damage - armorSubtract);
			}
		}
		if (botColor.R == 52 && botColor.B == 52 && botColor.G == 52)
		{
			damage = (int)((float)damage / armor2Divide * armorHardness);
			if (damage > armor2Min)
			{
				damage = Math.Max(armor2Min, damage - armor2Subtract);
			}
		}
		if (topColor.A >= damage)
		{
			topColor.A -= (byte)damage;
			topD[index] = topColor;
			return;
		}
		if (topColor.A > 0)
		{
			damage -= topColor.A;
			topColor.A = 0;
			topD[index] = topColor;
		}
		if (botColor.A > damage)
		{
			botColor.A -= (byte)damage;
			botD[index] = botColor;
		}
		else if (botColor.A != 0)
		{
			Microsoft.Xna.Framework.Color key = botColor;
			botColor.A = 0;
			botD[index] = botColor;
			key.A = byte.MaxValue;
			if (botColor.R != 45 || botColor.G != 27 || botColor.B != 16)
			{
				Module module = TILEBAG.getModule(botColor);
				if (module != null && module.GetType() == typeof(Diggable))
				{
					botColor = new Microsoft.Xna.Framework.Color(45, 27, 16, 0);
					botD[index] = botColor;
				}
			}
		}
	}
}
}
