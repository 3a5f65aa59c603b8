using System;

namespace CoOpSpRpG
{
/// <summary>
/// Damage to one pixel-tile, using the botD colour as the material key. Alpha in topD and botD
/// holds the remaining health of each layer.
/// </summary>
public static class DAMAGE
{
	private const float shieldDivide = 2f;

	private const float armorDivide = 2f;

	private const int armorMin = 8;

	private const int armorSubtract = 40;

	private const float armor2Divide = 3f;

	private const int armor2Min = 4;

	private const int armor2Subtract = 65;

	/// <summary>
	/// Returns the part of the hit split off as explosive damage, which is 0 on a shield hit.
	/// Damage goes into topD alpha first, then any overflow into botD alpha.
	/// </summary>
	public static int compute(ref Microsoft.Xna.Framework.Color[] topD, ref Microsoft.Xna.Framework.Color[] botD, int index, int damageAmount, float armorHardness, float shieldHardness, float totalHardness, SpriteUpdate update, bool unibody, bool fortified, DamageImpactedMaterialType materialImpacted, float bulletShieldMUlti, float bulletArmorMulti, bool integrity, float explosivePercent)
	{
		int num = 0;
		int num2;
		if (unibody)
		{
			// Unibody hulls take 70%, so 100 damage at hardness 1 becomes 70.
			num2 = (int)(damageAmount * 0.7 * totalHardness);
		}
		else
		{
			num2 = (int)(damageAmount * totalHardness);
		}
		switch (materialImpacted)
		{
		case DamageImpactedMaterialType.armor1:
			num2 = (int)((float)num2 * bulletArmorMulti / 2f * armorHardness);
			break;
		case DamageImpactedMaterialType.armor2:
			num2 = (int)((float)num2 * bulletArmorMulti / 3f * armorHardness);
			break;
		}
		Microsoft.Xna.Framework.Color color = topD[index];
		Microsoft.Xna.Framework.Color color2 = botD[index];
		// The colour (10,116,255) marks a shield tile. Shield hits skip the armour reductions and
		// the explosive split.
		if (color2.R == 10 && color2.G == 116 && color2.B == byte.MaxValue)
		{
			num2 = (int)(bulletShieldMUlti * (float)num2 / 2f * shieldHardness);
		}
		else
		{
			if (materialImpacted == DamageImpactedMaterialType.shield)
			{
				// Shield-only damage does nothing to non-shield tiles.
				return 0;
			}
			if (color2.R == 51 && color2.B == 51 && color2.G == 51)
			{
				if (unibody)
				{
					if (num2 > 16)
					{
						// Each armour type subtracts a flat amount but never drops below its
						// floor. For example, normal armour with 50 damage gives max(8,10) = 10,
						// and 12 damage gives max(8,−28) = 8. Hits already at or under the floor
						// are left alone.
						num2 = Math.Max(16, num2 - 10);
					}
				}
				else if (fortified)
				{
					if (num2 > 2)
					{
						num2 = Math.Max(2, num2 - 80);
					}
				}
				else if (num2 > 8)
				{
					num2 = Math.Max(8, num2 - 40);
				}
			}
			if (color2.R == 52 && color2.B == 52 && color2.G == 52)
			{
				if (unibody)
				{
					if (num2 > 8)
					{
						num2 = Math.Max(8, num2 - 16);
					}
				}
				else if (fortified)
				{
					if (num2 > 1)
					{
						num2 = Math.Max(1, num2 - 130);
					}
				}
				else if (num2 > 4)
				{
					num2 = Math.Max(4, num2 - 65);
				}
			}
			if (integrity)
			{
				int num3 = (int)((float)num2 * explosivePercent);
				num2 -= num3;
				num = num3;
			}
			else
			{
				// Without integrity only 60% of explosivePercent is split off. For 100 damage at
				// 0.5, 30 goes to the return value and 70 stays.
				int num4 = (int)(num2 * explosivePercent * 0.6);
				num2 -= num4;
				num = num4;
			}
		}
		// Alpha is a byte, so any hit of 255 or more always overflows into botD.
		if (color.A >= num2)
		{
			byte value;
			byte b = (value = (byte)num2);
			color.A -= value;
			update.add(index, true, true, b);
			topD[index] = color;
			return num;
		}
		// The amount topD absorbed is taken off before botD, so damage is never counted twice.
		if (color.A > 0)
		{
			num2 -= color.A;
			update.add(index, true, true, color.A);
			color.A = 0;
			topD[index] = color;
		}
		if (color2.A >= num2)
		{
			byte value2;
			byte b2 = (value2 = (byte)num2);
			color2.A -= value2;
			update.add(index, false, true, b2);
			botD[index] = color2;
		}
		else
		{
			update.add(index, false, true, color2.A);
			color2.A = 0;
			botD[index] = color2;
		}
		return num;
	}

	/// <summary>
	/// Same rules as the first compute, without the bullet multipliers and without SpriteUpdate
	/// notifications.
	/// </summary>
	public static int compute(ref Microsoft.Xna.Framework.Color[] topD, ref Microsoft.Xna.Framework.Color[] botD, int index, int damageAmount, float armorHardness, float shieldHardness, float totalHardness, bool unibody, bool fortified, DamageImpactedMaterialType materialImpacted, bool integrity, float explosivePercent)
	{
		int num = 0;
		int num2;
		if (unibody)
		{
			num2 = (int)(damageAmount * 0.7 * totalHardness);
		}
		else
		{
			num2 = (int)(damageAmount * totalHardness);
		}
		switch (materialImpacted)
		{
		case DamageImpactedMaterialType.armor1:
			num2 = (int)((float)num2 / 2f * armorHardness);
			break;
		case DamageImpactedMaterialType.armor2:
			num2 = (int)((float)num2 / 3f * armorHardness);
			break;
		}
		Microsoft.Xna.Framework.Color color = topD[index];
		Microsoft.Xna.Framework.Color color2 = botD[index];
		if (color2.R == 10 && color2.G == 116 && color2.B == byte.MaxValue)
		{
			num2 = (int)((float)num2 / 2f * shieldHardness);
		}
		else
		{
			if (materialImpacted == DamageImpactedMaterialType.shield)
			{
				return 0;
			}
			if (color2.R == 51 && color2.B == 51 && color2.G == 51)
			{
				if (unibody)
				{
					if (num2 > 16)
					{
						num2 = Math.Max(16, num2 - 10);
					}
				}
				else if (fortified)
				{
					if (num2 > 2)
					{
						num2 = Math.Max(2, num2 - 80);
					}
				}
				else if (num2 > 8)
				{
					num2 = Math.Max(8, num2 - 40);
				}
			}
			if (color2.R == 52 && color2.B == 52 && color2.G == 52)
			{
				if (unibody)
				{
					if (num2 > 8)
					{
						num2 = Math.Max(8, num2 - 16);
					}
				}
				else if (fortified)
				{
					if (num2 > 1)
					{
						num2 = Math.Max(1, num2 - 130);
					}
				}
				else if (num2 > 4)
				{
					num2 = Math.Max(4, num2 - 65);
				}
			}
			if (integrity)
			{
				int num3 = (int)((float)num2 * explosivePercent);
				num2 -= num3;
				num = num3;
			}
			else
			{
				int num4 = (int)(num2 * explosivePercent * 0.6);
				num2 -= num4;
				num = num4;
			}
		}
		if (color.A >= num2)
		{
			color.A -= (byte)num2;
			topD[index] = color;
			return num;
		}
		if (color.A > 0)
		{
			num2 -= color.A;
			color.A = 0;
			topD[index] = color;
		}
		if (color2.A >= num2)
		{
			color2.A -= (byte)num2;
			botD[index] = color2;
		}
		else
		{
			color2.A = 0;
			botD[index] = color2;
		}
		return num;
	}

	/// <summary>
	/// Mining damage. It returns loot only when the botD layer of a Diggable ore tile is fully
	/// cleared, and null otherwise.
	/// </summary>
	public static InventoryItem miningCompute(ref Microsoft.Xna.Framework.Color[] topD, ref Microsoft.Xna.Framework.Color[] botD, int index, int damageAmount, float armorHardness, float totalHardness, float yeildBonus, float handling, SpriteUpdate update)
	{
		int num = (int)((float)damageAmount * totalHardness);
		Microsoft.Xna.Framework.Color color = topD[index];
		Microsoft.Xna.Framework.Color color2 = botD[index];
		if (color2.R == 51 && color2.B == 51 && color2.G == 51)
		{
			num = (int)((float)num / 2f * armorHardness);
			if (num > 8)
			{
				num = Math.Max(8, num - 40);
			}
		}
		if (color2.R == 52 && color2.B == 52 && color2.G == 52)
		{
			num = (int)((float)num / 3f * armorHardness);
			if (num > 4)
			{
				num = Math.Max(4, num - 65);
			}
		}
		if (color.A >= num)
		{
			byte value;
			byte b = (value = (byte)num);
			color.A -= value;
			update.add(index, true, true, b);
			topD[index] = color;
		}
		else
		{
			if (color.A > 0)
			{
				num -= color.A;
				update.add(index, true, true, color.A);
				color.A = 0;
				topD[index] = color;
			}
			// Here the test is strict. An exact hit that lands on 0 takes the else branch, so
			// breaking the tile can give loot.
			if (color2.A > num)
			{
				byte value2;
				byte b2 = (value2 = (byte)num);
				color2.A -= value2;
				update.add(index, false, true, b2);
				botD[index] = color2;
			}
			else if (color2.A != 0)
			{
				update.add(index, false, true, color2.A);
				// Lookups use the ore colour with full alpha, because the stored alpha is now 0.
				Microsoft.Xna.Framework.Color key = color2;
				color2.A = 0;
				botD[index] = color2;
				key.A = byte.MaxValue;
				// (45,27,16) is the dug-out tile colour. Skipping it stops an emptied tile from
				// yielding again.
				if (color2.R != 45 || color2.G != 27 || color2.B != 16)
				{
					Module module = TILEBAG.getModule(color2);
					if (module != null && module.GetType() == typeof(Diggable) && ORE_BAG.oreYeild.ContainsKey(key))
					{
						color2 = new Microsoft.Xna.Framework.Color(45, 27, 16, 0);
						botD[index] = color2;
						InventoryItemType lootType = (module as Diggable).lootType;
						// Yield is capped at 1. The fractional part is rolled as a chance of an
						// extra item, so 0.7 gives 1 item 70% of the time.
						float num2 = Microsoft.Xna.Framework.MathHelper.Min(ORE_BAG.oreYeild[key] + yeildBonus, 1f);
						_ = ORE_BAG.oreThreshold[key];
						if (num2 <= 0f)
						{
							return null;
						}
						InventoryItem inventoryItem = null;
						int num3 = (int)Math.Floor(num2);
						num2 -= (float)num3;
						if (RANDOM.chance(num2))
						{
							num3++;
						}
						if (num3 > 0)
						{
							inventoryItem = new InventoryItem(lootType);
							inventoryItem.stackSize = (uint)num3;
						}
						return inventoryItem;
					}
				}
			}
		}
		return null;
	}

	/// <summary>
	/// Same tile changes as the loot version, without loot, yield or updates. Any Diggable tile
	/// turns into the dug colour, not only ore-table entries.
	/// </summary>
	public static void miningCompute(ref Microsoft.Xna.Framework.Color[] topD, ref Microsoft.Xna.Framework.Color[] botD, int index, int damageAmount, float armorHardness, float totalHardness)
	{
		int num = (int)((float)damageAmount * totalHardness);
		Microsoft.Xna.Framework.Color color = topD[index];
		Microsoft.Xna.Framework.Color color2 = botD[index];
		if (color2.R == 51 && color2.B == 51 && color2.G == 51)
		{
			num = (int)((float)num / 2f * armorHardness);
			if (num > 8)
			{
				num = Math.Max(8, num - 40);
			}
		}
		if (color2.R == 52 && color2.B == 52 && color2.G == 52)
		{
			num = (int)((float)num / 3f * armorHardness);
			if (num > 4)
			{
				num = Math.Max(4, num - 65);
			}
		}
		if (color.A >= num)
		{
			byte value = (byte)num;
			color.A -= value;
			topD[index] = color;
			return;
		}
		if (color.A > 0)
		{
			num -= color.A;
			color.A = 0;
			topD[index] = color;
		}
		if (color2.A > num)
		{
			byte value2 = (byte)num;
			color2.A -= value2;
			botD[index] = color2;
		}
		else if (color2.A != 0)
		{
			Microsoft.Xna.Framework.Color key = color2;
			color2.A = 0;
			botD[index] = color2;
			key.A = byte.MaxValue;
			if (color2.R != 45 || color2.G != 27 || color2.B != 16)
			{
				Module module = TILEBAG.getModule(color2);
				if (module != null && module.GetType() == typeof(Diggable))
				{
					color2 = new Microsoft.Xna.Framework.Color(45, 27, 16, 0);
					botD[index] = color2;
				}
			}
		}
	}
}
}
